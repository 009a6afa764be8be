/*
 * At Start, deactivates this object when the task's status code for taskId matches an entry in
 * hideCodes and activates it otherwise. A null code is read as "0000", so listing "0000" also
 * covers that case.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_HideForTask : MonoBehaviour
{
    public string taskId;
    public List<string> hideCodes;

    private void Start()
    {
        string taskStatCode = TaskHelper.GetTaskStatCode(taskId);
        if (taskStatCode == null)
        {
            taskStatCode = "0000";
        }

        var hide = true;
        foreach (string code in hideCodes)
        {
            if (code.Equals(taskStatCode))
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
