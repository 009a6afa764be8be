/*
 * Serializable definition of one task step, linked to its successor through nextId.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskItemConfig
{
	public string id;	//本子任务的唯一标识
	public string nextId;	//下一个子任务的唯一标识
	public string value;//关键参数
	[TextArea(2,4)]public string value2;
}
