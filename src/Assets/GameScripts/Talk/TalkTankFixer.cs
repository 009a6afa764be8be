/*
 * Runs the repair-and-recycle NPC. Only tanks that report needing repair are listed. Picking one
 * computes a base fee from the town consume rate read at init, then prices it through
 * NpcServicePrice, shows money, and fills the confirm node "t1001". The locals repairTankId,
 * baseRepairGold and repairGold are shared by the closures: a tank pick must set them before "是"
 * reads them. Confirming re-prices the base fee and checks gold, and only then deducts the fee and
 * repairs every part.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkTankFixer : TalkBase
{
    private Sprite headPlayer;

    private string namePlayer;

    private string nameNpc = "修理师傅";

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<string> tankIds = GetTankIds();
        List<TalkItem> list = new List<TalkItem>();
        // Read once, so every fee in this talk uses the rate in effect when the talk opened.
        float activeTownConsumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();
        int repairGold = 0;
        int baseRepairGold = 0;
        string repairTankId = null;
        List<ChoiceItem> list2 = new List<ChoiceItem>(new ChoiceItem[2]
        {
            new ChoiceItem("是", delegate
            {
                ChoicePanel.GetInstance().Close();
                // The price is recomputed at confirm time. If it differs from the one shown, say
                // 500G shown and 600G now, the text is updated to 600G and "t1001" is asked again
                // without charging anything.
                int num = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseRepairGold);
                if (num != repairGold)
                {
                    repairGold = num;
                    // talkDic["t1001"] is the same confirmRepairTalkItem object registered below,
                    // so this rewrites the node the player will see.
                    talkDic["t1001"].talkText = string.Format("{0}的修理费\n一共{1}G，\n确定要修理吗？",StringUtil.GetTankName(repairTankId),repairGold);
                    HandleTalk("t1001");
                }
                else if (SaveManager.GetSavePlayer().gold < repairGold)
                {
                    HandleTalk("t9998");
                }
                else
                {
                    HandleTalk("t9999");
                    TankStat tankStatById = SaveManager.GetSavePlayer().GetTankStatById(repairTankId);
                    // The same amount taken from gold is added to repairRecycleMoney.
                    SaveManager.GetSavePlayer().gold -= repairGold;
                    SaveManager.GetSavePlayer().repairRecycleMoney += repairGold;
                    tankStatById.HandleRepairAll();
                    AudioSEManager.GetInstance().OnRepair();
                }
            }),
            new ChoiceItem("否", delegate
            {
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            })
        });
        // This text is overwritten by a tank pick before "t1001" can be reached from the repair
        // list.
        TalkItem confirmRepairTalkItem = new TalkItem("t1001", nameNpc, string.Format("{0}的修理费\n一共{1}G，\n确定要修理吗？", "111",repairGold), null, list2);
        List<ChoiceItem> tankRepairList = new List<ChoiceItem>();
        foreach (string tankId in tankIds)
        {
            TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
            // Skipping undamaged tanks lets tankRepairList be empty while tankIds is not, a case
            // the main menu handles separately.
            if (!tankStat.IsNeedRepair())
            {
                continue;
            }

            tankRepairList.Add(new ChoiceItem(StringUtil.GetTankName(tankId), delegate
            {
                ChoicePanel.GetInstance().Close();
                repairTankId = tankId;
                baseRepairGold = tankStat.GetRepaiGold(activeTownConsumeRate);
                repairGold = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseRepairGold);
                // Turned off again in OnTalkEnd.
                CanvasManager.GetInstance().ShowMoney(true);
                confirmRepairTalkItem.talkText = string.Format("{0}的修理费\n一共{1}G，\n确定要修理吗？", StringUtil.GetTankName(tankId),repairGold);
                HandleTalk("t1001");
            }));
        }

        List<ChoiceItem> item = new List<ChoiceItem>(new ChoiceItem[3]
        {
            new ChoiceItem("战车的修理", delegate
            {
                // No tanks at all leads to "t3333". Tanks that need no repair lead to the two-step
                // "t4444" then "t4445" reply. Otherwise the repair list "t1000" is shown.
                if (tankIds.Count == 0)
                {
                    HandleTalk("t3333");
                    ChoicePanel.GetInstance().Close();
                }
                else if (tankRepairList.Count == 0)
                {
                    HandleTalk("t4444");
                    ChoicePanel.GetInstance().Close();
                }
                else
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }
            }),
            new ChoiceItem("战车的回收", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
                TankRecyclePanel.GetInstance().Open(0, 0, false);
            }),
            new ChoiceItem("没事", delegate
            {
                ChoicePanel.GetInstance().Close();
                base.HandleTalk("t9999");
            })
        });
        list.Add(new TalkItem("t0001", nameNpc, "这里是战车修理和回收中心，\n有事吗？", null, item));
        list.Add(new TalkItem("t3333", nameNpc, "没看到你的战车，\n要不开过来我帮你看看？", null, "t9999"));
        list.Add(new TalkItem("t4444", nameNpc, "哇！\n坏得太厉害了吧！", null, "t4445"));
        list.Add(new TalkItem("t4445", nameNpc, "开玩笑的，\n哪里都没有坏！\n放心吧！", null, "t9999"));
        list.Add(new TalkItem("t1000", nameNpc, "要修理哪辆战车？", null, tankRepairList));
        list.Add(new TalkItem("t9998", nameNpc, "看来这位勇士，\n手头有点紧呀。", null, "t9999"));
        list.Add(confirmRepairTalkItem);
        foreach (TalkItem item2 in list)
        {
            talkDic.Add(item2.talkId, item2);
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
        // Hides the money display that a tank pick turned on.
        CanvasManager.GetInstance().ShowMoney(false);
    }
}
