/*
 * A second cave note: two lines loaded into talkDic and chained from t0001 to t0002, which points
 * on to t0003; there is no branching, state or save change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_CaveJunhuoku_00 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        talkItems.Add(new TalkItem("t0001", "一本老旧的笔记本", "到了传闻中的洞穴，\n如果运气好，\n说不定能发现那辆战车！", null, "t0002"));
        talkItems.Add(new TalkItem("t0002", "一本老旧的笔记本", "但是我要怎么避开那只危险的狗呢？", null, "t0003"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


}
