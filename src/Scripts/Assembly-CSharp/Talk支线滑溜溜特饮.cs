/*
 * Handles a tavern side task in three stages read from step "0001": offering the task, turning in
 * 10 hualiuliuxibao once the player holds them, or thanking the player. The turn-in callback jumps
 * to t9999, takes the items, calls AfterUseItem and then completes the step through
 * TaskHelper.OnTask. Only the branch matching the current state registers its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// 支线任务：滑溜溜特饮
///1.第一次跟委托NPC对话获得任务
///2.收集10个滑溜溜细胞 hualiuliuxibao 后交给委托NPC完成任务
/// 
/// </summary>
public class Talk支线滑溜溜特饮 : TalkBase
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
			// The state is read once when the talk opens, so accepting the task here does not
			// change the lines until the next talk.
			TaskItemStat taskItemStat0 = TaskHelper.GetTaskItemStat(TaskID.支线滑溜溜特饮, "0001");
			if (taskItemStat0==TaskItemStat.NotGet)
			{
				itemList.Add(new TalkItem("t0001", "酒馆老板", "摇，\n还是不摇，\n这是一个问题", null, "t0002"));
				itemList.Add(new TalkItem("t0002", namePlayer, "什么问题？", headPlayer, "t0003"));
				itemList.Add(new TalkItem("t0003", "酒馆老板", "我最近在构思\n一款新奇的特饮\n在摇晃手法上还不确定", null, "t0004"));
				itemList.Add(new TalkItem("t0004", namePlayer, "大力出奇迹", headPlayer, "t0005"));
				itemList.Add(new TalkItem("t0005", "酒馆老板", "哦！你是说！大力地摇晃！\n让酒分子碰撞摩擦到\n一种极限的临界值。", null, "t0006"));
				itemList.Add(new TalkItem("t0006", namePlayer, "正是！", headPlayer, "t0007"));
				itemList.Add(new TalkItem("t0007", "酒馆老板", "这让我想起\n前几天一个\n猎人的聊天", null, "t0008"));
				itemList.Add(new TalkItem("t0008", "酒馆老板", "他说用杀人虫身上的\n滑溜溜细胞泡酒摇晃\n可以做到口感异常顺滑", null,"t0009"));
				itemList.Add(new TalkItem("t0009", "酒馆老板", "要不你去帮我收集\n10个滑溜溜细胞如何\n另有重谢！",null, new List<ChoiceItem>()
				{
					new ChoiceItem("小事一桩",() =>
					{
						//获得任务
						TaskHelper.AddTask(TaskID.支线滑溜溜特饮);
						ChoicePanel.GetInstance().Close();
						HandleTalk("t1000");//是
					}),
					new ChoiceItem("我姐叫我回家睡觉",() =>
					{
						ChoicePanel.GetInstance().Close();
						HandleTalk("t9999");//否
					})
				}));
				itemList.Add(new TalkItem("t1000", "酒馆老板", "好的，\n我在这里\n等你好消息", null, "t9999"));
			}else if (taskItemStat0==TaskItemStat.NotFinish)
			{
				// Requires one stack of at least 10; a count split across smaller stacks does not
				// qualify.
				var items = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("hualiuliuxibao") && b.num >= 10).ToList();
				if (items.Count>0) //如果任务情况：进行中&背包里有10个滑溜溜细胞
				{	
					itemList.Add(new TalkItem("t0001", namePlayer, "你要的10个\n滑溜溜细胞,\n收集完了。", headPlayer, "t0002"));
					itemList.Add(new TalkItem("t0002", "酒馆老板", "非常感谢！\n这是你的奖励！", null, () =>
					{
						HandleTalk("t9999");
						// Takes 10 from the first qualifying stack, so 12 becomes 2, before
						// AfterUseItem is given that stack.
						items[0].num -= 10;//消耗10个
						SaveManager.GetSavePlayer().AfterUseItem(items[0]);
						// Completing step "0001" moves later talks to the thank-you branch.
						TaskHelper.OnTask(TaskID.支线滑溜溜特饮, "0001"); //交任务
					}));
				}
				else
				{
					itemList.Add(new TalkItem("t0001", "酒馆老板", "10个滑溜溜细胞\n找齐了吗？", null, "t0002"));
					itemList.Add(new TalkItem("t0002", namePlayer, "快了快了...", headPlayer, "t9999"));
				}
			}
			else//已完成任务
			{
				// Any state other than NotGet or NotFinish shows this thanks with the player's
				// saved name.
				itemList.Add(new TalkItem("t0001", "酒馆老板", $"谢谢你，{namePlayer}",null, "t9999"));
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
