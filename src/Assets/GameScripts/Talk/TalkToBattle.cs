/*
 * Registers a two-line narration read from an old notebook and starts it at "t0001". The first
 * line leads to "t0002", which hands off to "t0003".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkToBattle : TalkBase
{
    public GameObject enmeyGroup;

    private Sprite headPlayer;

    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> list = new List<TalkItem>();
        // The speaker is a fixed label rather than the player, and no portrait is passed.
        list.Add(new TalkItem("t0001", "一本老旧的笔记本", "到了传闻中的洞穴，\n如果运气好，\n说不定能发现那辆战车！", null, "t0002"));
        list.Add(new TalkItem("t0002", "一本老旧的笔记本", "但是我要怎么避开那只危险的狗呢？", null, "t0003"));
        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

}
