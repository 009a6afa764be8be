/*
 * Opens a tank engine upgrade dialogue. OnTalkInit first looks for owned tanks that are not
 * rented. With none, it registers a single line that ends the talk. Otherwise it shows a menu
 * whose upgrade choice ends the talk and opens TankEquipListPanel in engine mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary> 战车引擎升级（用 TankEquipListPanel）。 </summary>
public class TalkEngineUpgrade : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    string nameNpc = "引擎改造";

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> list = new List<TalkItem>();

        // An empty result means no actor's tank and no towed tank qualifies, so the upgrade menu
        // is never offered.
        if (GetTankIds().Count == 0)
        {
            talkDic.Add("t0001", new TalkItem("t0001", nameNpc, "没有看到可改造的战车。\n请把自有战车开进来。", null, "t9999"));
            return "t0001";
        }

        list.Add(new TalkItem("t0001", nameNpc, "这里是战车引擎改造中心，\n有事吗？", null, new List<ChoiceItem>{
            new ChoiceItem("改造", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
                TankEquipListPanel.GetInstance().Open(TankEquipListPanelOpenType.Engine,0,0);
            }),
            new ChoiceItem("没事", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));

        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    TankStat savePlayerTank(string id)
    {
        return SaveManager.GetSavePlayer().GetTankStatById(id);
    }

    /// <summary>
    /// Gathers each actor's tankId plus qianyinTankId, skipping empty ids and tanks flagged isRent.
    /// An id found through two sources is added once for each source.
    /// </summary>
    List<string> GetTankIds()
    {
        List<string> tankIds = new List<string>();
        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
        {
            if (!string.IsNullOrEmpty(actor.tankId) && !savePlayerTank(actor.tankId).isRent)
            {
                tankIds.Add(actor.tankId);
            }
        }
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId) && !savePlayerTank(SaveManager.GetSavePlayer().qianyinTankId).isRent)
        {
            tankIds.Add(SaveManager.GetSavePlayer().qianyinTankId);
        }
        return tankIds;
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
        // Hides the money display when this talk closes.
        CanvasManager.GetInstance().ShowMoney(false);
    }
}
