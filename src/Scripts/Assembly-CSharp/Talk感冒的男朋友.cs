/*
 * Drives a side task whose dialog depends on the state of task step "0001". When the task is not
 * yet taken, the talk can add it. When it is in progress, the talk checks whether the player holds
 * 5 huoshangen and, if so, takes them and completes the step. In every other state the NPC gives a
 * thank-you line. Only the items for the current branch are registered, and each branch defines
 * its own t0001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// 支线任务：感冒的男朋友
///1.第一次跟委托NPC对话获得任务
///2.收集5个火山根（huoshangen）后交给委托NPC完成任务
/// 
/// </summary>
public class Talk感冒的男朋友:TalkBase
{
	private UnityEngine.Sprite headPlayer;
	private string namePlayer;
	public override string OnTalkInit()
	{
		base.OnTalkInit();
		headPlayer = SpriteUtil.GetHeadSprite("main1");
		SavePlayer savePlayer = SaveManager.instance.savePlayer;
		namePlayer = savePlayer.nameDic["main1"];

		List<TalkItem> itemList = new List<TalkItem>();


		#region 委托NPC
			// The state is read once when the talk opens, so a change made during this talk only
			// shows the next time the player speaks to the NPC.
			TaskItemStat taskItemStat0 = TaskHelper.GetTaskItemStat(TaskID.支线感冒的男朋友, "0001");
			if (taskItemStat0==TaskItemStat.NotGet)
			{
				itemList.Add(new TalkItem("t0001", "女子", "哎...\n怎么办啊...", null, "t0002"));
				itemList.Add(new TalkItem("t0002", namePlayer, "怎么了？", headPlayer, "t0003"));
				itemList.Add(new TalkItem("t0003", "女子", "害...\n你还小...\n你不懂...", null, "t0004"));
				itemList.Add(new TalkItem("t0004", namePlayer, "？？？", headPlayer, "t0005"));
				itemList.Add(new TalkItem("t0005", "女子", "诶？\n你好像是机械师家\n那个吵着要当猎人的小孩吧", null, "t0006"));
				itemList.Add(new TalkItem("t0006", namePlayer, "正是！", headPlayer, "t0007"));
				itemList.Add(new TalkItem("t0007", "女子", "既然想当猎人，\n那我这个委托\n或许你能完成？", null, "t0008"));
				itemList.Add(new TalkItem("t0008", namePlayer, "那必须的！", headPlayer, "t0009"));
				itemList.Add(new TalkItem("t0009", "女子", "我男朋友最近感冒了，\n听说南火山洞穴里\n有一味治疗感冒的药材", null, "t0010"));
				itemList.Add(new TalkItem("t0010", "女子", "叫做火山根，\n你帮我采集5个\n回来好吗？", null,new List<ChoiceItem>()
				{
					new ChoiceItem("小事一桩",() =>
					{
						//获得任务
						TaskHelper.AddTask(TaskID.支线感冒的男朋友);
						ChoicePanel.GetInstance().Close();
						HandleTalk("t1000");//是
					}),
					new ChoiceItem("我爸叫我回家吃饭",() =>
					{
						ChoicePanel.GetInstance().Close();
						HandleTalk("t9999");//否
					})
				}));
				itemList.Add(new TalkItem("t1000", "女子", "好的，\n那就拜托你啦，\n小勇士。", null, "t9999"));
			}else if (taskItemStat0==TaskItemStat.NotFinish)
			{
				// Only a single stack holding at least 5 counts; stacks of 3 and 2 do not qualify.
				var items = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("huoshangen") && b.num >= 5).ToList();
				if (items.Count>0) //如果任务情况：进行中&背包里有5个火山根
				{
					itemList.Add(new TalkItem("t0001", namePlayer, "你要的5个火山根,\n收集完了。", headPlayer, "t0002"));
					itemList.Add(new TalkItem("t0002", "女子", "哇，小勇士，\n你真的太棒了！\n谢谢！", null, () =>
					{
						HandleTalk("t9999");
						// Takes 5 from the first matching stack, so 7 becomes 2, and AfterUseItem
						// is then given that stack.
						items[0].num -= 5;//消耗5个
						SaveManager.GetSavePlayer().AfterUseItem(items[0]);
						// Marks step "0001" done, so the next talk falls into the thank-you
						// branch.
						TaskHelper.OnTask(TaskID.支线感冒的男朋友, "0001"); //交任务
					}));
				}
				else
				{
					itemList.Add(new TalkItem("t0001", "女子", "5个火山根\n找齐了吗，\n小勇士？", null, "t0002"));
					itemList.Add(new TalkItem("t0002", namePlayer, "一切尽在计划当中...", headPlayer, "t9999"));
				}
			}
			else//已完成任务
			{
				// Reached for any state other than NotGet or NotFinish.
				itemList.Add(new TalkItem("t0001", "女子", "谢谢你，\n小勇士。", null, "t9999"));
			}
		#endregion

		foreach (var item in itemList)
		{
			talkDic.Add(item.talkId, item);
		}
		return "t0001";
	}

	public override void OnTalkEnd()
	{
		base.OnTalkEnd();
	}
}
