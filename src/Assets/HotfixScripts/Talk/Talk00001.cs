/*
 * Builds the talk script for the mayor and returns "t0001" as its entry id. While step "0002" of
 * task MQ001 is unfinished, it builds a linear exchange about the shelter whose last line
 * completes that step. Otherwise it builds a question menu whose answers lead back to the same
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class Talk00001 : TalkBase
{
	private Sprite headPlayer;

	private string namePlayer;

	public override string OnTalkInit()
	{
		base.OnTalkInit();
		headPlayer = SpriteUtil.GetHeadSprite("main1");
		SavePlayer savePlayer = SaveManager.instance.savePlayer;
		namePlayer = savePlayer.nameDic["main1"];
		List<TalkItem> list = new List<TalkItem>();
		// Only one of the two scripts is added per init, so both can reuse the id "t0001" without
		// clashing in talkDic.
		if (TaskHelper.GetTaskItemStat(TaskID.MQ001, "0002") == TaskItemStat.NotFinish)
		{
			list.Add(new TalkItem("t0001", namePlayer, "镇长，\n你知道404避难所吗？", headPlayer, "t0002"));
			list.Add(new TalkItem("t0002", "镇长巴斯", "什么？\n你再说一遍，没听清。", null, "t0003"));
			list.Add(new TalkItem("t0003", namePlayer, "4 0 4 避 难 所 ！", headPlayer, "t0004"));
			list.Add(new TalkItem("t0004", "镇长巴斯", "没听说过，\n你这个词太新鲜了。", null, "t0005"));
			list.Add(new TalkItem("t0005", namePlayer, "那我该问谁？", headPlayer, "t0006"));
			list.Add(new TalkItem("t0006", "镇长巴斯", "你可以去问那些猎人，\n他们见多识广说不定知道", null, "t0007"));
			list.Add(new TalkItem("t0007", "镇长巴斯", "或者去其他城镇问一下，\n你说的这个什么避难所,\n我还头一次听说呢。", null, "t0008"));
			// The last line takes a delegate instead of a next id. It marks the task step done and
			// then jumps to "t9999".
			list.Add(new TalkItem("t0008", namePlayer, "好吧......", headPlayer, delegate
			{
				TaskHelper.OnTask(TaskID.MQ001, "0002", null);
				HandleTalk("t9999");
			}));
		}
		else
		{
			// list2 is shared by "t0001", "t0011" and "t0020", so after each answer the same three
			// choices reappear until "没事..." ends the talk.
			List<ChoiceItem> list2 = new List<ChoiceItem>
			{
				new ChoiceItem("外边安全吗？", delegate
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t0010");
				}),
				new ChoiceItem("怎么挣钱？", delegate
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t0020");
				}),
				new ChoiceItem("没事...", delegate
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t9999");
				})
			};
			list.Add(new TalkItem("t0001", "镇长巴斯", "我是这里的镇长巴斯，找我有什么事？", null, list2));
			list.Add(new TalkItem("t0010", "镇长巴斯", "镇子外边还算安全，\n因为来来往往的猎人比较多。", null, "t0011"));
			list.Add(new TalkItem("t0011", "镇长巴斯", "不过最好带点防身的出门，\n武器、防具、回复品、都是必不可少的。", null, list2));
			list.Add(new TalkItem("t0020", "镇长巴斯", "击杀怪物！击杀赏金首！卖值钱的东西！", null, list2));
		}
		// Dictionary.Add throws on a repeated key, so every talkId in one script must be unique.
		foreach (TalkItem talkItem in list)
		{
			talkDic.Add(talkItem.talkId, talkItem);
		}
		return "t0001";
	}

	public override void OnTalkEnd()
	{
		base.OnTalkEnd();
	}
}
