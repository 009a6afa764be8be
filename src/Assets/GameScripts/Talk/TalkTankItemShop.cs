/*
 * Runs the tank item shop dialogue. Buying shows shopList items whose type is not TankAmmo. A
 * separate "买炮弹" entry is added only when the shop stocks ammo. Selling lists the tanks found at
 * init and opens TankItemSellPanel in TankItem mode for the chosen tank. With no tanks, selling
 * goes to "t1000", which ends the talk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkTankItemShop : TalkBase
{
    private Sprite headPlayer;

    private string namePlayer;

    private string nameNpc = "战车用品店";

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> list = new List<TalkItem>();
        List<string> tankIds = GetTankIds();
        List<ChoiceItem> list2 = new List<ChoiceItem>();
        foreach (string item in tankIds)
        {
            // Each iteration captures its own item, so every entry opens the sell panel for its
            // own tank.
            list2.Add(new ChoiceItem(StringUtil.GetTankName(item), delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                TankItemSellPanel.GetInstance().Open(TankItemSellType.TankItem, 0, 0, item, true);
            }));
        }

        List<ChoiceItem> choiceItemList = new List<ChoiceItem>(new ChoiceItem[3]
        {
            new ChoiceItem("买什么！", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                // Ammo is excluded here because it is bought through its own entry.
                TankShopBuyPanel.GetInstance().Open(NpcControl.shopList.FindAll((string id) => DataUtil.itemDataDic[id].itemType != ItemType.TankAmmo), 0, 0);
            }),
            new ChoiceItem("卖什么！", delegate
            {
                ChoicePanel.GetInstance().Close();
                // An empty tank list routes to the "no tank" line instead of an empty choice list.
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
        // The ammo subset is computed once at init and captured by the entry below.
        List<string> ammoStock = NpcControl.shopList.FindAll((string id) => DataUtil.itemDataDic[id].itemType == ItemType.TankAmmo);
        if (ammoStock.Count > 0)
        {
            // Index 1 places the entry between buy and sell: with any ammo in stock the menu
            // becomes 买什么, 买炮弹, 卖什么, 没事.
            choiceItemList.Insert(1, new ChoiceItem("买炮弹", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                TankAmmoBuyPanel.GetInstance().Open(ammoStock, 0, 0);
            }));
        }
        list.Add(new TalkItem("t0001", nameNpc, "欢迎光临！\n这里经营着战车道具和装备！", null, choiceItemList));
        list.Add(new TalkItem("t1000", nameNpc, "没看到你的战车哟！", null, "t9999"));
        list.Add(new TalkItem("t2000", nameNpc, "卖哪个战车的道具？", null, list2));
        foreach (TalkItem item2 in list)
        {
            talkDic.Add(item2.talkId, item2);
        }

        return "t0001";
    }

    /// <summary>
    /// Gathers actor tank ids, then qianyinTankId if non-empty, keeping duplicates.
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
