/*
 * Runs a refill-shop conversation. The welcome node offers a full, ammo-only or armor-only refill.
 * The chosen option prices every party tank plus the qianyin tank, and a confirm node charges gold
 * and refills. The option lambdas and the confirm lambda share captured locals (both refill flags
 * and both prices), so an option must be picked before confirming. The confirm step re-prices and
 * asks again if the price moved. Any node id not registered in talkDic, such as "t9999", ends the
 * talk through TalkBase.HandleTalk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Talk33333 : TalkBase {
    private string nameNpc = "全满服务";
    private Sprite headPlayer;
    private string namePlayer;
    public override string OnTalkInit() {
        base.OnTalkInit();
        this.headPlayer = SpriteUtil.GetHeadSprite("main1");
        var save = SaveManager.instance.savePlayer;
        this.namePlayer = save.nameDic["main1"];


        // The refill option the player picks sets these flags, and the confirm handler reads them
        // later; they are captured by every lambda in this method, so a second pick in the same
        // talk overwrites the first.
        bool isAmmoFull = false;
        bool isSPFull = false;

        int quanmanGold = 0;// 应付价格
        int baseQuanmanGold = 0;// 服务原价

        // Counted once when the talk opens; if it is 0, every refill option stops at "t9444"
        // before any pricing happens.
        var humanTankNum = SaveManager.GetSavePlayer().GetOnTankHumanNum();
        // The town price multiplier used by GetFullGold, also read once at talk start and captured
        // by the option lambdas.
        float consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();

        List<TalkItem> talkItemList = new List<TalkItem>();

        List<ChoiceItem> confirmChoice = new List<ChoiceItem>();

        confirmChoice.Add(new ChoiceItem("OK！", () => {
            ChoicePanel.GetInstance().Close();

            // 只有在弹窗展示后服务价格发生变化时，主 talk 才重写文案要求再次确认。
            var rawPrice = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseQuanmanGold);
            if (rawPrice != quanmanGold)
            {
                quanmanGold = rawPrice;
                // The reworded prompt is chosen from the captured flags: ammo true with SP false
                // gives the ammo-only wording.
                var tmpStr = (isAmmoFull && isSPFull) ? "全部装满" : (isAmmoFull ? "只补满弹药" : "只补满装甲片");
                // talkDic["t1000"] is the same object as quanmanTalkItem, so this edits the node
                // that HandleTalk then replays; the return keeps the player from paying until they
                // confirm the new price.
                this.talkDic["t1000"].talkText = tmpStr + "，\n合计为" + quanmanGold + "G，可以吗？";
                this.HandleTalk("t1000");
                return;
            }

            // Having exactly the price is enough. On success the charge is also added to
            // fullServiceMoney and the refill uses the flags from the last option picked;
            // otherwise "t8000" is shown and gold and tanks are left unchanged.
            if (SaveManager.GetSavePlayer().gold >= quanmanGold) {
                SaveManager.GetSavePlayer().gold -= quanmanGold;
                SaveManager.GetSavePlayer().fullServiceMoney += quanmanGold;
                HandleFullService(isAmmoFull, isSPFull);
                this.HandleTalk("t2001");
            } else {
                this.HandleTalk("t8000");
            }
        }));

        confirmChoice.Add(new ChoiceItem("算了...", () => {
            ChoicePanel.GetInstance().Close();
            this.HandleTalk("t9999");
        }));

        // Starts with a zero price; each refill option rewrites this text before "t1000" is shown.
        var quanmanTalkItem = new TalkItem("t1000", this.nameNpc, "全部装满，\n合计为" + quanmanGold + "G,\n可以吗？", null, confirmChoice);
        talkItemList.Add(quanmanTalkItem);

        var fullChoice = new List<ChoiceItem>();

        fullChoice.Add(new ChoiceItem("全满！", () => {
            ChoicePanel.GetInstance().Close();
            if (humanTankNum == 0)
            {
                this.HandleTalk("t9444");
                return;
            }
            isAmmoFull = true;
            isSPFull = true;
            // The base price is kept separately because the confirm handler recomputes the final
            // price from it.
            baseQuanmanGold = GetFullGold(isAmmoFull, isSPFull, consumeRate);
            quanmanGold = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseQuanmanGold);
            // A final price of 0 or less skips the confirmation and shows the "already full" node
            // "t9000".
            if (quanmanGold > 0) {
                quanmanTalkItem.talkText = "全部装满，\n合计为" + quanmanGold + "G,\n可以吗？";
                this.HandleTalk("t1000");
            } else {
                this.HandleTalk("t9000");
            }

        }));
        fullChoice.Add(new ChoiceItem("弹药！", () => {
            ChoicePanel.GetInstance().Close();
            if (humanTankNum == 0)
            {
                this.HandleTalk("t9444");
                return;
            }
            // Ammo only: GetFullGold ignores the armor gap, so a tank with full ammo but low armor
            // prices at 0 here and lands on "t9000".
            isAmmoFull = true;
            isSPFull = false;
            baseQuanmanGold = GetFullGold(isAmmoFull, isSPFull, consumeRate);
            quanmanGold = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseQuanmanGold);
            if (quanmanGold > 0)
            {
                quanmanTalkItem.talkText = "只补满弹药，\n合计为" + quanmanGold + "G,\n可以吗？";
                this.HandleTalk("t1000");
                
            }
            else
            {
                this.HandleTalk("t9000");
            }
        }));
        fullChoice.Add(new ChoiceItem("装甲片！", () => {
            ChoicePanel.GetInstance().Close();
            if (humanTankNum == 0)
            {
                this.HandleTalk("t9444");
                return;
            }
            // Armor only: ammo holes are not priced, so only the armor gaps of the tanks count
            // toward the price.
            isAmmoFull = false;
            isSPFull = true;
            baseQuanmanGold = GetFullGold(isAmmoFull, isSPFull, consumeRate);
            quanmanGold = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseQuanmanGold);
            if (quanmanGold > 0)
            {
                quanmanTalkItem.talkText = "只补满装甲片，\n合计为" + quanmanGold + "G,\n可以吗？";


                this.HandleTalk("t1000");
            }
            else
            {
                this.HandleTalk("t9000");
            }
        }));
        fullChoice.Add(new ChoiceItem("没事！", () => {
            ChoicePanel.GetInstance().Close();
            this.HandleTalk("t9999");
        }));

        talkItemList.Add(new TalkItem("t0001", this.nameNpc, "欢迎来到全满服务！\n要补给什么？", null, fullChoice));
        talkItemList.Add(new TalkItem("t9000", this.nameNpc, "看来是满的，\n不需要补给哟！", null, "t9999"));
        talkItemList.Add(new TalkItem("t9444", this.nameNpc, "没看到你的战车呢，\n开着战车过来才能补给哦！", null, "t9999"));
        talkItemList.Add(new TalkItem("t8000", this.nameNpc, "勇士您的钱不够，\n这里拒绝赊账哦！", null, "t9999"));
        talkItemList.Add(new TalkItem("t2000", this.nameNpc, "补给已完成，\n还有别的事情吗？", null, fullChoice));
        talkItemList.Add(new TalkItem("t2001", this.nameNpc, "补给已完成，\n欢迎下次光临！", null, "t9999"));

        // Dictionary.Add throws on a duplicate id, which is why base.OnTalkInit, which replaces
        // talkDic, runs first.
        foreach (var talkItem in talkItemList) {
            this.talkDic.Add(talkItem.talkId, talkItem);
        }
        return "t0001";
    }

    /// <summary>
    /// 处理补给
    /// </summary>
    private void HandleFullService(bool isAmmo, bool isSp) {
        // Refills the tank of each actor that has one, then the qianyin tank. This is the same set
        // GetFullGold prices, so what is charged matches what is filled.
        foreach (var actorStat in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(actorStat.tankId)) {
                var tankStat = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
                HandleFullServiceForTankStat(tankStat, isAmmo, isSp);
            }
        }


        var qianyinTankId = SaveManager.GetSavePlayer().qianyinTankId;
        if (!string.IsNullOrEmpty(qianyinTankId)) {
            var tankStat = SaveManager.GetSavePlayer().GetTankStatById(qianyinTankId);
            HandleFullServiceForTankStat(tankStat, isAmmo, isSp);
        }
    }

    private void HandleFullServiceForTankStat(TankStat tankStat, bool isAmmo, bool isSp) {
        if (isAmmo) {
            foreach (var hole in tankStat.holes) {
                if (hole != null && !string.IsNullOrEmpty(hole.id)) {
                    var itemData = DataUtil.itemDataDic[hole.id];
                    // 补满弹药量，无弹药的孔会直接跳过。
                    var ammoCapacity = hole.GetAmmoCapacity(itemData);
                    if (ammoCapacity > 0) {
                        // Sets the ammo count straight to capacity, whether or not the hole was
                        // already full.
                        hole.ammoNum = ammoCapacity;
                    }
                }
            }
        }

        if (isSp) {
            var maxSp = tankStat.GetSpMax();
            var gap = maxSp - tankStat.sp;
            // Armor only ever rises to GetSpMax; a tank at or above its max keeps its current sp.
            if (gap > 0) {
                tankStat.sp = maxSp;
            }
        }
    }

    /// <summary>
    /// Totals the per-tank cost over the same tanks HandleFullService refills, then applies the
    /// town rate once to the whole sum.
    /// </summary>
    private int GetFullGold(bool isAmmo, bool isSp, float consumeRate) {
        var sum = 0;
        foreach (var actorStat in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(actorStat.tankId)) {
                var tankStat = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
                var gold = GetFullGoldByTankStat(tankStat, isAmmo, isSp);
                sum += gold;
            }
        }

        var qianyinTankId = SaveManager.GetSavePlayer().qianyinTankId;
        if (!string.IsNullOrEmpty(qianyinTankId)) {
            var tankStat = SaveManager.GetSavePlayer().GetTankStatById(qianyinTankId);
            var gold = GetFullGoldByTankStat(tankStat, isAmmo, isSp);
            sum += gold;
        }

        // Math.Round rounds halves to even: a raw sum of 125 at rate 0.5 gives 62.5, which becomes
        // 62.
        return (int)(System.Math.Round(sum * consumeRate));
    }

    private int GetFullGoldByTankStat(TankStat tankStat, bool isAmmo, bool isSp) {
        var sum = 0;
        if (isAmmo) {
            foreach (var hole in tankStat.holes) {
                if (hole != null && !string.IsNullOrEmpty(hole.id)) {
                    var itemData = DataUtil.itemDataDic[hole.id];
                    // 补满弹药量，无弹药的孔会直接跳过。
                    var ammoCapacity = hole.GetAmmoCapacity(itemData);
                    if (ammoCapacity > 0) {
                        // For example, capacity 8 with 5 loaded and an ammoPrice of 4 costs 3 * 4
                        // = 12G.
                        var lackAmmo = ammoCapacity - hole.ammoNum;
                        var goldAmmo = lackAmmo * itemData.ammoPrice;
                        sum += goldAmmo;
                    }
                }
            }
        }

        if (isSp) {
            var maxSp = tankStat.GetSpMax();
            var gap = maxSp - tankStat.sp;
            if (gap > 0) {
                // Armor is charged 1G per started 10 points: a gap of 25 gives ceil(2.5) = 3G.
                var goldSp = (int)Mathf.Ceil(gap / 10f);
                sum += goldSp;
            }
        }

        return sum;
    }

    private List<string> GetTankIds() {
        var retList = new List<string>();
        foreach (var actorStat in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(actorStat.tankId)) {
                retList.Add(actorStat.tankId);
            }
        }

        return retList;
    }

    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }
}
