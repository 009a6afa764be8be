/*
 * Reads and updates the player's task progress stored in SaveManager.GetSavePlayer().tasks.
 * GetTaskInstance is the one lookup every other method goes through: a linear scan returning the
 * first task with a matching id, or null. AddTask and AddFinishTask append only when that lookup
 * finds nothing, so neither adds a second instance for an id. OnTask marks one unfinished child of
 * a Normal task finished and then hands control to the task's config. A loaded save is required,
 * since none of the methods checks it for null.
 */
using UnityEngine;

/**
 * 功能：任务管理器
 */
public class TaskHelper
{
    /*
     * 【描述】通过id 判断一个task的子task 的状态
     * @params taskId 一级task的id
     * @params taskChildId 一级task的id下 子task 的id
     */
    internal static TaskItemStat GetTaskItemStat(string taskId, string taskChildId)
    {
        TaskInstance ti = GetTaskInstance(taskId);
        if (ti != null)
        {
            TaskItemInstance tici = null;
            // The loop has no break, so if two children share the id, the last one decides the
            // result.
            foreach (TaskItemInstance _tmpTaskItemInstance in ti.taskList)
            {
                if (_tmpTaskItemInstance.id.Equals(taskChildId))
                {
                    tici = _tmpTaskItemInstance;
                }
            }
            if (tici != null)//已经得到该task
            {
                if (tici.isFinished)//完成
                {
                    return TaskItemStat.Finished;
                }
                else
                {
                    return TaskItemStat.NotFinish;
                }
            }
        }

        // NotGet covers both a task that was never added and a child id not present in it.
        return TaskItemStat.NotGet;//没有得到该任务
    }


    /**
 * GetTaskInstance
 * 【描述】通过taskId 判断 task是否已经添加
 * @params id 任务的id
 */
    internal static TaskInstance GetTaskInstance(string id)
    {
        foreach (TaskInstance _tmpT in SaveManager.GetSavePlayer().tasks)
        {
            if (_tmpT.id.Equals(id))
            {
                return _tmpT;
            }
        }
        return null;
    }

    /**
  * OnTask
  * 【描述】触发某task子任务的完成
  * @param taskId 一级task的id
  * @param taskChildId 一级taskId下 子task的id
  * @param nextId 跳转taskChild的id
  * 被修改后的逻辑包含：taskId一级任务已添加、taskChildId事件未完成。
  * 注意：参数没有判空，调用者传参需保证非 null。
  */
    internal static void OnTask(string taskId, string taskChildId, string nextId = null)
    {
        TaskInstance tid = GetTaskInstance(taskId);
        // Only tasks in the Normal state are advanced; in any other state the call does nothing.
        if (tid != null && tid.taskStat == TaskStat.Normal)
        {
            foreach (TaskItemInstance _tmpT in tid.taskList)
            {
                if (_tmpT.id.Equals(taskChildId) && !_tmpT.isFinished)
                {
                    TaskConfig config = PrefabUtil.GetTaskData(taskId);
                    // The child is flagged before OnFinishChildId runs, so the config already sees
                    // it as finished. The return stops after the first unfinished match, and an
                    // already finished child is skipped without any effect.
                    _tmpT.isFinished = true;
                    config.OnFinishChildId(tid, taskChildId, nextId);
                    return;
                }
            }

        }
    }
	
	/*
     * 【描述】添加一个任务 
     * @params taskId taochu先获取id,之后addtask
         */
    internal static void AddTask(string taskId)
    {
        TaskInstance _tmpT = GetTaskInstance(taskId);
        // Adding an id that already exists does nothing.
        if (_tmpT != null)
        {
            return;
        }
        _tmpT = new TaskInstance(taskId);
        SaveManager.GetSavePlayer().tasks.Add(_tmpT);
    }

	
	/*
     * 【描述】添加一个已完成的任务 
     * @params taskId 任务的id
     */
    internal static void AddFinishTask(string taskId)
    {
        TaskInstance _tmpT = GetTaskInstance(taskId);
        if (_tmpT != null)
        {
            return;
        }
        _tmpT = new TaskInstance(taskId);
        // Created directly in the Finished state, so GetTaskStat reports it as finished without
        // OnTask ever running.
        _tmpT.taskStat = TaskStat.Finished; //完成任务
        SaveManager.GetSavePlayer().tasks.Add(_tmpT);
    }

	
	
	
    /**
     * GetTaskStatCode
     * 【描述】返回已添加任务的第一个子task的id
     * @params taskId goarantee not null
     */
    internal static string GetTaskStatCode(string taskId)
    {
        TaskInstance ti = GetTaskInstance(taskId);
        if (ti != null)//已经添加到
        {
            // Assumes the task has at least one child; an empty taskList throws here.
            return ti.taskList[0].id;// 第一个task的id
        }
        return null;
    }

    /*
     * 【描述】获取一级TASK状态
     * @param taskId 一级任务的id
     */
    internal static TaskStat GetTaskStat(string taskId)
    {
        TaskInstance ti = GetTaskInstance(taskId);
        if (ti != null)
        {
            return ti.taskStat;
        }
        // Returns the same NotGet value that GetTaskItemStat uses for a task that was never added.
        return TaskStat.NotGet;//没有得到该任务
    }


}
