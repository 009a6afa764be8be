/*
 * Runs the special-ammo shop dialogue. The opening node offers buy, sell or leave. Buying opens
 * TankAmmoBuyPanel with the NPC's whole shopList. Selling branches on the tank ids gathered at
 * init: with none it goes to "t1000", otherwise to "t2000", which lists one entry per tank. Each
 * tank entry opens TankAmmoSellPanel for that tank.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkTankAmmoShop : TalkBase
{
    private Sprite headPlayer;

    private string namePlayer;

    private string nameNpc = "特殊炮弹店";

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> list = new List<TalkItem>();
        // The tank list is taken once here and captured by the closures below, so both the sell
        // branch and its per-tank entries reflect the tanks held when the talk opened.
        List<string> tankIds = GetTankIds();
        List<ChoiceItem> list2 = new List<ChoiceItem>();
        foreach (string item in tankIds)
        {
            // The foreach variable is captured per iteration, so each entry opens the sell panel
            // for its own tank id rather than the last one.
            list2.Add(new ChoiceItem(StringUtil.GetTankName(item), delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                TankAmmoSellPanel.GetInstance().Open(item, 0, 0);
            }));
        }

        List<ChoiceItem> item2 = new List<ChoiceItem>(new ChoiceItem[3]
        {
            new ChoiceItem("买什么！", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                TankAmmoBuyPanel.GetInstance().Open(NpcControl.shopList, 0, 0);
            }),
            new ChoiceItem("卖什么！", delegate
            {
                ChoicePanel.GetInstance().Close();
                // With zero tanks the player gets "t1000", which leads straight to "t9999",
                // instead of an empty choice list.
                if (tankIds.Count > 0)
                {
                    base.HandleTalk("t2000");
                }
                else
                {
                    base.HandleTalk("t1000");
                }
            }),
            new ChoiceItem("没事！", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
            })
        });
        list.Add(new TalkItem("t0001", nameNpc, "欢迎光临！\n这里经营着战车的特殊炮弹！", null, item2));
        list.Add(new TalkItem("t1000", nameNpc, "没看到你的战车哟！", null, "t9999"));
        list.Add(new TalkItem("t2000", nameNpc, "卖哪个战车的炮弹？", null, list2));
        foreach (TalkItem item3 in list)
        {
            talkDic.Add(item3.talkId, item3);
        }

        return "t0001";
    }

    /// <summary>
    /// Gathers actor tank ids, then qianyinTankId if non-empty, without removing duplicates.
    /// </summary>
    private List<string> GetTankIds()
    {
        List<string> list = new List<string>();
        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
        {
            if (!string.IsNullOrEmpty(actor.tankId))
            {
                list.Add(actor.tankId);
            }
        }

        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            list.Add(SaveManager.GetSavePlayer().qianyinTankId);
        }

        return list;
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
