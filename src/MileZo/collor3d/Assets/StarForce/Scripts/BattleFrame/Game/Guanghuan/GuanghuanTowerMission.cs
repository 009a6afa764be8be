/*
 * Dispatches a scene interaction to a GuanghuanTowerMission handler chosen by the kind string,
 * passing on the finish callback.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class GuanghuanInteraction : MonoBehaviour, I_Event
{
    public string kind;
    public GuanghuanTowerMap map;
    public GuanghuanPortal portal;

    public void ExcuteEvent(UnityAction onFinish)
    {
        if (kind == "portal") { GuanghuanTowerMission.UsePortal(portal, map, onFinish); return; }
        if (kind.StartsWith("chest_")) { GuanghuanTowerMission.OpenChest(kind, onFinish); return; }
        if (kind == "computer") { GuanghuanTowerMission.RestoreLift(onFinish); return; }
        int level;
        // For example, "guide3" follows at level 3; a non-numeric suffix falls through to talk.
        if (kind.StartsWith("guide") && int.TryParse(kind.Substring(5), out level)) { GuanghuanTowerMission.FollowGirl(level, map, onFinish); return; }
        // Any unmatched kind starts the Zima talk.
        GuanghuanTowerMission.StartTalk(kind == "daughter" ? "Talk_GHL_Daughter" : kind == "boss" ? "Talk_GHL_Boss" : "Talk_GHL_Zima", onFinish);
    }
}
