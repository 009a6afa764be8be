/*
 * Offers a four-question quiz; answering all four correctly sets the jiasu0 player preference to
 * 1, after which Start hides this NPC. Questions t1000 to t1003 form a chain in which every answer
 * moves on to the next id. Only the first-listed choice of each question increments the shared
 * local count. t1004 compares count with 4 to route either to the reward lines or to the
 * consolation line.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk加速权限 : TalkBase
{
    private Sprite headPlayer;
    private string namePlayer;
    /// <summary>
    /// The NPC stays active only while jiasu0 is 0, so any non-zero value, such as the 1 written on
    /// a perfect score, hides it when the component starts.
    /// </summary>
    private void Start()
    {
        var cnt = SaveManager.GetPPValue("jiasu0");
        this.gameObject.SetActive(cnt == 0);
    }

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , "神秘猎人"
            , "有没有兴趣回答\n我出的题目？\n有神秘奖励哦！",
            null
            , new List<ChoiceItem> {
                    new ChoiceItem("好的", () => {
                        // Accepting jumps to the first question; declining ends the talk at t9999.
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1000");
                    }),
                    new ChoiceItem("算了", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t9999");
                    }),
                }));

        // A local captured by every answer lambda and by t1004, so all of them share one counter;
        // a new counter starting at 0 is created each time OnTalkInit runs.
        int count = 0;
        var choiceLst = new List<ChoiceItem> {
                    new ChoiceItem("完全免费", () => {
                        ChoicePanel.GetInstance().Close();
                        count++;
                        HandleTalk("t1001");
                    }),
                    new ChoiceItem("点卡收费", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1001");
                    }),
                    new ChoiceItem("某宝某鱼购买", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1001");
                    }),
                    new ChoiceItem("月卡收费", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1001");
                    }),
                };
        // choiceLst is replaced by the result of DataUtil.RandomSortList before it is registered;
        // scoring is tied to each choice's lambda, not its position, so reordering does not change
        // which answer counts.
        choiceLst = DataUtil.RandomSortList(choiceLst);
        lst.Add(new TalkItem("t1000"
            , "神秘猎人"
            , "第一题：以下对\n本游戏的描述，\n正确的是？",
            null
            , choiceLst));

        choiceLst = new List<ChoiceItem> {
                    new ChoiceItem("AUTHORX", () => {
                        ChoicePanel.GetInstance().Close();
                        count++;
                        HandleTalk("t1002");
                    }),
                    new ChoiceItem("AUTHROX", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1002");
                    }),
                    new ChoiceItem("AUHTORX", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1002");
                    }),
                    new ChoiceItem("AUTHORY", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1002");
                    }),
                };
        choiceLst = DataUtil.RandomSortList(choiceLst);
        lst.Add(new TalkItem("t1001"
            , "神秘猎人"
            , "第二题：以下哪个是本游戏作者？",
            null
            , choiceLst));

        choiceLst = new List<ChoiceItem> {
                    new ChoiceItem("PAINTERZ", () => {
                        ChoicePanel.GetInstance().Close();
                        count++;
                        HandleTalk("t1003");
                    }),
                    new ChoiceItem("PAINTREZ", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1003");
                    }),
                    new ChoiceItem("PIANTERZ", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1003");
                    }),
                    new ChoiceItem("PAONTERZ", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1003");
                    }),
                };
        choiceLst = DataUtil.RandomSortList(choiceLst);
        lst.Add(new TalkItem("t1002"
            , "神秘猎人"
            , "第三题：以下哪个是本游戏\n美术开发大佬？",
            null
            , choiceLst));

        choiceLst = new List<ChoiceItem> {
                    new ChoiceItem("ARTISTQ", () => {
                        ChoicePanel.GetInstance().Close();
                        count++;
                        HandleTalk("t1004");
                    }),
                    new ChoiceItem("ARITSTQ", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1004");
                    }),
                    new ChoiceItem("ARTISTO", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1004");
                    }),
                    new ChoiceItem("ARTSITQ", () =>{
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1004");
                    }),
                };
        choiceLst = DataUtil.RandomSortList(choiceLst);
        lst.Add(new TalkItem("t1003"
            , "神秘猎人"
            , "第四题：以下哪个是本游戏\n美术支持？",
            null
            , choiceLst));

        lst.Add(new TalkItem("t1004"
            , "神秘猎人"
            , "好了，回答完毕，\n让我来看看\n你的回答情况"
            , null
            , () => {
                //回答全对
                if (count == 4)
                {
                    HandleTalk("t2000");
                }
                else
                {
                    HandleTalk("t3000");
                }

            }));
        lst.Add(new TalkItem("t2000"
            , "神秘猎人"
            , "不错！全部答对了！\n奖励你本游戏的" +
            "更高加速权限，\n在主菜单的模式下调整哦"
            , null
            , "t2001"));
        lst.Add(new TalkItem("t2001"
            , "神秘猎人"
            , "那么，有缘再见了！",
            null,
            () =>
            {
                // Written before the object is hidden and the talk ends; this is the value Start
                // reads, so the NPC is hidden on later loads.
                SaveManager.SetPPValue("jiasu0", 1);
                this.gameObject.SetActive(false);
                HandleTalk("t9999");
            }));

        // The failure path ends at t9999 without touching jiasu0, so Start leaves the NPC active
        // while the value is still 0.
        lst.Add(new TalkItem("t3000"
            , "神秘猎人"
            , "真可惜，\n差一点就全对了！\n" +
            "再接再厉吧！"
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
