/*
 * A hidden merchant sells one ATM for 1999 gold, once per save. OnTalkInit picks the first actor's
 * tank with free item room. If the hideshopatm event is unset, it builds a three-way choice that
 * checks that tank and the gold. Buying deducts the gold and requests the equipment through
 * ItemUtil.GrantEquipment; success puts it in the tank and sets the event, and failure refunds the
 * gold. Once the event is set, only a sold-out line remains.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_HideShopAtm : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        // Chosen once per talk: actors are walked in order, those without a tank or whose tank
        // reports full are skipped, and the first remaining tank is kept; null means no room
        // anywhere.
        TankStat targetTS = null;
        foreach (ActorStat actorStat in SaveManager.GetSavePlayer().actors) {
            if (string.IsNullOrEmpty(actorStat.tankId)) {
                continue;
            }
            TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
            if (tankStat.IsFullItem()) {
                continue;
            }
            targetTS = tankStat;
            break;
        }


        List<TalkItem> talkItems = new List<TalkItem>();

        // Event stat 0 means not bought yet; it becomes 1 only in the grant's success callback, so
        // a failed grant leaves the offer open.
        if (SaveManager.GetSavePlayer().GetEventStat("hideshopatm") == 0) {

            List<ChoiceItem> choiceItems = new List<ChoiceItem> { new ChoiceItem("是的", delegate {
                                                                        ChoicePanel.GetInstance().Close();
                                                                        // Room is checked before money, so with no free tank
                                                                        // the price is never looked at; with a tank, exactly
                                                                        // 1999 gold is enough.
                                                                        if (targetTS != null) {
                                                                            if (SaveManager.GetSavePlayer().gold >= 1999) {
                                                                                HandleTalk("t1000");
                                                                            } else {
                                                                                HandleTalk("t2000");
                                                                            }
                                                                        } else {
                                                                            HandleTalk("t3000");         
                                                                        }
                                                                    }), 
                                                                new ChoiceItem("有点贵", delegate {
                                                                        ChoicePanel.GetInstance().Close();
                                                                        HandleTalk("t4000");
                                                                    }),
                                                                new ChoiceItem("不要...", delegate {
                                                                        ChoicePanel.GetInstance().Close();
                                                                        HandleTalk("t9999");
                                                                    })};
            talkItems.Add(new TalkItem("t0001", "神秘商人", "买ATM吗？\n，不要3999！不要2999！\n只要1999！马上带回家！", null, choiceItems));
            talkItems.Add(new TalkItem("t1000", "神秘商人", "好叻，客官收好了！\n离柜概不负责哈！", null, delegate () {
                // The talk is ended first. The gold is taken at once, before the grant reports
                // back, so the failure callback must add the same 1999 back.
                HandleTalk("t9999");
                SaveManager.GetSavePlayer().gold -= 1999;
                ItemUtil.GrantEquipment("atm", new ItemInstance("tc_0001", 1),
                    delegate (System.Collections.Generic.List<ItemInstance> granted) {
                        foreach (ItemInstance ins in granted) {
                            targetTS.items.Add(ins);
                        }
                        SaveManager.GetSavePlayer().UpdateEventStat("hideshopatm", 1);
                        GameManager.GetInstance().UpdateTankMoveLimit();
                    },
                    delegate () {
                        // On failure, the deducted gold is restored and a tip is shown; the event
                        // stays 0, so the purchase can be tried again.
                        SaveManager.GetSavePlayer().gold += 1999;
                        TorsaVia.HotfixBridge.Tip("网络异常，未能取得装备，请稍后再试");
                    });
            }));
            talkItems.Add(new TalkItem("t2000", "神秘商人", "你的钱呢？\n本店概不赊账哦！", null, "t9999"));
            talkItems.Add(new TalkItem("t3000", "神秘商人", "没有合适的位置放，\n要不你把战车腾一个位置？", null, "t9999"));
            talkItems.Add(new TalkItem("t4000", "神秘商人", "饭可以乱吃！\n话不可以乱讲哈！\n货真价实、童叟无欺哈！", null, "t9999"));
        }
        else {
            talkItems.Add(new TalkItem("t0001", "神秘商人", "我的货已经卖完了...", null, "t9999"));
        }


        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }


}
