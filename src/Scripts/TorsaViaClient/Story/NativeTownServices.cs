/*
 * Turns an actor into a town service NPC based on its definition's service id. Each call loads and
 * parses the services JSON resource, finds the entry with that id, and adds the components for its
 * kind. It throws when the resource, the entry or the kind is not found. Shop kinds, and any
 * service that lists item ids, then get a shop list. One service id instead builds its list from
 * the shops of another scene object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
[Serializable] public sealed class NativeTownServiceSet{public List<NativeTownService>services;}
[Serializable] public sealed class NativeTownService{public string id;public string kind;public string sourceScene;
    public List<string>itemIds=new List<string>();public int innGold;public List<string>rentTankIds=new List<string>();}
public static class NativeTownServices {
    public static void Attach(GameObject actor,YierActor definition,YierLayout map){
        // Actors without a service id are left untouched.
        if(string.IsNullOrEmpty(definition.service))return;
        var resource=Resources.Load<TextAsset>("TownRegions/OriginalServices");
        if(resource==null)throw new InvalidOperationException("原城镇服务配置缺失");
        // The config is re-read and deserialized on every call, and Find returns the first entry
        // whose id matches.
        var service=JsonConvert.DeserializeObject<NativeTownServiceSet>(resource.text).services
            .Find(x=>x.id==definition.service);
        if(service==null)throw new InvalidOperationException("原城镇服务未登记："+definition.service);
        switch(service.kind){
        case "human-shop": actor.AddComponent<TalkHumanItemShop>(); break;
        case "tank-shop": actor.AddComponent<TalkTankItemShop>(); break;
        case "ammo-shop": actor.AddComponent<TalkTankAmmoShop>(); break;
        case "hunter":
            actor.name="HunterService"; actor.AddComponent<NpcHunterService>();
            // This case expects the actor to already have NpcControl, NpcStep and a child
            // SpriteRenderer. It turns the NPC to face right and shows its first right-facing
            // frame.
            actor.AddComponent<TalkHunterService>(); var npc=actor.GetComponent<NpcControl>();
            npc.defaultDirection=Direction.Right; actor.GetComponent<NpcStep>().direction=Direction.Right;
            actor.GetComponentInChildren<SpriteRenderer>().sprite=npc.spriteArr.spriteArrRight[0]; break;
        case "repair": actor.AddComponent<TalkTankFixer>(); break;
        case "full-service": actor.AddComponent<Talk33333>(); break;
        case "chassis": actor.AddComponent<Talk底盘改造>(); break;
        case "engine": actor.AddComponent<TalkEngineUpgrade>(); break;
        // Copied into a new list, so the renter does not hold the parsed config's list.
        case "rent": actor.AddComponent<TalkTankRenter>().rentTankIds=new List<string>(service.rentTankIds); break;
        case "inn":
            actor.name="InnBoss"; var inn=actor.AddComponent<NpcInn>();
            // The inn's rest teleport targets this map's id with the fixed tp id inn-rest.
            inn.gold=service.innGold; inn.locId=map.mapId; inn.tpId="inn-rest"; actor.AddComponent<TalkInn>(); break;
        default: throw new InvalidOperationException("城镇服务类型无效："+service.kind);
        }
        // && binds tighter than ||, so the last clause means itemIds is non-null and non-empty.
        // Any kind with listed items therefore also gets a shop list.
        if(service.kind=="human-shop"||service.kind=="tank-shop"
            ||service.kind=="ammo-shop"||service.itemIds!=null&&service.itemIds.Count>0){
            var shop=actor.GetComponent<NpcShopList>();
            // An existing shop list on the actor is reused, and one is added only when absent.
            if(shop==null)shop=actor.AddComponent<NpcShopList>();
            shop.itemList=new List<string>(service.itemIds);
            // For this id the configured items are replaced. Every shop list under the source
            // scene object, inactive ones included, is filtered to tank weapons, engines and
            // computers, and duplicate ids are dropped.
            if(definition.service=="solu-tank-equipment"){
                var source=PrefabUtil.GetGameSceneObj("弗里大楼5F");
                shop.itemList=new List<string>(source.GetComponentsInChildren<NpcShopList>(true)
                    .SelectMany(s=>s.itemList.FindAll(id=>DataUtil.IsTankWeapon(DataUtil.itemDataDic[id].itemType)
                        ||DataUtil.itemDataDic[id].itemType==ItemType.TankEngine
                        ||DataUtil.itemDataDic[id].itemType==ItemType.TankComputer)).Distinct());
            }
        }
    }
}
