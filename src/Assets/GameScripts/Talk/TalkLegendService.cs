/*
 * Runs the legend service NPC's dialogue as a single opening node. The node shows the player's
 * legend count and offers choices. Each choice closes the choice panel and ends the talk through
 * "t9999". It then opens the decompose, compose or smithing panel, asks the hotfix bridge for a
 * one-key decompose, or opens the devour window. The devour choice appears only while
 * EquipmentDevourWindow.Available is true. Ending the talk hides the money display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkLegendService : TalkBase
{
    private Sprite headPlayer;

    private string namePlayer;

    private string nameNpc = "传说服务";

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        GetTankIds();
        List<TalkItem> list = new List<TalkItem>();
        List<ChoiceItem> choiceItemList = new List<ChoiceItem>(new ChoiceItem[5]
        {
        new ChoiceItem("一键分解", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
            // Any exception from the bridge request is caught and dropped, so the talk has already
            // ended whether or not the request succeeds.
            try
            {
                TorsaVia.HotfixBridge.RequestUi("onekey_decompose", "");
            }
            catch {}
        }),
        new ChoiceItem("分解", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
            LegendDecomposePanel.GetInstance().Open(0, 0, true);
        }),
        new ChoiceItem("合成", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
            LegendComposePanel.GetInstance().Open(0, 0, true);
        }),
        new ChoiceItem("锻造", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
            LegendSmithPanel.GetInstance().Open(0, 0);
        }),
        new ChoiceItem("没事", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
        })
        });
        if (EquipmentDevourWindow.Available)
        {
            // Inserting at Count - 1 puts the devour entry just before "没事", so the dismiss option
            // stays last: five fixed entries become six, with devour fifth.
            choiceItemList.Insert(choiceItemList.Count - 1, new ChoiceItem("吞噬强化", () =>
            {
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                EquipmentDevourWindow.Open(null);
            }));
        }
        // The legend count is read once when the talk is built, so the text keeps that value until
        // the talk is initialised again.
        list.Add(new TalkItem("t0001", nameNpc, "这里是传说服务，\n您现在有" + savePlayer.legend.ToString() + "传说因子，\n需要做点什么吗？", null, choiceItemList));
        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    /// <summary>
    /// Collects each actor's non-empty tankId in actor order, then appends qianyinTankId if it is
    /// set; duplicates are kept.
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
        // Undoes any money display left visible by the panels this talk opens.
        CanvasManager.GetInstance().ShowMoney(false);
    }
}
