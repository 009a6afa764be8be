/*
 * The player inspects the blue device in a five-line monologue, t0001 to t0005, each line using
 * the player's name and head sprite; the nameplate line inserts the saved name. When the talk
 * ends, OnTask reports step 0001 of MQ001.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_MQ001_01 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        talkItems.Add(new TalkItem("t0001", namePlayer, "这就是镇长提到的蓝色装置？", headPlayer, "t0002"));
        talkItems.Add(new TalkItem("t0002", namePlayer, "我看看有些什么东西...\n（你把里里外外检查了一遍）", headPlayer, "t0003"));
        talkItems.Add(new TalkItem("t0003", namePlayer, "居然什么东西都没有，\n等下！这里有一块铭牌！", headPlayer, "t0004"));
        talkItems.Add(new TalkItem("t0004", namePlayer, "名字：" + namePlayer + "\n编号：5124\n机构：404避难所", headPlayer, "t0005"));
        talkItems.Add(new TalkItem("t0005", namePlayer, "一头雾水...\n回去问问镇长吧", headPlayer, "t0006"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();

        // Reported on every end of this talk, after the base handling; the null third argument is
        // passed as is.
        TaskHelper.OnTask(TaskID.MQ001, "0001", null);
    }


}
