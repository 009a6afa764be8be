/*
 * A note found in the cave, read as three chained lines from t0001 to t0003; the last line hands
 * off to t9999, and OnTalkEnd keeps the base behaviour because this class does not override it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_CaveHouhuozi_00 : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkItems = new List<TalkItem>();

        talkItems.Add(new TalkItem("t0001", "一本老旧的笔记本", "该死的箱子！\n第一次掉下来，\n是我没注意脚下有问题！", null, "t0002"));
        talkItems.Add(new TalkItem("t0002", "一本老旧的笔记本", "然后我换个方向，\n又掉下来了！\n但这次居然有怪物在埋伏我！", null, "t0003"));
        talkItems.Add(new TalkItem("t0003", "一本老旧的笔记本", "早知道是这样，\n我就放弃那个箱子了，\n现在我快不行了...可恶...", null, "t9999"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


}
