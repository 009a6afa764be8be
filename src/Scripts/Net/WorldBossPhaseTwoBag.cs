/*
 * Keeps world-boss phase two items in a save in step with the server's energy state. Accept
 * records which save, account and session are tracked, in static fields that Tick and
 * CampaignEnded also read. It drops updates with an older material revision, then either purges
 * expiring items once the campaign has ended or rebuilds the residue stacks so they match the
 * server's material count. After the campaign ends, Tick re-sweeps the tracked save and calls the
 * checkpoint callback that Accept stored last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossPhaseTwoBag
    {
        public const string Wanted = "wb_phase2_wanted";
        public const string Intel = "wb_phase2_intel";
        public const string Collector = "wb_negative_collector";
        public const string Residue = "wb_residue_material";
        static SavePlayer current;
        /// <summary>
        /// revision starts at -1 so the first positive revision of a tracked session is always
        /// accepted.
        /// </summary>
        static long owner,session,revision=-1;
        static Action persisted;
        static float sweepAt;
        public static bool IsBagItem(string id)=>id==Wanted||id==Intel||id==Collector||id==Residue||WorldBossRewardBag.Handles(id);
        public static bool Expires(string id)=>id==Collector||id==Residue||id=="wb_residue_detector";
        /// <summary>
        /// True only while the tracked account and save are still the live ones, so a stale save is
        /// never swept.
        /// </summary>
        public static bool CampaignEnded=>owner==NetSession.AccountId&&current==SaveManager.GetSavePlayer()&&WorldBossOnlineServices.Current?.Energy?.campaignEnded==true;
        public static void Tick(){
            // Throttled by unscaled time to at most one sweep every half second, whatever the time
            // scale.
            if(!CampaignEnded||Time.unscaledTime<sweepAt)return;
            sweepAt=Time.unscaledTime+.5f;
            if(Purge(current,false))persisted?.Invoke();
        }
        /// <summary>
        /// Flattens the inventory, warehouse, actor equipment, and tank holes and items into one
        /// list, skipping null collections and null actors or tanks.
        /// </summary>
        static IEnumerable<ItemInstance> All(SavePlayer save){
            var rows=new List<ItemInstance>();
            if(save.items!=null)rows.AddRange(save.items);
            if(save.warehouseList!=null)rows.AddRange(save.warehouseList);
            foreach(var actor in save.actors??new List<ActorStat>())if(actor?.equiped!=null)rows.AddRange(actor.equiped);
            foreach(var tank in save.tanks??new List<TankStat>()){
                if(tank?.holes!=null)rows.AddRange(tank.holes);
                if(tank?.items!=null)rows.AddRange(tank.items);
            }
            return rows;
        }
        public static void EnsureNames(){
            DataUtil.nameDataDic[Wanted]=new NameXmlData(Wanted,"断章之影·陆青鱼 通缉令");
            DataUtil.nameDataDic[Intel]=new NameXmlData(Intel,"断章之影·陆青鱼 情报");
            DataUtil.nameDataDic[Collector]=new NameXmlData(Collector,"负面能量收集器");
            DataUtil.nameDataDic[Residue]=new NameXmlData(Residue,"残念");
        }
        public static void Accept(long account,SavePlayer save,WbEnergy state,Action checkpoint){
            if(save==null||state==null||account<=0||account!=NetSession.AccountId)return;
            EnsureNames();
            // A change of save, account or session resets revision, so the new session's revisions
            // are not compared with the old one's.
            if(current!=save||owner!=account||session!=state.sessionId){current=save;owner=account;session=state.sessionId;revision=-1;}
            // Non-positive revisions are ignored; an equal revision is applied again, and only a
            // smaller one is rejected.
            if(state.materialRevision<=0||state.materialRevision<revision)return;
            revision=state.materialRevision;
            persisted=checkpoint;
            bool changed=false;
            if(state.campaignEnded)changed=Purge(save,false);
            else if(state.preludeUnlocked||state.suppliesGranted||state.material>0){
                long remaining=state.material;
                // Throws before anything in the save is touched.
                if(remaining<0||remaining>9990000L)throw new WbException(-3,"残念余额异常，本次未同步背包");
                save.items??=new List<ItemInstance>();
                var visible=All(save).Where(x=>x!=null&&x.id==Residue).ToArray();
                long sum=visible.Sum(x=>x.num);
                // A stack counts as normal only if it holds 1 to 999 and has the HumanImportant
                // type; one bad stack or a wrong total triggers a full rebuild.
                bool normal=visible.All(x=>x.num>0&&x.num<=999&&x.itemType==ItemType.HumanImportant);
                if(sum!=remaining||!normal){
                    // Removes residue from every location, including equipment and tank slots,
                    // then re-adds it only to items. For example, 2500 becomes stacks of 999, 999
                    // and 502, and 0 leaves none.
                    Purge(save,true);
                    while(remaining>0){
                        int add=(int)Math.Min(999L,remaining);
                        save.items.Add(new ItemInstance(Residue,add,false,0,0));
                        remaining-=add;
                    }
                    changed=true;
                }
            }
            if(changed)checkpoint?.Invoke();
        }
        /// <summary>
        /// With materialOnly set, only residue matches; otherwise every id that Expires accepts.
        /// Lists lose the matching entries, while array slots are set to null so their length and
        /// positions stay fixed.
        /// </summary>
        public static bool Purge(SavePlayer save,bool materialOnly=false){
            if(save==null)return false;
            bool changed=false;
            Func<string,bool> matches=id=>materialOnly?id==Residue:Expires(id);
            foreach(var rows in new[]{save.items,save.warehouseList}){
                if(rows!=null)changed|=rows.RemoveAll(x=>x!=null&&matches(x.id))>0;
            }
            foreach(var actor in save.actors??new List<ActorStat>()){
                if(actor?.equiped!=null)for(int i=0;i<actor.equiped.Length;i++)if(actor.equiped[i]!=null&&matches(actor.equiped[i].id)){actor.equiped[i]=null;changed=true;}
            }
            foreach(var tank in save.tanks??new List<TankStat>()){
                if(tank==null)continue;
                if(tank.items!=null)changed|=tank.items.RemoveAll(x=>x!=null&&matches(x.id))>0;
                if(tank.holes!=null)for(int i=0;i<tank.holes.Length;i++)if(tank.holes[i]!=null&&matches(tank.holes[i].id)){tank.holes[i]=null;changed=true;}
            }
            return changed;
        }
    }
}
