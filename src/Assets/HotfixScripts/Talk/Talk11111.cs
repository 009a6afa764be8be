/*
 * Builds the storage NPC's talk script, whose main menu offers store, take out, sell and leave.
 * The tank list is collected once at init. It decides whether store and take out open a panel or
 * show a "no tank" line, and it supplies one choice per tank for the store submenu "t1000".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Talk11111 : TalkBase
{
	private string nameNpc = "储藏屋";

	private Sprite headPlayer;

	private string namePlayer;

	public override string OnTalkInit()
	{
		base.OnTalkInit();
		headPlayer = SpriteUtil.GetHeadSprite("main1");
		SavePlayer savePlayer = SaveManager.instance.savePlayer;
		namePlayer = savePlayer.nameDic["main1"];
		// tankIds is computed once when the talk starts, so a tank gained or lost mid-conversation
		// is not reflected until the next talk.
		List<string> tankIds = GetTankIds();
		List<TalkItem> list = new List<TalkItem>();
		List<ChoiceItem> list2 = new List<ChoiceItem>();
		// finalTankId is a fresh variable each iteration, so every choice delegate opens the panel
		// for its own tank.
		foreach (string finalTankId in tankIds)
		{
			list2.Add(new ChoiceItem(StringUtil.GetTankName(finalTankId), delegate
			{
				ChoicePanel.GetInstance().Close();
				HandleTalk("t9999");
				WarehouseSavePanel.GetInstance().Open(finalTankId, 0, 0, true);
			}));
		}
		List<ChoiceItem> list3 = new List<ChoiceItem>
		{
			new ChoiceItem("存放", delegate
			{
				// With no tanks, store shows "t4444", which then goes to "t9999". With at least
				// one tank, it opens the per-tank submenu.
				if (tankIds.Count == 0)
				{
					HandleTalk("t4444");
					ChoicePanel.GetInstance().Close();
				}
				else
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t1000");
				}
			}),
			new ChoiceItem("取出", delegate
			{
				// Take out needs at least one tank. If there is one, it ends the talk and opens
				// the load panel directly, without asking which tank.
				if (tankIds.Count == 0)
				{
					HandleTalk("t5555");
					ChoicePanel.GetInstance().Close();
				}
				else
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t9999");
					WarehouseLoadPanel.GetInstance().Open(0, 0);
				}
			}),
			new ChoiceItem("出售", delegate
			{
				ChoicePanel.GetInstance().Close();
				HandleTalk("t9999");
				// Selling has no tank check and always opens the warehouse sell panel.
				TankItemSellPanel.GetInstance().Open(TankItemSellType.Warehouse, 0, 0, null, true);
			}),
			new ChoiceItem("没事", delegate
			{
				ChoicePanel.GetInstance().Close();
				HandleTalk("t9999");
			})
		};
		list.Add(new TalkItem("t0001", nameNpc, "这里是勇士财产保管处，\n有事吗？", null, list3));
		list.Add(new TalkItem("t4444", nameNpc, "没看到你的战车，\n只能存放战车的道具哟。", null, "t9999"));
		list.Add(new TalkItem("t5555", nameNpc, "没看到你的战车，\n需要战车才放得下哟。", null, "t9999"));
		list.Add(new TalkItem("t1000", nameNpc, "存放哪辆车的货物？", null, list2));
		foreach (TalkItem talkItem in list)
		{
			talkDic.Add(talkItem.talkId, talkItem);
		}
		return "t0001";
	}

	/// <summary>
	/// Collects the non-empty tankId of every actor in save order, then appends qianyinTankId if it
	/// is set. Repeated ids are kept, so the same tank can be listed twice.
	/// </summary>
	private List<string> GetTankIds()
	{
		List<string> list = new List<string>();
		foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
		{
			if (!string.IsNullOrEmpty(actor.tankId))
			{
				list.Add(actor.tankId);
			}
		}
		if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
		{
			list.Add(SaveManager.GetSavePlayer().qianyinTankId);
		}
		return list;
	}

	public override void OnTalkEnd()
	{
		base.OnTalkEnd();
	}
}
