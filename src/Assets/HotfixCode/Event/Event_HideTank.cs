/*
 * Grants a hidden tank of the configured chassis once per save, placing it at this object's
 * position in the active scene. ExcuteEvent checks IsUnclaimed and the tank config, then builds
 * the TankStat. Offline, it reveals the tank at once; online, it first asks EquipmentGrantClient
 * to grant the tank's equipment. The busy flag blocks re-entry while that callback is pending. The
 * callback rechecks the component, save, manager and scene before calling Reveal, which stores the
 * tank and event stat, saves, then shows the message.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Event_HideTank : MonoBehaviour, I_Event
{
    public string chestName = "检查了脚下";
    public string chassisId = "no5";

    /// <summary>
    /// Set only while an online grant is pending and cleared first thing in the callback.
    /// </summary>
    bool busy;

    public bool IsUnclaimed(SavePlayer save)
    {
        // A null save counts as claimed, as does a nonzero event stat or any saved tank already
        // using chassisId.
        return save != null && save.GetEventStat(GameManager.GetInstance().GetEventId(gameObject)) == 0 &&
               !save.tanks.Any(t => t != null && t.dipanId == chassisId);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        var gm = GameManager.GetInstance();
        var save = SaveManager.GetSavePlayer();
        if (busy || !IsUnclaimed(save) || !DataUtil.tankConfigDic.ContainsKey(chassisId)) return;

        var tank = new TankStat(chassisId, false)
        {
            locId = gm.activeGameSceneId,
            locX = transform.position.x,
            locY = transform.position.y,
            directionRecord = "Down"
        };
        // For chassis "no5" whose first engine is "te_0042", the engine gets "affix_zhuangjia" at
        // star 1 and sp is refilled to the new maximum.
        if (chassisId == "no5" && tank.engine[0] != null && tank.engine[0].id == "te_0042")
        {
            tank.engine[0].affixId = "affix_zhuangjia";
            tank.engine[0].affixStar = 1;
            tank.sp = tank.GetSpMax();
        }

        if (!SaveManager.OnlineMode) { Reveal(gm, save, tank); return; }
        if (!EquipmentGrantClient.Available) { Retry(gm); return; }
        busy = true;
        gm.isPause = true;
        EquipmentGrantClient.GrantTankEquipment(tank, granted =>
        {
            // Unity's overloaded == makes this true once the component has been destroyed.
            if (this == null) return;
            busy = false;
            if (!isActiveAndEnabled || SaveManager.GetSavePlayer() != save ||
                GameManager.GetInstance() != gm || gm.activeGameSceneId != tank.locId) return;
            if (!granted) { Retry(gm); return; }
            // Claimed by another path in the meantime, so only unpause.
            if (!IsUnclaimed(save)) { gm.isPause = false; return; }
            tank.sp = tank.GetSpMax();
            Reveal(gm, save, tank);
        }, false);
    }

    /// <summary>
    /// Pauses and shows a network error; confirming closes the panel and unpauses so the event can
    /// be retried.
    /// </summary>
    void Retry(GameManager gm)
    {
        gm.isPause = true;
        AsidePanel.GetInstance().Open("网络异常，未能取得战车，请稍后再试。", () => { }, () =>
        {
            AsidePanel.GetInstance().Close();
            gm.isPause = false;
        }, true);
    }

    void Reveal(GameManager gm, SavePlayer save, TankStat tank)
    {
        save.tanks.Add(tank);
        save.UpdateEventStat(gm.GetEventId(gameObject), 1);
        gm.OnDownFromTank(transform.position, tank.id, tank.dipanId, tank.directionRecord);
        SaveManager.Save();

        gm.isPause = true;
        AsidePanel.GetInstance().Open("：" + chestName + "\n：找到了" + StringUtil.GetNameById(chassisId) + "！", () => { }, () =>
        {
            AsidePanel.GetInstance().Close();
            gm.HandleNewTank(tank.id);
        }, true);
    }
}
