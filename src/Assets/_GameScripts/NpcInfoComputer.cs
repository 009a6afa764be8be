/*
 * Provides an I_Event that shows a common dialogue built from talkName and talkList. onFinish is
 * invoked when that dialogue ends, or at once when the name or lines are missing, so a caller such
 * as NpcControl gets its callback in both branches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NpcInfoComputer : MonoBehaviour, I_Event
{
    [TextArea(2,3)]
    public List<string> talkList = new List<string>();
    public string talkName;

    void I_Event.ExcuteEvent(UnityAction onFinish)
    {
        if (!string.IsNullOrEmpty(talkName) && talkList != null && talkList.Count > 0)
        {
            
            GameObject go = HotRes.LoadPrefab("Prefab/Talk", "TalkCommon");
            TalkCommon talkCommon = go.GetComponent<TalkCommon>();
            talkCommon.talkName = talkName;
            talkCommon.talkList = talkList;

            TalkManager.GetInstance().StartTalk(go, () => {
                onFinish?.Invoke();
            });
        }
        else
        {
            onFinish?.Invoke();
        }
    }
}
