/*
 * Configures a task as a chain of steps plus its completion rewards. OnFinishChildId moves a
 * TaskInstance forward: "ge" finishes it, "be" fails it, and any other id pushes a new unfinished
 * step to the front of the instance's list. A finish that is not quiet runs OnFinishTask. That
 * method pauses the game, mutes music, and grants experience, gold and renown. It shows a summary
 * and, after 7 seconds, chains the level-up and item-reward flows before unpausing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TaskConfig:MonoBehaviour
{
	public string id;	//唯一标识
	public string taskName;//名称
	public List<TaskItemConfig>taskList;	//子环节
	[TextArea(2,3)]public string description;	//任务概述，玩家可以看
	//奖励
	[Header("完成奖励")]public int finishGold;	//金钱
	public int finishExp;	//经验值
	public List<IdValue> finishItems;//物品，物品id，物品数量
	public List<IdValue> renownRewards;	//声望奖励
	public bool quietFinish;	// 静默完成：不播放「完成任务」结算流程
	
	//完成子任务（包括隐藏子任务）
	public void OnFinishChildId(TaskInstance ti,string taskChildId, string nextId = null)
	{
		TaskItemConfig currTic=null;
		foreach(TaskItemConfig tic in taskList)
		{
			if(tic.id.Equals(taskChildId))
			{
				currTic=tic;
				break;
			}
		}
		// A nextId passed by the caller overrides the step's configured nextId, which allows
		// branching.
		if (string.IsNullOrEmpty(nextId))
		{
			nextId = currTic.nextId;
		}
		if("ge".Equals(nextId))//完成整个任务流程
		{
			ti.taskStat=TaskStat.Finished;
			if (!quietFinish)
			{
				OnFinishTask();
			}
		}
		else if("be".Equals(nextId))
		{
			ti.taskStat=TaskStat.Failed;	//任务失败
		}
		else
		{
			TaskItemInstance tii=new TaskItemInstance();
			tii.isFinished=false;
			tii.id=nextId;
			// Index 0 always holds the current step, and earlier step entries are kept behind it.
			ti.taskList.Insert(0, tii);
		}
	}
	
	void OnFinishTask()
	{
		//停止背景音乐
		GameManager.GetInstance().GetComponent<AudioSource>().mute=true;
		//播放通关音效
		AudioSEManager.GetInstance().OnFinishTask();
		
		GameManager.GetInstance().isPause=true;
		
		//赏金
		string rewardText="完成了「"+taskName+"」!";
		//经验值
		if(finishExp>0)
		{
			rewardText+="\n获得了"+finishExp+"分经验值！";
			//增加经验结算
			foreach(ActorStat actorStat in SaveManager.GetSavePlayer().actors)
			{
				// Only actors with hp above zero receive the experience.
				if(actorStat.hp>0)
				{
					actorStat.OnAddExp(finishExp);
				}
			}
		}
		//金钱
		if(finishGold>0)
		{
			rewardText+="\n"+finishGold+"G到手了！";
			SavePlayer sp = SaveManager.GetSavePlayer();
			// In verified mode, gold is queued under a key built from gameZhoumu and the task id
			// instead of being added here. A failed queue only logs a warning. The save and
			// checkpoint push happen either way.
			if (VerifiedIncomeClient.Enabled)
			{
				if (!VerifiedIncomeClient.Queue("task", finishGold, new string[] {"income-task-" + sp.gameZhoumu + ":" + id}))
				{
					Debug.LogWarning("[任务收益] 任务金币尚未同步，请保留存档后重试");
				}
				SaveManager.Save();
				TorsaVia.CloudSaveManager.PushCheckpointNow();
			}
			else
			{
				sp.gold+=finishGold;
				IncomeReportClient.Report("task", finishGold, 0L, "任务 " + id);
			}
		}
		string renownMsg=SaveManager.GetSavePlayer().OnAddRenown(renownRewards);
		if(!string.IsNullOrEmpty(renownMsg))
		{
			rewardText+="\n"+renownMsg+" 声望增加了！";
		}
		
		AsidePanel.GetInstance().Open(rewardText, delegate ()
		{
			
		}, delegate ()
		{

		}, false);
		
		// The order matters: after 7 s the aside panel closes, then level-ups run, then item
		// rewards, and only at the end is the game unpaused and the music unmuted.
		StoryHelper.Wait(7f, delegate ()
		{
			AsidePanel.GetInstance().Close();
			//到达等级
			ActionUtil.HandleLevelUp(delegate ()
			{
				//战时得到了新物品
				HandleBattleItems();
				ActionUtil.HandleBattleWinGetItem(delegate ()
				{
					TaskRewardMsgPanel.GetInstance().Close();
			
					GameManager.GetInstance().isPause=false;
					//恢复背景音乐
					GameManager.GetInstance().GetComponent<AudioSource>().mute=false;
				}, 0, false);
			}, false);
		});
	}
	
	private void HandleBattleItems()
	{
		//战时得到了的新物品
		BattleParam.getItems=new Dictionary<string,BattleParamGetItem>();
		if(finishItems==null||finishItems.Count==0)
		{
			return;
		}
		foreach(IdValue idValue in finishItems)
		{
			string itemId=idValue.id;
			if(string.IsNullOrEmpty(itemId))
			{
				continue;
			}
			if(BattleParam.getItems.ContainsKey(itemId))
			{
				BattleParam.getItems[itemId].num+=idValue.value;
			}
			else
			{
				BattleParam.getItems.Add(itemId,new BattleParamGetItem(idValue.value));
			}
		}
	}
	
	/// <summary>
	/// Linear search that returns the first step with a matching id, or null.
	/// </summary>
	internal TaskItemConfig GetTaskItemConfig(string id)
	{
		foreach(TaskItemConfig tic in taskList)
		{
			if(tic.id.Equals(id))
			{
				return tic;
			}
		}
		return null;
	}
}
