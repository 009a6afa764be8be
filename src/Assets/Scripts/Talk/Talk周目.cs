/*
 * Lets the player move to the next cycle of the game after checks against the save. The same
 * choice list is shown on the greeting t0001 and at the end of the three-line explanation, so the
 * explanation returns to the menu. Choosing the next cycle leads to one of three lines. Rented
 * tanks block the move. Otherwise, killing at least as many wanted targets as are configured, or
 * the ZHOUMU_WANTED_LIMIT setting, allows it, and anything else blocks it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk周目 : TalkBase
{
    private Sprite headPlayer;
    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        var lst = new List<TalkItem>();

        // These three values are read when the talk is built, not when the choice is made, so
        // changes during the conversation are not seen.
        var tankHuanTankStats = SaveManager.GetSavePlayer().GetTankRentedList();
        var killWanted = SaveManager.GetSavePlayer().wantedRecords.Count;
        var maxWanted = DataUtil.wantedConfigDic.Count;
        var choiceLst = new List<ChoiceItem> {
                    new ChoiceItem("说明", () => {
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1000");
                    }),
                    new ChoiceItem("下一周目", () =>{
                        ChoicePanel.GetInstance().Close();
                        // Rented tanks are checked first, so they block the new cycle even when
                        // the wanted condition holds.
                        if(tankHuanTankStats.Count > 0)//还有租车
                        {
                            HandleTalk("t3000");
                        }else if(killWanted >= maxWanted || GameSetting.ZHOUMU_WANTED_LIMIT)//赏金
                        {
                            HandleTalk("t2000");
                        }else
                        {
                            HandleTalk("t4000");
                        }
                    }),
                    new ChoiceItem("没事", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t9999");
                    }),
                };
        lst.Add(new TalkItem("t0001"
            , "周目员"
            , "这里是周目员，\n可以在我这里\n进入下一周目",
            null
            , choiceLst));

        lst.Add(new TalkItem("t1000"
            , "周目员"
            , "确认进入下一周目，\n除了角色数据、道具、战车数据，\n其他都会清除。"
            , null
            , "t1001"));
        lst.Add(new TalkItem("t1001"
            , "周目员"
            , "周目越高，\n敌人越强，\n可锻造等级上限也会越高。"
            , null
            , "t1002"));
        lst.Add(new TalkItem("t1002"
            , "周目员"
            , "进入新周目前，\n建议备份存档，\n避免一些不可逆的损失。"
            , null
            , choiceLst));

        lst.Add(new TalkItem("t2000"
            , "周目员"
            , "好的，\n游戏将会退出，\n再次读档就会进入新的周目了",
            null,
            () =>
            {
                HandleTalk("t9999");
                
                // When VerifiedIncomeClient.Enabled is true, the new cycle is handed to
                // BeginNewCycle, whose first callback quits and whose second shows a message
                // through TorsaVia.HotfixBridge.Tip. The return skips the local OnNewZhoumu, so
                // only one of the two paths runs.
                if (VerifiedIncomeClient.Enabled)
                {
                    VerifiedIncomeClient.BeginNewCycle(
                        () => Application.Quit(),
                        message => TorsaVia.HotfixBridge.Tip(message));
                    return;
                }

                // OnNewZhoumu runs before Application.Quit, so the save is changed before the
                // application exits.
                SaveManager.GetSavePlayer().OnNewZhoumu();
                Application.Quit();
            }));

        lst.Add(new TalkItem("t3000"
            , "周目员"
            , "还有租车没还，\n无法进入\n下一个周目。"
            , null
            , "t9999"));
        lst.Add(new TalkItem("t4000"
            , "周目员"
            , "还有赏金首没有消灭\n无法进入下一个周目。"
            , null
            , "t9999"));
        foreach (TalkItem item in lst)
        {
            this.talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();

    }
}
