/*
 * Runs an auto-sell event. It stores the finish callback, then gives
 * VehicleSkinLotteryAccess.TryOpen the first chance to handle it. Next comes a story override
 * registered under this GameObject's name. Only when neither applies does it open AutoSellPanel
 * with the configured sell list and award item id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_AutoSeller : MonoBehaviour,I_Event
{
    public List<IdValue> itemSellList=new List<IdValue>();
    public string awardItemId;
    private UnityAction onFinish;
    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        if (TorsaVia.WorldBoss.VehicleSkinLotteryAccess.TryOpen(onFinish))
        {
            return;
        }
        if (HotContentRegistry.TryGetEventOverride(gameObject.name, out string storyId))
        {
            TorsaVia.HotfixBridge.StartStory(storyId);
            return;
        }
        AutoSellPanel.GetInstance().Open(itemSellList, awardItemId);
    }
}
