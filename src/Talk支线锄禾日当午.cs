/*
 * Builds the farmer's dialogue for the soil-loosening task, choosing lines by the task's state at
 * init. Progress is read from the event stat "maijiwadi" rather than from the inventory. When it
 * reaches 12, the task step is marked done and "jingpian_baoshi" is given. Nothing is consumed,
 * and talking after completion only brings the closing banter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Talk支线锄禾日当午 : TalkBase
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



        string taskId = TaskID.支线锄禾日当午;
        //检查任务是否开启
        var taskItemState = TaskHelper.GetTaskItemStat(taskId, "0001");

        if (taskItemState == TaskItemStat.NotGet)
        {
            //如果没有，开启

            talkitems.Add(new TalkItem("t0001", "大叔", "勇士！\n我这有个好东西，\n要不要看看？", null, "t0002"));

            talkitems.Add(new TalkItem("t0002", namePlayer, "什么好东西？", headPlayer, "t0003"));

            talkitems.Add(new TalkItem("t0003", "大叔", $"你看\n（说着，大叔把他手里\n的镜片拿了出来）", null, "t0004"));
            talkitems.Add(new TalkItem("t0004", namePlayer, $"这是...\n...\n大叔你的老花镜吗？", headPlayer, "t0005"));

            talkitems.Add(new TalkItem("t0005", "大叔", $"这是宝贝，\n你要不要？", null, "t0006"));
            talkitems.Add(new TalkItem("t0006", namePlayer, $"当然要，\n怎么给到我呢？", headPlayer, "t0007"));


            // Accepting adds the task and goes to the farmer's warning line; declining goes
            // straight to "t9999".
            talkitems.Add(new TalkItem("t0007", "大叔", $"看到前面这片萝卜地了吗？\n你帮我松土，\n我给你宝贝。", null, new List<ChoiceItem>() {
                new ChoiceItem("没问题！", ()=> {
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

            talkitems.Add(new TalkItem("t1000", "大叔", "哈哈，\n可不能反悔哦。", null, "t9999"));

        }
        else if (taskItemState == TaskItemStat.NotFinish)
        {

            var num = SaveManager.GetSavePlayer().GetEventStat("maijiwadi");

            // Any value of 12 or more counts as done; for example, 11 still shows the
            // encouragement lines.
            if (num >= 12)
            {

                talkitems.Add(new TalkItem("t0001", namePlayer, $"12块土\n我全部松完了。", headPlayer, "t0002"));

                talkitems.Add(new TalkItem("t0002", "大叔", $"不错，不错\n来把宝贝收好了。", null, () =>
                {
                    HandleTalk("t9999");

                    // The task is advanced before the reward item is added, both after the jump to
                    // "t9999" is issued.
                    TaskHelper.OnTask(taskId, "0001");

                    ItemUtil.AddItem("jingpian_baoshi");
                }));

            }
            else
            {
                talkitems.Add(new TalkItem("t0001", "大叔", $"行不行啊，\n没累着吧！", null, "t0002"));
                talkitems.Add(new TalkItem("t0002", namePlayer, "休息一下，\n马上就搞定了", headPlayer, "t9999"));
            }
        }
        else
        {
            talkitems.Add(new TalkItem("t0001", "大叔", $"还想松土吗？\n不过没宝贝\n给你了哦！", null, "t0002"));
            talkitems.Add(new TalkItem("t0002", namePlayer, "不了不了，\n我家着火了，\n我得回去看看", headPlayer, "t9999"));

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
