/*
 * At Start, activates this object only when the task's status code for taskId is listed in
 * showCodes, with a null code read as "0000". When ifFinishHide is set, a finished task hides the
 * object before any code is checked.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_ShowForTask : MonoBehaviour
{
    public string taskId;
    public List<string> showCodes;
    public bool ifFinishHide;

    private void Start()
    {
        if (TaskHelper.GetTaskStat(taskId) == TaskStat.Finished && ifFinishHide)
        {
            this.gameObject.SetActive(false);
            return;
        }

        string taskStatCode = TaskHelper.GetTaskStatCode(taskId);
        if (taskStatCode == null)
        {
            taskStatCode = "0000";
        }

        var show = false;
        foreach (string code in showCodes)
        {
            if (code.Equals(taskStatCode))
            {
                show = true;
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
