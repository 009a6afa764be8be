/*
 * Runs the repair-shop conversation with the father, whose welcome node offers repair, the tank
 * recycle panel, a short chat or leaving. The repair list is built once when the talk opens, from
 * the party's tanks plus the qianyin tank, keeping only tanks that need repair. Choosing one
 * prices it, rewrites the confirm node and waits for yes or no. Confirming calls HandleRepairAll
 * on that tank, and no gold is deducted in this handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkBaba : TalkBase {
    private Sprite headPlayer;
    private string namePlayer;

    public override string OnTalkInit() {
        base.OnTalkInit();

        this.headPlayer = SpriteUtil.GetHeadSprite("main1");
        var save = SaveManager.instance.savePlayer;
        this.namePlayer = save.nameDic["main1"];

        var babaName = "爸爸";

        List<TalkItem> talkItemList = new List<TalkItem>();

        var tankIds = GetTankIds();

        // Written by the tank option the player picks and read by the "是" handler, so a tank must
        // be chosen before confirming.
        var repairGold = 0;
        string repairTankId = null;
        float consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();


        List<ChoiceItem> choiceList = new List<ChoiceItem>();
        choiceList.Add(new ChoiceItem("是", () => {
            CanvasManager.GetInstance().ShowMoney(false);
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9998");
            // "t9998" tells the player the repair is free; repairGold is only displayed in the
            // prompt.
            SaveManager.GetSavePlayer().GetTankStatById(repairTankId).HandleRepairAll();
            AudioSEManager.GetInstance().OnRepair();
        }));
        choiceList.Add(new ChoiceItem("否", () => {
            CanvasManager.GetInstance().ShowMoney(false);
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
        }));



        // The text is rewritten with the chosen tank's name and price before "t1001" is shown.
        var confirmRepairTalkItem =
            new TalkItem("t1001", babaName, string.Format("{0}的修理费\n一共{1}G，\n确定要修理吗？", "111", repairGold)
                , null, choiceList);


        var tankRepairList = new List<ChoiceItem>();
        foreach (var tankId in tankIds) {
            var tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
            // Tanks that need no repair get no option; if none need it the list stays empty and
            // "修理" routes to the "t4444" joke.
            if (tankStat.IsNeedRepair()) {
                tankRepairList.Add(new ChoiceItem(
                    StringUtil.GetTankName(tankId),
                    () => {
                        ChoicePanel.GetInstance().Close();
                        // Each option's lambda captures its own tankId and tankStat, because C#
                        // gives every foreach iteration a fresh variable.
                        repairTankId = tankId;
                        // The price comes from the tank itself, scaled by the town consume rate
                        // read at talk start.
                        repairGold = tankStat.GetRepaiGold(consumeRate);
                        CanvasManager.GetInstance().ShowMoney(true);


                        confirmRepairTalkItem.talkText =
                            string.Format("{0}的修理费\n一共{1}G，\n确定要修理吗？",
                                StringUtil.GetTankName(tankId),
                                repairGold);
                        HandleTalk("t1001");
                    })
                );
            }
        }


        List<ChoiceItem> welColmeChoice = new List<ChoiceItem>();
        welColmeChoice.Add(new ChoiceItem("修理", () => {
            // The checks run in order: no tanks at all gives "t3333", tanks with nothing broken
            // give "t4444", and otherwise the list node "t1000" is shown.
            if (tankIds.Count == 0) {
                HandleTalk("t3333");
                ChoicePanel.GetInstance().Close();
                return;
            }

            if (tankRepairList.Count == 0) {
                HandleTalk("t4444");
                ChoicePanel.GetInstance().Close();
                return;
            }

            ChoicePanel.GetInstance().Close();
            HandleTalk("t1000");
        }));
        welColmeChoice.Add(new ChoiceItem("回收", () => {
            ChoicePanel.GetInstance().Close();
            // The talk ends first, and only then does the recycle panel open.
            HandleTalk("t9999");

            TankRecyclePanel.GetInstance().Open(0, 0, true);
        }));
        welColmeChoice.Add(new ChoiceItem("来看你", () => {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t6000");
        }));
        welColmeChoice.Add(new ChoiceItem("没事", () => {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
        }));

        talkItemList.Add(new TalkItem("t0001", babaName, "怎么...是你呀！\n干嘛回来了？", null, welColmeChoice));
        talkItemList.Add(new TalkItem("t3333", babaName, "没看到你的战车，\n要不开过来我帮你看看？", null, "t9999"));
        talkItemList.Add(new TalkItem("t4444", babaName, "哇！\n坏得太厉害了吧！", null, "t4445"));
        talkItemList.Add(new TalkItem("t4445", babaName, "开玩笑的，\n哪里都没有坏！\n放心吧！", null, "t9999"));
        talkItemList.Add(new TalkItem("t1000", babaName, "要修理哪辆战车？", null, tankRepairList));

        talkItemList.Add(new TalkItem("t9998", babaName, "算了，\n这次不收你的钱！\n免费给你修！", null, "t9999"));
        talkItemList.Add(confirmRepairTalkItem);

        talkItemList.Add(new TalkItem("t6000", babaName, "混蛋，\n你这家伙！", null, "t6001"));
        talkItemList.Add(new TalkItem("t6001", babaName, "你呀！\n真让我感动！\n明白吗？", null, "t9999"));
        foreach (var talkItem in talkItemList) {
            this.talkDic.Add(talkItem.talkId, talkItem);
        }
        return "t0001";
    }

    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }


    /// <summary>
    /// Collects each actor's tank id in party order, then the qianyin tank id if one is set;
    /// duplicate ids are not removed.
    /// </summary>
    private List<string> GetTankIds() {
        var retList = new List<string>();
        foreach (var actorStat in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(actorStat.tankId)) {
                retList.Add(actorStat.tankId);
            }
        }
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
            retList.Add(SaveManager.GetSavePlayer().qianyinTankId);
        }
        return retList;
    }
}
