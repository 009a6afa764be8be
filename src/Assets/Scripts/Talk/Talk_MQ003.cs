/*
 * Drives the MQ003 quest across three NPCs that each read its stat code. Talk_MQ003 explains a
 * puzzle and starts the quest; on code "0001" it shows a shuffled answer menu, where one answer
 * passes "0020" to OnTask and every wrong one passes "0010". On "0010", Talk_MQ003B takes 1000
 * gold and reports "0011", after which Talk_MQ003 reports "0021". Talk_MQ003A acts only on "0020"
 * or "0021" while the quest is unfinished: it calls UpdateOnTask(false) on the scene's SC_MQ003
 * and passes the current code to OnTask.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_MQ003 : TalkBase
{
    Sprite headPlayer;
    string namePlayer;
    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        GameObject player = GameManager.GetInstance().player;

        List<TalkItem> talks = new List<TalkItem>();
        // A null or empty code means the puzzle has not been explained yet. Codes other than 0001,
        // 0010 and 0011 fall through to the final else.
        var taskCode = TaskHelper.GetTaskStatCode(TaskID.MQ003);
        if (string.IsNullOrEmpty(taskCode))
        {
            talks.Add(new TalkItem("t0001", "社长", "41\n43\n47", null, "t0002"));
            talks.Add(new TalkItem("t0002", "社长", "数质数吧\n质数是谁也无法分割的数字", null, "t0003"));
            talks.Add(new TalkItem("t0003", namePlayer, "想要战车", headPlayer, "t0004"));
            talks.Add(new TalkItem("t0004", "社长", "想要...什么？", null, "t0005"));
            talks.Add(new TalkItem("t0005", namePlayer, "听说你有一台吉普车，\n你又不用，不如给我吧。", headPlayer, "t0006"));
            talks.Add(new TalkItem("t0006", "社长", "令人悲痛，\n我是多么不想,\n和我的吉普车分离！", null, "t0007"));
            talks.Add(new TalkItem("t0007", "社长", "如果非要，\n那你得帮我解决一个难题", null, "t0008"));
            talks.Add(new TalkItem("t0008", namePlayer, "什么难题？", headPlayer, "t0009"));
            talks.Add(new TalkItem("t0009", "社长", "我在这层摆了很多盆红花，\n挨着摆放的算作一组，\n每组数量都要求是质数", null, "t0010"));
            // The last explanation node starts the quest. The answers are only offered on a later
            // talk, in the 0001 branch.
            talks.Add(new TalkItem("t0010", "社长", "只移动一盆，我该怎么移动呢？\n你去观察一下回答我，\n只给你一次回答机会哦", null, (delegate ()
            {
                TaskHelper.AddTask(TaskID.MQ003);
                HandleTalk("t9999");
            })));

        }
        else if (taskCode.Equals("0001"))
        {
            // The four answers lead to t1000, t2000, t1001 and t1002 in turn. Only "3盆=>4盆"
            // reaches t2000, and the other three replies all continue to t1010.
            var choiceItems = new List<ChoiceItem> {
                             new ChoiceItem("2盆=>4盆", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t1000");
                             }),
                             new ChoiceItem("3盆=>4盆", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t2000");
                             }),
                             new ChoiceItem("4盆=>6盆", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t1001");
                             }),
                             new ChoiceItem("5盆=>7盆", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t1002");
                             })};
            // The four answers are shuffled so their order can differ between talks, and the
            // result is reassigned. The cancel option is appended afterwards, so it is never
            // shuffled and always sits last.
            choiceItems = DataUtil.RandomSortList(choiceItems);
            // Cancelling makes no OnTask call, so the code stays 0001 and the question can be
            // asked again.
            choiceItems.Add(new ChoiceItem("我再想想", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }));

            talks.Add(new TalkItem("t0001", "社长", "我在这层摆了很多盆红花，\n挨着摆放的算作一组，\n每组数量都要求是质数", null, "t0010"));
            talks.Add(new TalkItem("t0010", "社长", "只移动一盆，我该怎么移动呢？\n观察好了吗？\n只给你一次回答机会哦", null, choiceItems));
             talks.Add(new TalkItem("t1000", "社长", "这样搬的话...\n2盆变成1盆，\n但1不是质数", null, "t1010"));
             talks.Add(new TalkItem("t1001", "社长", "不能这样搬，\n因为我没有摆6盆的", null, "t1010"));
             talks.Add(new TalkItem("t1002", "社长", "这样搬的话...\n错的离谱，\n两盘都不是质数", null, "t1010"));
            // All three wrong replies merge here, so a single wrong pick uses up the one attempt.
            // t1014 then passes 0001 and 0010 to OnTask, which opens the gardener route.
            talks.Add(new TalkItem("t1010", "社长", "没想到你也解决不了，\n很遗憾，\n我的战车不能给你", null, "t1011"));

            talks.Add(new TalkItem("t1011", namePlayer, "我真的很需要你的战车,\n还有别的办法吗？", headPlayer, "t1012"));
            talks.Add(new TalkItem("t1012", "社长", "如果还想要的话......", null, "t1013"));
            talks.Add(new TalkItem("t1013", "社长", "你去波布给我,\n找一个园艺大师过来,\n我就把战车给你", null, "t1014"));
            talks.Add(new TalkItem("t1014", namePlayer, "行，一言为定！", headPlayer, (delegate ()
            {
                TaskHelper.OnTask(TaskID.MQ003, "0001", "0010");
                HandleTalk("t9999");
            })));

            talks.Add(new TalkItem("t2000", "社长", "酱紫移？\n让我想一下...", null, "t2001"));
            talks.Add(new TalkItem("t2001", "社长", "对，就是这样！哈哈哈哈！\n你去找我家保安吧，让他给你开门!\n吉普车就送给你了！", null, (delegate ()
            {
                // A correct answer sends 0020, one of the two codes Talk_MQ003A checks before
                // handing over the car.
                TaskHelper.OnTask(TaskID.MQ003, "0001", "0020");
                HandleTalk("t9999");
            })));
        }
        else if (taskCode.Equals("0010"))
        {
            talks.Add(new TalkItem("t0001", "社长", "人，是一定要上天堂的！\n你找到园艺大师吗？", null, "t9999"));
        }
        else if (taskCode.Equals("0011"))
        {
            talks.Add(new TalkItem("t0001", namePlayer, "园艺大师给你带来了！可以给我战车了吗？", headPlayer, "t0002"));
            talks.Add(new TalkItem("t0002", "社长", "看上去确实是一表人才,\n你去找我家保安吧，让他给你开门!\n吉普车就送给你了！", null, (delegate ()
            {
                TaskHelper.OnTask(TaskID.MQ003, "0011", "0021");
                HandleTalk("t9999");
            })));
        }
        else{
            talks.Add(new TalkItem("t0001", "社长", "人，是一定要上天堂的！", null, "t9999"));
        }

        // Every branch of this method defines t0001, so the returned start id is always present in
        // talkDic.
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

public class Talk_MQ003A : TalkBase
{
    Sprite headPlayer;
    string namePlayer;
    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        GameObject player = GameManager.GetInstance().player;

        List<TalkItem> talks = new List<TalkItem>();
        var taskCode = TaskHelper.GetTaskStatCode(TaskID.MQ003);
        // Both the puzzle route (0020) and the gardener route (0021) qualify here. The Finished
        // check stops a completed quest from running the handover again.
        if (TaskHelper.GetTaskStat(TaskID.MQ003) != TaskStat.Finished && ("0020".Equals(taskCode) || "0021".Equals(taskCode)))
        {
            talks.Add(new TalkItem("t0001", "保安", "什么？社长真的答应给你战车！", null, "t0002"));
            talks.Add(new TalkItem("t0002", namePlayer, "是啊，千真万确。", headPlayer, "t0003"));
            talks.Add(new TalkItem("t0003", "保安", "好吧，既然是社长的意思，\n你过去取车吧，已经给你开了。", null, (delegate ()
            {
                HandleTalk("t9999");
                // This assumes the first child of gameSceneRoot carries SC_MQ003. Without it,
                // GetComponent yields null and the call on the next line cannot run.
                var sCProcess = GameManager.GetInstance().gameSceneRoot.transform.GetChild(0).GetComponent<SC_MQ003>();
                sCProcess.UpdateOnTask(false); //给车
                // The captured code is passed unchanged, in the same way Talk_MQ002 reports after
                // its join.
                TaskHelper.OnTask(TaskID.MQ003, taskCode);
            })));
        }
        else{
            talks.Add(new TalkItem("t0001", "保安", "强者，从不抱怨环境！", null, "t0002"));
            talks.Add(new TalkItem("t0002", "保安", "我不是强者，\n我不仅要抱怨环境！\n我还要抱怨强者！", null, "t0003"));
        }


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



public class Talk_MQ003B : TalkBase
{
    Sprite headPlayer;
    string namePlayer;
    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        GameObject player = GameManager.GetInstance().player;

        List<TalkItem> talks = new List<TalkItem>();
        var taskCode = TaskHelper.GetTaskStatCode(TaskID.MQ003);
        // The job is offered only on code 0010, which is the code a wrong puzzle answer sends.
        if (TaskHelper.GetTaskStat(TaskID.MQ003) != TaskStat.Finished && "0010".Equals(taskCode))
        {
            talks.Add(new TalkItem("t0001", "园艺大叔", "唉...这一天天的，\n什么时候才是个头啊...", null, "t0002"));
            talks.Add(new TalkItem("t0002", namePlayer, "听说你爱好园艺，我这里有一份做园艺的工作，你要不要去看看？", headPlayer, "t0003"));
            talks.Add(new TalkItem("t0003", "园艺大叔", "可以倒是可以，\n如果你能给我1000G的话，\n我就去看看。", null, new List<ChoiceItem> {
                             new ChoiceItem("行吧，给你", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 // With less than 1000 gold the player gets t1000, and the return
                                 // skips t1100. Exactly 1000 passes and leaves 0 after t1101's
                                 // deduction.
                                 if(SaveManager.GetSavePlayer().gold < 1000)
                                 {
                                     HandleTalk("t1000");
                                     return;
                                 }
                                 HandleTalk("t1100");

                             }),
                             new ChoiceItem("你让我想想", ()=>{
                                 ChoicePanel.GetInstance().Close();
                                 HandleTalk("t1001");
                             }) }));
            talks.Add(new TalkItem("t1000", namePlayer, "等等！我钱没带够...", headPlayer, "t9999"));
            talks.Add(new TalkItem("t1001", namePlayer, "等等！你让我想想...", headPlayer, "t9999"));

            talks.Add(new TalkItem("t1100", namePlayer, "行吧，给你1000G，\n什么时候可以出发？", headPlayer, "t1101"));
            talks.Add(new TalkItem("t1101", "园艺大叔", "现在就可以！", null, (delegate ()
            {
                // This pays the gardener and reports 0010 to 0011, the code Talk_MQ003 waits for.
                // It then hides this NPC under the black fade before handling t9999.
                SaveManager.GetSavePlayer().gold -= 1000;
                TaskHelper.OnTask(TaskID.MQ003, "0010", "0011");
                BlackPanel.GetInstance().FadeIn(delegate(){
                    gameObject.SetActive(false);
                    BlackPanel.GetInstance().FadeOut(delegate(){
                        HandleTalk("t9999");
                    });
                });

            })));
        }
        else{
                talks.Add(new TalkItem("t0001", "园艺大叔", "唉...这一天天的，\n什么时候才是个头啊...", null, "t0002"));
        }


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
