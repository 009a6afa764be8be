/*
 * Drives a side task through step "0001": offering it, checking for 5 fengchi and 5 fengzhen and
 * taking them when both are present, or thanking the player once it is finished. The task id field
 * keeps every TaskHelper call on the same task. Only the item lines for the current state are
 * registered, and each set starts at t0001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// 支线任务：勤劳的标本
///1.第一次跟委托NPC对话获得任务
///2.收集5个fengchi 蜂翅和 5个fengzhen 蜂针后交给委托NPC完成任务
/// 
/// </summary>
public class Talk支线勤劳的标本:TalkBase
{
	/// <summary>
	/// Shared by the state lookup, AddTask and OnTask, so all three act on the same task.
	/// </summary>
	private string taskId = TaskID.支线勤劳的标本;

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
			// Read once per talk; accepting or completing the task takes effect on the next
			// conversation.
			TaskItemStat taskItemStat0 = TaskHelper.GetTaskItemStat(taskId, "0001");
			if (taskItemStat0==TaskItemStat.NotGet)
			{
				itemList.Add(new TalkItem("t0001", "老师", "好愁啊，\n备课资料\n还没准备好。", null, "t0002"));
				itemList.Add(new TalkItem("t0002", namePlayer, "什么备课资料？", headPlayer, "t0003"));
				itemList.Add(new TalkItem("t0003", "老师", "最近校方要求\n我上一场公开课\n内容就是认识危险的世界。", null, "t0004"));
				itemList.Add(new TalkItem("t0004", namePlayer, "这还需要认识吗？", headPlayer, "t0005"));
				itemList.Add(new TalkItem("t0005", "老师", "诶！此言差矣！\n孩子们被保护在城镇里，\n没有机会到野外", null, "t0006"));
				itemList.Add(new TalkItem("t0006", "老师", "所以我想给孩子们\n备上一节生动的标本课\n拓宽孩子们的视野。", null, "t0007"));
				itemList.Add(new TalkItem("t0007", "老师", "我需要猎人帮我去野外\n收集5个蜂翅和5个蜂针，\n你能胜任吗？", null,new List<ChoiceItem>()
				{
					new ChoiceItem("没问题",() =>
					{
						//获得任务
						TaskHelper.AddTask(taskId);
						ChoicePanel.GetInstance().Close();
						HandleTalk("t1000");//是
					}),
					new ChoiceItem("算了",() =>
					{
						ChoicePanel.GetInstance().Close();
						HandleTalk("t9999");//否
					})
				}));
				itemList.Add(new TalkItem("t1000", "老师", "好的，\n路上小心！", null, "t9999"));
			}else if (taskItemStat0==TaskItemStat.NotFinish)
			{

				// Each item is matched separately, and each needs one stack of at least 5; 5
				// fengchi with 4 fengzhen falls through to the reminder lines.
				var items = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("fengchi") && b.num >= 5).ToList();
				var items1 = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("fengzhen") && b.num >= 5).ToList();
				if (items.Count>0 && items1.Count>0) //如果任务情况：进行中&背包里有5个蜂翅和5个蜂针
				{	
					itemList.Add(new TalkItem("t0001", namePlayer, "你要的\n5个蜂翅和5个蜂针,\n收集完了。", headPlayer, "t0002"));
					itemList.Add(new TalkItem("t0002", "老师", "太感谢了，这下孩子们\n会有一场有趣的\n标本课了！", null, () =>
					{
						HandleTalk("t9999");
						// Both first matching stacks lose 5, so 8 fengchi and 5 fengzhen become 3
						// and 0, and AfterUseItem is then given each stack.
						items[0].num -= 5;//消耗5个
						items1[0].num -= 5;//消耗5个
						SaveManager.GetSavePlayer().AfterUseItem(items[0]);
						SaveManager.GetSavePlayer().AfterUseItem(items1[0]);
						TaskHelper.OnTask(taskId, "0001"); //交任务
					}));
				}
				else
				{
					itemList.Add(new TalkItem("t0001", "老师", "5个蜂翅和5个蜂针\n难倒你了吗？", null, "t0002"));
					itemList.Add(new TalkItem("t0002", namePlayer, "怎么可能，马上就好了", headPlayer, "t9999"));
				}
			}
			else//已完成任务
			{
				// Any state other than NotGet or NotFinish lands here and thanks the player by
				// their saved name.
				itemList.Add(new TalkItem("t0001", "老师", $"谢谢你，{namePlayer}",null, "t9999"));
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
