/*
 * Plays a fixed five-line exchange between two strangers: OnTalkInit loads the lines into talkDic
 * by id and returns t0001 as the start, each line naming the next one; OnTalkEnd only defers to
 * the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_Baduo_qinglv : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        // The last argument of each TalkItem is the id of the line shown next.
        talkItems.Add(new TalkItem("t0001", "年轻女子", "无论我变成什么？\n你都会爱我吗？", null, "t0002"));
        talkItems.Add(new TalkItem("t0002", "年轻男子", "当然！", null, "t0003"));
        talkItems.Add(new TalkItem("t0003", "年轻女子", "如果我变成你的前女友呢？", null, "t0004"));
        talkItems.Add(new TalkItem("t0004", "年轻男子", "！！！！！！", null, "t0005"));
        talkItems.Add(new TalkItem("t0005", "年轻女子", "分手！", null, "t0006"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }

        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }


}
