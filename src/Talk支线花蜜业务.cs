/*
 * Builds the nectar merchant's dialogue for his side task, choosing lines by the task's state at
 * init. Before the task is taken, he offers it with three choices. While it is unfinished, he
 * checks for one "zhaozehuami" entry holding at least five; if there is one, five are taken and
 * the task step is marked done. Once finished, he only thanks the player by name. Items are linked
 * by id, registered in talkDic, and the dialogue starts at "t0001".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Talk支线花蜜业务 : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        var savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> talkitems = new List<TalkItem>();

        //检查任务是否开启
        var taskItemState = TaskHelper.GetTaskItemStat(TaskID.支线花蜜业务, "0001");

        if (taskItemState == TaskItemStat.NotGet)
        {

            talkitems.Add(new TalkItem("t0001", "花蜜老板", "勇士！\n我见你身手不凡，\n有个委托你接不接？", null, "t0002"));

            talkitems.Add(new TalkItem("t0002", namePlayer, "什么活？", headPlayer, "t0003"));

            talkitems.Add(new TalkItem("t0003", "花蜜老板", "是这样的，麦基镇的沼泽，\n有很多独特的花朵。", null, "t0004"));

            // The second choice jumps to "t2000", which repeats the same three choices, so the
            // player can ask again any number of times before accepting or leaving.
            talkitems.Add(new TalkItem("t0004", "花蜜老板", "你帮我采集一些，可以吗？\n这样吧，我出400G，你给我带\n5份花蜜回来。如何？", null, new List<ChoiceItem>() {
                new ChoiceItem("我接了！", ()=> {
                    TaskHelper.AddTask(TaskID.支线花蜜业务);
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }),
                new ChoiceItem("你为啥不去？",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t2000");
                }),
                new ChoiceItem("算了",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
            }));

            // Both accept paths end here after the task has been added.
            talkitems.Add(new TalkItem("t1000", "花蜜老板", "好的，\n你快去快回", null, "t9999"));

            talkitems.Add(new TalkItem("t2000", "花蜜老板", "哪有老板自己\n去干活的呀，\n你说是吧？", null, new List<ChoiceItem>() {
                new ChoiceItem("我接了！", ()=> {
                    TaskHelper.AddTask(TaskID.支线花蜜业务);
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }),
                new ChoiceItem("你为啥不去？",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t2000");
                }),
                new ChoiceItem("算了",()=>
                {
                     ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                })
            }));

        }
        else if (taskItemState == TaskItemStat.NotFinish)
        {

            // Only a single entry that alone holds five or more matches.
            var collects = SaveManager.GetSavePlayer().items.Where(b=>b.id.Equals("zhaozehuami")&&b.num>=5).ToList();

            if (collects.Count > 0)
            {

                talkitems.Add(new TalkItem("t0001", namePlayer, $"你要的5份\n沼泽花蜜,\n收集完了。", headPlayer, "t0002"));

                talkitems.Add(new TalkItem("t0002", "花蜜老板", $"不愧是你！\n这是你的奖励！", null, () =>
                {
                    // The jump to "t9999" is issued first; the deduction and task update follow in
                    // the same callback.
                    HandleTalk("t9999");

                    //物品数量-5
                    collects[0].num -= 5;

                    var savePlayer = SaveManager.GetSavePlayer();
                    savePlayer.AfterUseItem(collects[0]);

                    TaskHelper.OnTask(TaskID.支线花蜜业务, "0001");

                }));

            }
            else
            {
                talkitems.Add(new TalkItem("t0001", "花蜜老板", $"5份\n沼泽花蜜\n找齐了吗？", null, "t0002"));
                talkitems.Add(new TalkItem("t0002", namePlayer, "快了快了...", headPlayer, "t9999"));
            }
        }
        else
        {
            // The player's saved name is interpolated into the thanks.
            talkitems.Add(new TalkItem("t0001", "花蜜老板", $"谢谢你，{namePlayer}", null, "t9999"));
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
