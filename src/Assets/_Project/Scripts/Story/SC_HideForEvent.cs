/*
 * At Start, deactivates this object when the saved stat for eventId equals any entry in hideCodes
 * and activates it otherwise, so an empty list always leaves it active.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_HideForEvent : MonoBehaviour
{
    public string eventId;
    public List<int> hideCodes;

    private void Start()
    {
        int codeStats = (SaveManager.GetSavePlayer()).GetEventStat(eventId);
        var hide = true;
        foreach (int code in hideCodes)
        {
            if (code == codeStats)
            {
                hide = false;
                break;
            }
        }

        if (hide)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
