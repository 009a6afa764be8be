/*
 * First meeting with the mayor, which starts main quest MQ001. After the opening line, the player
 * object turns left, up, right and down, and the callback at the end of that movement moves the
 * talk to t0002. The mayor's lines then chain on to t9999. When the talk ends, OnTalkEnd adds the
 * MQ001 task.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_MQ001_00 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        GameObject playerobj = GameManager.GetInstance().player;
        List<TalkItem> talkItems = new List<TalkItem>();

        talkItems.Add(new TalkItem("t0001", "？？", "你终于醒了！！\n你知不知道你已经昏迷很多天了？", null, delegate () {
            StoryHelper.HandleMovement(playerobj,
                                delegate () {
                                    HandleTalk("t0002");
                                },
                                new List<MovementType> {
                                    MovementType.FaceLeft,
                                    MovementType.FaceUp,
                                    MovementType.FaceRight,
                                    MovementType.FaceDown
                                }
                               );
        }));
        talkItems.Add(new TalkItem("t0002", namePlayer, "我这是在哪里？\n你又是谁？", headPlayer, "t0003"));
        talkItems.Add(new TalkItem("t0003", "镇长巴斯", "我是这里的镇长巴斯。\n阁下怎么称呼？", null, "t0004"));
        // The player's saved name is joined into the text when the talk is built.
        talkItems.Add(new TalkItem("t0004", namePlayer, "我叫......" + namePlayer + "\n其他的......\n一点都想不起了", headPlayer, "t0005"));
        talkItems.Add(new TalkItem("t0005", "镇长巴斯", "看来是失忆了...\n不过你可以去发现你的地方找找线索...", null, "t0006"));
        talkItems.Add(new TalkItem("t0006", "镇长巴斯", "你是在北边山崖下被发现的，\n当时你在一个蓝色装置里，头部还流了血。", null, "t0007"));
        talkItems.Add(new TalkItem("t0007", "镇长巴斯", "好了，看你身体已经无碍。\n我要去忙我的了，你自己逛逛吧。", null, "t9999"));



        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();

        // Called on every end of this talk, after the base handling, so repeat talks call AddTask
        // again.
        TaskHelper.AddTask(TaskID.MQ001);
    }


}
