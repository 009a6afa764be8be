/*
 * Builds the old man's dialogue from whether the player carries "jiuxianglian". If the necklace is
 * carried, he asks for it, and agreeing swaps it for "ea_0010". If not, he only reminisces about
 * his son. Items are registered in talkDic, and the dialogue starts at "t0001".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Talk波布山小屋 : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        var savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> talkitems = new List<TalkItem>();

        // The matching entries are captured at init and reused by the hand-over callback below.
        var 项链 = SaveManager.GetSavePlayer().items.Where(b=>b.id.Equals("jiuxianglian")).ToList();

        if (项链.Count > 0)
        {

            talkitems.Add(new TalkItem("t0001", "老人", $"你手里的\n旧项链在\n哪里找到的？", null, "t0002"));

            talkitems.Add(new TalkItem("t0002", namePlayer, $"我在旁边的\n萝卜地\n找到的。", headPlayer, "t0003"));
            talkitems.Add(new TalkItem("t0003", "老人", $"这条项链是我儿子\n成年时我送给他\n的生日礼物。", null, "t0004"));
            // Only "好的" leads to the exchange; "不行" goes to "t9999" and leaves the inventory
            // unchanged.
            talkitems.Add(new TalkItem("t0004", "老人", $"可以给我吗？\n我找这条项链\n很久了！", null, new List<ChoiceItem>()
            {
               new ChoiceItem("好的", ()=> {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }),
               new ChoiceItem("不行", ()=> {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t9999");
                }) }));

            talkitems.Add(new TalkItem("t1000", "老人", $"谢谢你，\n这把长枪你留着吧，", null, () =>
            {
                // The whole first matching entry is removed from the list, regardless of its
                // count, before the reward is added.
                SaveManager.GetSavePlayer().items.Remove(项链[0]);
                ItemUtil.AddItem("ea_0010");
                HandleTalk("t9999");
            }));

        }
        else
        {

            talkitems.Add(new TalkItem("t0001", "老人", $"这是我死去儿子\n住过的房间", null, "t0002"));

            talkitems.Add(new TalkItem("t0002", "老人", $"我们抛弃了\n梦想和功名\n只留下回忆相伴了。", null, "t0003"));
           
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
