/*
 * Builds an NPC's dialogue from two event flags and the inventory. While "yixingyiguikill" is 0,
 * he reveals where the creature hides. After that, and until "yixingnpckaimen" is set, his single
 * line hides the door of the scene's story controller and sets that flag. Later talks therefore
 * reach the last branch, whose lines depend on whether the player holds "wannengyaoshi".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Talk异形流氓 : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        var savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        PlayerContorlNew player = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        // This expects the first child of the scene root to carry SC_异形; only the door callback
        // below uses it.
        var storyControl = GameManager.GetInstance().gameSceneRoot.transform.GetChild(0).GetComponent<SC_异形>();

        List<TalkItem> talkitems = new List<TalkItem>();

        if (SaveManager.GetSavePlayer().GetEventStat("yixingyiguikill") == 0)
        {
            talkitems.Add(new TalkItem("t0001", "亚斯", "是我不好！\n拜托，饶命！", default, "t0002"));
            talkitems.Add(new TalkItem("t0002", "亚斯", $"异形藏在第三间\n房内的衣柜里！", null, "t0003"));

        }
        else if (SaveManager.GetSavePlayer().GetEventStat("yixingnpckaimen") == 0)
        {
            talkitems.Add(new TalkItem("t0001", "亚斯", "异形居然被打败了\n拜托，饶命！\n第二间房门已经给你打开了", null, () =>
            {
                  //开启关闭关的门
                storyControl.door.SetActive(false);
                // Setting the flag after the door is hidden means this branch is shown only once.
                SaveManager.GetSavePlayer().UpdateEventStat("yixingnpckaimen", 1);
                HandleTalk("t9999");
            }));

        }
        else
        {
            var items = SaveManager.GetSavePlayer().items.Where(b=>b.id.Equals("wannengyaoshi")).ToList();
            if (items.Count > 0)
            {
                talkitems.Add(new TalkItem("t0001", "亚斯", "万能钥匙真是个\n了不起的工具\n什么样的锁都能打开", default, "t0002"));
                talkitems.Add(new TalkItem("t0002", "亚斯", $"求你告诉\n卡查鲁大人\n我没想偷万能钥匙", null, "t0003"));
            }
            else
            {
                talkitems.Add(new TalkItem("t0001", "亚斯", "求你告诉\n卡查鲁大人\n我没想偷万能钥匙", null, "t0002"));
            }
        }

        foreach (var talkItem in talkitems)
        {
            talkDic.Add(talkItem.talkId, talkItem);
        }
        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
