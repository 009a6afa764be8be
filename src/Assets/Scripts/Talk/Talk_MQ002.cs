/*
 * Builds the branching dialogue for the MQ002 quest: Talk_MQ002 serves the main2 NPC and
 * Talk_MQ002A serves the hunter. Each OnTalkInit reads what it needs from the save and TaskHelper,
 * adds TalkItem nodes linked by string ids into talkDic, and returns the starting id. A node
 * either names the next id, offers ChoiceItems whose callbacks close the ChoicePanel and jump with
 * HandleTalk, or runs an action. Talk_MQ002 starts the quest with AddTask. Talk_MQ002A reports an
 * outcome by passing "0010" (paying) or "0020"/"0030" (winning a fight) to OnTask. Talk_MQ002 then
 * offers to let main2 join and passes the current code back to OnTask once that join completes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_MQ002 : TalkBase
{
    /// <summary>
    /// Portraits and display names for main1 and main2, filled at the start of OnTalkInit and
    /// reused by every TalkItem built in that call.
    /// </summary>
    Sprite headPlayer;
    Sprite headPlayer2;
    string namePlayer;
    string namePlayer2;
    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        headPlayer2 = SpriteUtil.GetHeadSprite("main2");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        // The indexer throws KeyNotFoundException if the save has no "main1" entry, whereas
        // main2's name comes from StringUtil instead.
        namePlayer = savePlayer.nameDic["main1"];
        namePlayer2 = StringUtil.GetNameById("main2");

        GameObject player = GameManager.GetInstance().player;

        List<TalkItem> talks = new List<TalkItem>();

        // A null or empty code takes the first branch. The next two branches match specific codes,
        // and any other code adds no nodes at all.
        string taskCode = TaskHelper.GetTaskStatCode(TaskID.MQ002);
        if (string.IsNullOrEmpty(taskCode))
        {
            // The quest is offered only when the player has at least one human on a tank. With
            // zero, the NPC just advertises repairs.
            if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
            {
                // One list object is passed to t0007, t0010, t0011 and t0012, so every answer
                // leads back to the same menu until the player picks the solving option.
                List<ChoiceItem> choiceItems = new List<ChoiceItem> { 
                new ChoiceItem("赔多少钱？", delegate {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t0010");
                }),
                 new ChoiceItem("让家人帮忙", delegate {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t0011");
                })};
                // This option is added separately because its callback refers to choiceItems
                // itself. The lambda captures the variable, which is already assigned by the time
                // the option is clicked.
                choiceItems.Add(new ChoiceItem("他在哪里？", delegate {
                    // The Count == 3 guard makes the first click append "我来解决" and later clicks
                    // skip it, so the list grows from three to four exactly once. The append
                    // happens before HandleTalk("t0012"), whose node was built with this same list
                    // object.
                    if (choiceItems.Count == 3)
                    {
                        choiceItems.Add(new ChoiceItem("我来解决", new UnityEngine.Events.UnityAction(delegate ()
                        {
                            ChoicePanel.GetInstance().Close();
                            HandleTalk("t0100");
                        })));
                    }

                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t0012");
                }));

                talks.Add(new TalkItem("t0001", namePlayer2, "怎么又来了，不是说好宽限几日吗？", headPlayer2, "t0002"));
                talks.Add(new TalkItem("t0002", namePlayer, "什么？", headPlayer, "t0003"));
                talks.Add(new TalkItem("t0003", namePlayer2, "哦，看错了，\n我还以为你是那个猎人", headPlayer2, "t0004"));
                talks.Add(new TalkItem("t0004", namePlayer, "哪个猎人？", headPlayer, "t0005"));

                talks.Add(new TalkItem("t0005", namePlayer2, "那个猎人之前找过我修车，\n然后前几日又来找我，\n非要说我把他螺丝拧松了", headPlayer2, "t0006"));
                talks.Add(new TalkItem("t0006", namePlayer2, "我给他说了绝对不可能，\n他不听！\n就非要缠着我让我赔钱", headPlayer2, "t0007"));
                talks.Add(new TalkItem("t0007", namePlayer2, "我还能怎么挣钱，\n就只好在这里天天加班了", headPlayer2, choiceItems));

                talks.Add(new TalkItem("t0010", namePlayer2, "狮子大开口，他说要赔他500G", headPlayer2, choiceItems));
                talks.Add(new TalkItem("t0011", namePlayer2, "我的家人没在这里，\n我一个人出来打拼的", headPlayer2, choiceItems));
                talks.Add(new TalkItem("t0012", namePlayer2, "他应该在镇里晃悠，\n看我一出这个工坊,\n就来找我麻烦", headPlayer2, choiceItems));
                
                //解决问题
                talks.Add(new TalkItem("t0100", namePlayer, "这样吧，我去找他问问怎么回事。", headPlayer, "t0101"));
                // This is the only place the quest is started. AddTask runs after the reply is
                // shown, then control jumps to t9999, an id this method never adds.
                talks.Add(new TalkItem("t0101", namePlayer2, "行，那就麻烦你了！", headPlayer2, () =>
                {
                    TaskHelper.AddTask(TaskID.MQ002);
                    HandleTalk("t9999");
                }));
            }
            else{
                talks.Add(new TalkItem("t0001", namePlayer2, "你好，这里可以修理战车！\n可以把你战车开过来，\n我再帮你看哦", headPlayer2, "t0002"));
            }
        }
        else if (taskCode.Equals("0001"))
        {
            talks.Add(new TalkItem("t0001", namePlayer2, "麻烦你了，帮我问问怎么回事吧", headPlayer2, "t0002"));
        }
        else if (taskCode.Equals("0010") || taskCode.Equals("0020") || taskCode.Equals("0030"))
        {
            talks.Add(new TalkItem("t0001", namePlayer2, "谢谢你帮我解决了麻烦", headPlayer2, "t0002"));
            talks.Add(new TalkItem("t0002", namePlayer2, "要是可以的话，请务必让我加入你的队伍！", headPlayer2, "t0003"));
            talks.Add(new TalkItem("t0003", namePlayer2, "我励志要成为有名的机械师，\n我相信你一定需要一个机械师的，\n所以，我可以加入你吗？", headPlayer2,
                new List<ChoiceItem> {
                             new ChoiceItem("可以", ()=> {
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t9999");
                                 // OnTask runs only when HandleNewHumanJoin invokes this callback.
                                 // The captured taskCode (0010, 0020 or 0030) is passed back
                                 // unchanged, and gameObject is this NPC's own object.
                                 GameManager.GetInstance().HandleNewHumanJoin("main2", gameObject, ()=> {
                                    TaskHelper.OnTask(TaskID.MQ002, taskCode);
                     });
                             }) ,
                             new ChoiceItem("不可以", ()=> {
                                 ChoicePanel.GetInstance().Close();
                                 // Declining makes no OnTask call, so the code is unchanged and
                                 // the same offer is built on the next talk.
                                 HandleTalk("t0010");
                             })
            }));
            talks.Add(new TalkItem("t0010", namePlayer2, "好吧，要是改变主意了，\n随时来找我，我在这里等你，\n然后谢谢你帮我", headPlayer2, "t9999"));
        }

        // Ids must be distinct within the branch taken because each node is keyed by talkId. Every
        // branch that adds nodes defines t0001, the id returned below.
        foreach (var item in talks)
        {
            talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}

/// <summary>
/// The hunter's dialogue does not depend on the quest code. Each of its endings passes "0001" as
/// the first argument to OnTask, together with the outcome code.
/// </summary>
public class Talk_MQ002A : TalkBase
{
    Sprite headPlayer;
    Sprite headPlayer2;
    string namePlayer;
    string namePlayer2;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        headPlayer2 = SpriteUtil.GetHeadSprite("main2");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        namePlayer2 = StringUtil.GetNameById("main2");

        GameObject player = GameManager.GetInstance().player;

        List<TalkItem> talks = new List<TalkItem>();

        talks.Add(new TalkItem("t0001", namePlayer, "你认识克里夫吗？", headPlayer, "t0002"));
        talks.Add(new TalkItem("t0002", "暴躁猎人", "知道，就是工坊里头那个修理工嘛！", null, "t0003"));
        talks.Add(new TalkItem("t0003", namePlayer, "他是不是欠你一笔钱？", headPlayer, "t0004"));
        talks.Add(new TalkItem("t0004", "暴躁猎人", "对，不多不少，刚好500G，\n怎么？你是来给钱的？", null,
            new List<ChoiceItem> {
                             new ChoiceItem("是的", delegate (){
                    ChoicePanel.GetInstance().Close();
                    // Gold is only checked here, and the 500 is deducted later in t9001's action.
                    // With exactly 500 the check passes and the balance ends at 0; with 499 the
                    // player gets t8000 and nothing changes.
                    if(SaveManager.GetSavePlayer().gold >= 500)
                    {
                        HandleTalk("t9000");
                    }
                    else{
                        HandleTalk("t8000");
                    }

                }) ,
                                 new ChoiceItem("收手吧", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t0010");
                }),
                new ChoiceItem("怎么回事", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t0020");
                })
                }));

        talks.Add(new TalkItem("t0010", namePlayer, "收手吧，你这么敲诈人家是不对的！", headPlayer, "t0011"));
        talks.Add(new TalkItem("t0011", "暴躁猎人", "你瞎说什么，信不信我揍你！", null, //此处触发战斗,战斗结束结束关闭当前NPC
                        new List<ChoiceItem> {
                             new ChoiceItem("来吧打一架", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                    ///战斗
                    GameManager.GetInstance().isPause = true;
                    BattleParam.isBoss = true;
                    BattleParam.banEscape = true;
                    BattleParam.onWinBattleActionAfterChangeScene = delegate (){
                        GameManager.GetInstance().isPause = true;
                        TalkPanel.GetInstance().Open(null,"暴躁猎人","哎呀，我错了哥，再也不敢了！",delegate () {
                        },delegate () {
                            TalkPanel.GetInstance().Close();
                            // While the screen is black, the NPC is hidden and OnTask receives
                            // "0020". Only the fade-out callback clears isPause.
                            BlackPanel.GetInstance().FadeIn(delegate(){
                            gameObject.SetActive(false);
                            TaskHelper.OnTask(TaskID.MQ002, "0001", "0020");
                            BlackPanel.GetInstance().FadeOut(delegate(){
                                GameManager.GetInstance().isPause = false;
                            });
                        });
                        });
                    };
                    // Both fight routes start the same enemy group.
                    var enm = PrefabUtil.GetEnemyGroupObj("EG_00020A");
                    GameManager.GetInstance().OnBattleForEnemyGroup(enm);


                }) ,
                                 new ChoiceItem("我信我信", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
                }));
        talks.Add(new TalkItem("t0020", namePlayer, "不是大哥，我就想知道，究竟怎么回事？你分享一下，好给我这样新来的避避雷嘛", headPlayer, "t0021"));
        talks.Add(new TalkItem("t0021", "暴躁猎人", "害，没啥好避雷的，\n我听大家说这个克里夫很软弱，\n我就寻思敲诈一笔", null, "t0022"));
        talks.Add(new TalkItem("t0022", "暴躁猎人", "结果他就一直给我加班挣钱，\n比起拿钱，我觉得太好玩了", null, "t0023"));
        talks.Add(new TalkItem("t0023", namePlayer, "原来是这样，我请你马上停止你的行为吧", headPlayer, "t0024"));
        talks.Add(new TalkItem("t0024", "暴躁猎人", "什么玩意儿？信不信我揍你！", null, //此处触发战斗,战斗结束结束关闭当前NPC
                        new List<ChoiceItem> {
                             new ChoiceItem("来吧打一架", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                    ///战斗
                    GameManager.GetInstance().isPause = true;
                    BattleParam.isBoss = true;
                    BattleParam.banEscape = true;
                    BattleParam.onWinBattleActionAfterChangeScene = delegate (){
                        GameManager.GetInstance().isPause = true;


                        TalkPanel.GetInstance().Open(null,"暴躁猎人","哎呀，我错了哥，再也不敢了！",delegate () {
                        },delegate () {
                            TalkPanel.GetInstance().Close();
                            BlackPanel.GetInstance().FadeIn(delegate(){
                            gameObject.SetActive(false);
                            // This is the same battle setup as the t0011 fight. The only
                            // difference is that a win here passes "0030" to OnTask.
                            TaskHelper.OnTask(TaskID.MQ002, "0001", "0030");
                            BlackPanel.GetInstance().FadeOut(delegate(){
                                GameManager.GetInstance().isPause = false;
                            });
                        });
                        });


                    };
                    var enm = PrefabUtil.GetEnemyGroupObj("EG_00020A");
                    GameManager.GetInstance().OnBattleForEnemyGroup(enm);


                }) ,
                                 new ChoiceItem("我信我信", delegate (){
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
                }));

        talks.Add(new TalkItem("t8000", namePlayer, "不要意思，钱没带够", headPlayer, "t8001"));
        talks.Add(new TalkItem("t8001", "暴躁猎人", "滚一边儿去！", null, "t9999"));

        talks.Add(new TalkItem("t9000", namePlayer, "是的，给你500G", headPlayer, "t9001"));
        // This action deducts the gold and reports "0010", then hides the NPC under the black
        // fade. t9999 is handled only after the fade-out finishes.
        talks.Add(new TalkItem("t9001", "暴躁猎人", "不错，那我就当什么都没发生过！", null, delegate (){
            SaveManager.GetSavePlayer().gold -= 500;
            TaskHelper.OnTask(TaskID.MQ002, "0001", "0010");
            BlackPanel.GetInstance().FadeIn(delegate(){
                gameObject.SetActive(false);
                BlackPanel.GetInstance().FadeOut(delegate(){
                    HandleTalk("t9999");
                });
            });
        }));

        foreach (var item in talks)
        {
            talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
