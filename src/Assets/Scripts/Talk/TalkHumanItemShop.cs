/*
 * Runs a shop dialogue with buy, sell and leave choices, where selling first asks for an item
 * category. Each choice closes the choice panel and ends the talk through "t9999" before it opens
 * the buy or sell panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkHumanItemShop : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    string nameNpc = "人类用品店";

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> list = new List<TalkItem>();

        //首次启动加载
        list.Add(new TalkItem("t0001", nameNpc, "欢迎光临！\n这里经营着人类道具和装备！", null, new List<ChoiceItem>{
            new ChoiceItem("买什么！", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                // The buy panel is filled from the static NpcControl.shopList, not from a field of
                // this talk.
                HumanShopBuyPanel.GetInstance().Open(NpcControl.shopList, 0, 0);
            }),
            new ChoiceItem("卖什么！", ()=>{
                ChoicePanel.GetInstance().Close();
                // Selling goes through the category menu at "t1000" instead of opening a panel
                // directly.
                HandleTalk("t1000");
            }),
            new ChoiceItem("没事！", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));
        // Each of the four categories passes one HumanItemSellType value to the same sell panel.
        // This menu offers no back or leave choice.
        list.Add(new TalkItem("t1000", nameNpc, "卖哪一种？", null, new List<ChoiceItem>{
            new ChoiceItem("道具", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                HumanItemSellPanel.GetInstance().Open(HumanItemSellType.Normal, 0, 0, true);
            }),
            new ChoiceItem("回复", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                HumanItemSellPanel.GetInstance().Open(HumanItemSellType.Recover, 0, 0, true);
            }),
            new ChoiceItem("战具", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                HumanItemSellPanel.GetInstance().Open(HumanItemSellType.Battle, 0, 0, true);
            }),
            new ChoiceItem("装备", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                HumanItemSellPanel.GetInstance().Open(HumanItemSellType.Equip, 0, 0, true);
            }),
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
