/*
 * When run as an event, opens the lift panel at this floor with the stops configured under liftId.
 */
using UnityEngine;
using UnityEngine.Events;

public class LiftContorl : MonoBehaviour, I_Event
{
    public string liftId;
    public string floorId;
    public void ExcuteEvent(UnityAction onFinish)
    {
        LiftPanel.GetInstance().Open(floorId, DataUtil.liftConfigDic[liftId].liftDatas);
    }
}
