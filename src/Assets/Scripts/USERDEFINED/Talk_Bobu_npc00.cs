/*
 * An old man whose words depend on one bounty: once Wanted_0001 is finished he asks about the
 * first actor by call name over two lines, otherwise he says a single line; both branches start at
 * t0001.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_Bobu_npc00 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        if (SaveManager.GetSavePlayer().IsFinishWanted("Wanted_0001")) {
            // Uses the call name of the first entry in actors, read when the talk opens.
            string callName = SaveManager.GetSavePlayer().actors[0].GetCallName();
            talkItems.Add(new TalkItem("t0001", "大叔", "你认识叫"+ callName + "的勇士吗？", null, "t0002"));
            talkItems.Add(new TalkItem("t0002", "大叔", "听说他一个人就把水怪干翻了", null, "t0003"));
        }
        else {
            talkItems.Add(new TalkItem("t0001", "大叔", "要挣大钱就要击败赏金首，要击败赏金首就要挣大钱", null, "t0002"));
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
