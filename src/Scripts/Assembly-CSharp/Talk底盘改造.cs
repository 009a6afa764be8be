/*
 * Runs the chassis-modification dialog: the NPC first asks which kind of modification is wanted,
 * then lists the player's eligible tanks, and picking one opens the matching panel for that tank.
 * The tank list is built once at init by GetTankIds. If the list is empty, choosing either kind
 * leads to the t3333 line instead. The chosen kind is kept in a local variable captured by all the
 * choice callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 底盘改造 - 通用过场
/// 选中想操作的战车后打开改造面板
/// </summary>
public class Talk底盘改造:TalkBase
{
	private Sprite headPlayer;
	private string namePlayer;
	public override string OnTalkInit()
	{
		base.OnTalkInit();
		headPlayer = SpriteUtil.GetHeadSprite("main1");
		SavePlayer savePlayer = SaveManager.instance.savePlayer;
		namePlayer = savePlayer.nameDic["main1"];

		var nameItem=$"底盘改造";

		List<TalkItem> itemList = new List<TalkItem>();


		// Captured by the closures: the kind choices set it before jumping to t1000, and the tank
		// choices read it later, so one tank list serves both panels.
		int index=0;//0穴型改造 1综合改造

		List<string> tankIds = GetTankIds();

		List<ChoiceItem> tankChoiceList = new List<ChoiceItem> { };
		foreach (var tankId in tankIds)
		{
			var tank = SaveManager.GetSavePlayer().GetTankStatById(tankId);
			tankChoiceList.Add(new ChoiceItem(StringUtil.GetTankName(tankId), () =>
			{
				ChoicePanel.GetInstance().Close();
				// The dialog is sent to t9999 before the panel opens for the chosen tankId.
				HandleTalk("t9999");//是
				if (index==0)
				{
					DipanXuePanel.GetInstance().Open(tankId);
				}else if (index == 1)
				{
					DipanBasePanel.GetInstance().Open(tankId);
				}
			}));
		}
		// The final choice closes the menu without opening a panel.
		tankChoiceList.Add(new ChoiceItem("算了", () =>
		{
			ChoicePanel.GetInstance().Close();
			HandleTalk("t9999");//是
		}));



		List<ChoiceItem> tempList2 = new List<ChoiceItem> { new ChoiceItem("穴型改造",()=>
		{
			// With no eligible tank, the modification prompt is skipped and t3333 is shown.
			if (tankIds.Count == 0)
			{
				HandleTalk("t3333");
				ChoicePanel.GetInstance().Close();//是
				return;
			}
			ChoicePanel.GetInstance().Close();//是
			index = 0;
			HandleTalk("t1000");
		})
			,new ChoiceItem("综合改造",()=>
			{
				if (tankIds.Count == 0)
				{
					HandleTalk("t3333");
					ChoicePanel.GetInstance().Close();//是
					return;
				}
				ChoicePanel.GetInstance().Close();//是
				index = 1;
				HandleTalk("t1000");
			}),new ChoiceItem("没事",()=>
			{
				ChoicePanel.GetInstance().Close();//是
				HandleTalk("t9999");//否
			}) };



		itemList.Add(new TalkItem("t0001", nameItem, "我会改造战车底盘的穴型，\n哪个战车需要改造？", null, tempList2));
			itemList.Add(new TalkItem("t3333", nameItem, "没看到你的战车，\n要不开过来我帮你看看？", null, "t9999"));
		
			itemList.Add(new TalkItem("t1000", nameItem, "要改造哪辆战车？",null, tankChoiceList));
			itemList.Add(new TalkItem("t2000",nameItem,"要复原哪辆战车的穴状态？",null,tankChoiceList));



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


	/// <summary>
	/// Collects the tankId of every party actor that has one and whose tank is not rented, then
	/// adds qianyinTankId under the same rules; the list order is party order followed by that
	/// tank.
	/// </summary>
	private List<string> GetTankIds()
	{
		List<string> tankids = new List<string>();
		foreach (var actor in SaveManager.GetSavePlayer().actors)
		{
			if (!string.IsNullOrEmpty(actor.tankId) && !SaveManager.GetSavePlayer().GetTankStatById(actor.tankId).isRent)
			{
				tankids.Add(actor.tankId);
			}
		}

		if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId) && !SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId).isRent)
		{
			tankids.Add(SaveManager.GetSavePlayer().qianyinTankId);
		}

		return tankids;
	}
}
