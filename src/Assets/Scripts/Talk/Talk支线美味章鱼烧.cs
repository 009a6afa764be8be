/*
 * Builds the cook's dialogue for the octopus-ball side task, choosing lines by the task's state
 * when the talk starts. Before the task is taken, the cook offers it. While it is unfinished, the
 * cook checks for one "zhangyuxu" entry holding at least ten, and if there is one, removes ten and
 * advances the task. Once the task is done, the cook offers to trade tentacles for
 * "hf_zhangyushao" at three to one. Items link to each other by id, are registered in talkDic, and
 * the dialogue starts at "t0001".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Talk支线美味章鱼烧 : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    string taskId = TaskID.支线美味章鱼烧;

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        var savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> talkitems = new List<TalkItem>();

        //检查任务是否开启
        var taskItemState = TaskHelper.GetTaskItemStat(taskId, "0001");

        if (taskItemState == TaskItemStat.NotGet)
        {

            talkitems.Add(new TalkItem("t0001", "厨师", "好馋啊，\n好想吃章鱼烧", null, "t0002"));

            talkitems.Add(new TalkItem("t0002", namePlayer, "哪里有章鱼烧？\n我也要吃！", headPlayer, "t0003"));

            // Accepting adds the task before jumping to the cook's reply; declining only closes
            // the choice panel and goes to "t9999".
            talkitems.Add(new TalkItem("t0003", "厨师", "你帮我从工厂外\n打猎10个章鱼须，\n我做给你吃！", null, new List<ChoiceItem>() {
                new ChoiceItem("小事一桩", ()=> {
                    TaskHelper.AddTask(taskId);
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }),
                new ChoiceItem("算了",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
            }));


            talkitems.Add(new TalkItem("t1000", "厨师", "好的，\n快去快回！", null, "t9999"));

        }
        else if (taskItemState == TaskItemStat.NotFinish)
        {

            // Only a single entry that alone holds ten or more matches; otherwise the branch below
            // shows the reminder lines.
            var collects = SaveManager.GetSavePlayer().items.Where(b=>b.id.Equals("zhangyuxu")&&b.num>=10).ToList();

            if (collects.Count > 0)
            {

                talkitems.Add(new TalkItem("t0001", namePlayer, $"你要的10个\n章鱼须,\n收集完了。", headPlayer, "t0002"));

                talkitems.Add(new TalkItem("t0002", "厨师", $"非常感谢！\n这是你的奖励！", null, () =>
                {
                    HandleTalk("t9999");

                    //物品数量-10
                    collects[0].num -= 10;

                    var savePlayer = SaveManager.GetSavePlayer();
                    savePlayer.AfterUseItem(collects[0]);

                    TaskHelper.OnTask(taskId, "0001");

                }));

            }
            else
            {
                talkitems.Add(new TalkItem("t0001", "厨师", $"10个章鱼须\n找齐了吗？", null, "t0002"));
                talkitems.Add(new TalkItem("t0002", namePlayer, "快了快了...", headPlayer, "t9999"));
            }
        }
        else
        {
            // This item is kept in a variable so the exchange callback can rewrite its text with
            // the real count before jumping to it; until then it shows the placeholder X.
            TalkItem talkItem = new TalkItem("t1000", "厨师", $"来，给你X份章鱼烧。", null, "t0002");
            talkitems.Add(talkItem);
            talkitems.Add(new TalkItem("t0001", "厨师", $"需要用章鱼须\n兑换章鱼烧吗？\n三比一。", null, new List<ChoiceItem>() {
                new ChoiceItem("兑换",()=> {
                     // The stack is looked up again on click rather than at init, so the count
                     // reflects the inventory at that moment.
                     var collects = SaveManager.GetSavePlayer().items.Where(b=>b.id.Equals("zhangyuxu")).ToList();

		            if (collects.Count > 0 && collects[0].num >= 3)
                    {
                        // Integer division decides the payout: 11 tentacles give 3 dishes and
                        // leave 2.
                        int zhangyushaoCount = collects[0].num / 3;
                        collects[0].num -= zhangyushaoCount * 3;

                        var savePlayer = SaveManager.GetSavePlayer();
                        savePlayer.AfterUseItem(collects[0]);

                        ItemUtil.AddItemInstanceToPlayer(new ItemInstance("hf_zhangyushao", zhangyushaoCount,false));

                        talkItem.talkText = $"来，给你{zhangyushaoCount}份章鱼烧。";

                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t1000");
                    }
                    else
                    {
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t2000");
                    }
                }),
                new ChoiceItem("算了",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
            }));
            talkitems.Add(new TalkItem("t2000", "厨师", "章鱼须数量不足啊。", null, "t0002"));
        }

        foreach (var talkItem in talkitems)
        {
            talkDic.Add(talkItem.talkId, talkItem);
        }
        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
