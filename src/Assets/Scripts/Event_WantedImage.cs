/*
 * Opens the wanted panel when triggered. It shows either a custom notice built from the inspector
 * fields or the entry looked up by wantedId.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Event_WantedImage : MonoBehaviour, I_Event
{

    public string wantedId;

    public string noticeDescription;
    public string noticeTitle;
    public string noticeArt;
    public int noticeGold;

    UnityAction onFinish;

    private void Start()
    {
        
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        // Nothing happens while the panel is already showing, so repeated triggers don't reopen
        // it.
        if (!WantedPanel.GetInstance().gameObject.activeInHierarchy)
        {
            // A non-empty noticeTitle selects the custom notice; otherwise wantedId alone is used.
            if (!String.IsNullOrEmpty(noticeTitle))
            {
                WantedPanel.GetInstance().OpenNotice(noticeTitle, noticeDescription, noticeGold, noticeArt);
            }
            else
            {
                WantedPanel.GetInstance().Open(wantedId);
            }
        }
    }
}
