/*
 * Serializable runtime state of one task: its id, name, status and step instances, with the
 * current step first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class TaskItemInstance
{
	public string id;	//本子任务的唯一标识
	public bool isFinished;	//完成标志
}

[Serializable]
public class TaskInstance
{
	public string id;
	public string taskName;
	public long eventSessionId;
	public List<TaskItemInstance> taskList;
	public TaskStat taskStat;
	
	public TaskInstance()
	{
		
	}
	
	/// <summary>
	/// Starts from the task's config with only its first step, unfinished, and status Normal. The
	/// config's taskList must be non-empty.
	/// </summary>
	public TaskInstance(string taskId)
	{
		this.id=taskId;
		TaskConfig tc=PrefabUtil.GetTaskData(taskId);
		this.taskName=tc.taskName;
		this.taskList=new List<TaskItemInstance>();
		TaskItemInstance tii=new TaskItemInstance();
		tii.id=tc.taskList[0].id;
		tii.isFinished=false;
		this.taskList.Add(tii);
		this.taskStat=TaskStat.Normal;
	}
}
