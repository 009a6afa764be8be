/*
 * A book read as three fixed lines chained t0001 to t0003, ending by naming t9999; nothing is
 * saved or changed, and OnTalkEnd keeps the base behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_HuanbaoFactory00 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        // The final argument of each TalkItem names the line shown next.
        talkItems.Add(new TalkItem("t0001", "《天堂制造》", "螺旋阶梯\n独角仙\n废墟街道", null, "t0002"));
        talkItems.Add(new TalkItem("t0002", "《天堂制造》", "无花果塔\n独角仙\n德丽莎之道", null, "t0003"));
        talkItems.Add(new TalkItem("t0003", "《天堂制造》", "特异点、乔托\n天使、绣球花\n秘密皇帝！", null, "t9999"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


}
