/*
 * At Start, activates this object only when the saved stat for eventId equals an entry in
 * showCodes; with no match or an empty list it is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_ShowForEvent : MonoBehaviour
{
    public string eventId;
    public List<int> showCodes;

    private void Start()
    {
        int codeStats = (SaveManager.GetSavePlayer()).GetEventStat(eventId);
        var show = false;
        foreach (int code in showCodes)
        {
            if (code == codeStats)
            {
                show=true;
                break;
            }
        }

        if (show)
        {
            
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
