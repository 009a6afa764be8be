/*
 * Plays a two-line player monologue with the player's saved name and portrait. The second line's
 * callback ends the talk through "t9999" and then adds task MQ004.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkShajiaoNvzhanshi : TalkBase
{
    private Sprite headPlayer;

    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> list = new List<TalkItem>();
        list.Add(new TalkItem("t0001", namePlayer, "这是？\n(你在沙鲛残骸中发现一具尸体)", headPlayer, "t0002"));
        // The task is added only when the player advances past this line, after the talk is sent
        // to "t9999".
        list.Add(new TalkItem("t0002", namePlayer, "似乎还没断气，\n带到明奇博士那里,\n看看能不能复活吧！", headPlayer, delegate
        {
            base.HandleTalk("t9999");
            TaskHelper.AddTask(TaskID.MQ004);
        }));
        foreach (TalkItem item in list)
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
