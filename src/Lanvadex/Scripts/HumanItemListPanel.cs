/*
 * Shows one category of the player's items as a seven-row paged list and drives it from joystick
 * buttons. Open stores the category, cursor row and page, makes this panel MenuPanel's active UI,
 * and calls RefreshPage, which loads one page from the save, fills the rows and then runs
 * RefreshCursor. Update reads input only while the panel is active and MenuPanel reports it
 * enabled. The confirm buttons set activeUI to null and open a detail panel or an action menu,
 * whose callbacks later restore activeUI and redraw the list. ReOpen replays Open with the stored
 * fields so child panels can return to the same page and row.
 */
using System;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HumanItemListPanel : MonoBehaviour
{
	//静态实例：只有自己打开自己的时候才需要
	private static HumanItemListPanel instance;

	// 页面左右
	public BtnAnim pageleft;
	public BtnAnim pageright;

	/// <summary>
	/// Row within the current page. After RefreshPage it is at most curPageMaxCount - 1, which is
	/// -1 on an empty page.
	/// </summary>
	private int cursorIndex;
	/// <summary>
	/// Zero-based page number.
	/// </summary>
	private int pageIndex;
	/// <summary>
	/// Number of rows actually filled on the current page, 0 to 7.
	/// </summary>
	private int curPageMaxCount;
	/// <summary>
	/// Total page count returned by the save query.
	/// </summary>
	private int pageMax;

	private ItemLsitOpenType openType;

	/// <summary>
	/// Holds only the current page, so lsit[cursorIndex] is the item under the cursor.
	/// </summary>
	List<ItemInstance> lsit = new List<ItemInstance>();

	public static HumanItemListPanel GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		//给静态实例赋值：只有自己打开自己的时候才需要
		instance = this;

		// Starts hidden; Open activates it.
		gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start()
	{

	}

	public void ReOpen()
	{
		// RefreshPage clamps the stored page and row if the list shrank while a child panel was
		// open.
		Open(openType, cursorIndex, pageIndex);
	}

	public void Open(ItemLsitOpenType openType, int cursorIndex = 0, int pageIndex = 0)
	{
		TorsaVia.EconomyAuthorityClient.RequestQuery();
		this.openType = openType;
		this.cursorIndex = cursorIndex;
		this.pageIndex = pageIndex;

		// This must come before RefreshPage, because RefreshCursor asks MenuPanel whether this
		// panel is enabled to decide between the cursor marker and a red name.
		MenuPanel.GetInstance().activeUI = gameObject;
		gameObject.SetActive(true);
		RefreshPage();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	private void RefreshPage() {
		(List<ItemInstance>, int) pageRes = (null, 0);

		ItemType[] typeArray = GetItemTypes();
		// Seven items per page, matching the row objects named "0" to "6" under Main.
		pageRes = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 7, typeArray);

		lsit = pageRes.Item1;
		pageMax = pageRes.Item2;
		//如果索引溢出
		if (pageIndex >= pageRes.Item2)
		{
			// If the page is past the end, for example page 3 of 2 after a discard, it falls back
			// to the first page and queries again.
			pageIndex = 0;
			pageRes = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 7, typeArray);
			lsit = pageRes.Item1;
			pageMax = pageRes.Item2;
		}
		curPageMaxCount = pageRes.Item1.Count;
		//渲染列表
		for (int i = 0; i < 7; i++)
		{
			// Row children: 0 is the cursor marker, 1 is the name text and 3 is the count text.
			Transform item = transform.Find("Main").Find(i.ToString());
			item.GetChild(0).gameObject.SetActive(false);
			if (i < curPageMaxCount)
			{
				item.gameObject.SetActive(true);
				RenderListItem(item, pageRes, i);
			}
			else
			{
				item.gameObject.SetActive(false);
			}
		}

		//如果列表在当前页中的索引溢出
		if (cursorIndex >= curPageMaxCount)
		{
			// For example, a three-row page with the cursor at 5 moves the cursor to row 2.
			cursorIndex = curPageMaxCount - 1;
		}

		//渲染页数
		transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage(pageIndex + 1 + "/" + pageMax);

		//渲染光标
		RefreshCursor();
	}

	/// <summary>
	/// The index check repeats the caller's test, so a row past the list is left unchanged.
	/// </summary>
	private void RenderListItem(Transform item, (List<ItemInstance>, int) pageRes, int i)
	{
		if (i < pageRes.Item1.Count)
		{
			item.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].GetShowName();
			item.GetChild(3).GetComponent<Text>().text = pageRes.Item1[i].num + "";
		}
	}

	/// <summary>
	/// Maps the open category to the item types it lists. Any other category returns null, which is
	/// passed to the query as it is.
	/// </summary>
	private ItemType[] GetItemTypes() {
		if (openType == ItemLsitOpenType.BaoguoItem) {
			return new ItemType[] { ItemType.HumanImportant, ItemType.HumanTool, ItemType.HumanNormal };
		}
		if (openType == ItemLsitOpenType.BaoguoRecover) {
			return new ItemType[] { ItemType.HumanRecover };
		}
		if (openType == ItemLsitOpenType.BaoguoBattle) {
			return new ItemType[] { ItemType.HumanBattle };
		}
		if (openType == ItemLsitOpenType.BaoguoEquip) {
			return new ItemType[] { ItemType.HumanWeapon, ItemType.HumanHelmet , ItemType.HumanArmor,ItemType.HumanCloth ,ItemType.HumanGlove ,ItemType.HumanShoe ,ItemType.HumanJewelry };
		}
		return null;
	}

	//执行光标的相关动作
	private void RefreshCursor()
	{
		for (int i = 0; i < 7; i++)
		{
			Transform item = transform.Find("Main").Find(i.ToString());
			// Every name is reset to white, so only the selected row can end up red.
			item.GetChild(1).GetComponent<Text>().color = Color.white;
			if (cursorIndex == i)
			{
				// When a child window holds focus, the selected row hides its marker and turns
				// red, marking the item that window acts on.
				if (MenuPanel.GetInstance().IsUIEnable(gameObject))
				{
					//光标可见
					item.GetChild(0).gameObject.SetActive(true);
					item.GetChild(1).GetComponent<Text>().color = Color.white;
				}
				else
				{
					//光标不可见
					item.GetChild(0).gameObject.SetActive(false);
					item.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
				}
			}
			else
			{
				item.GetChild(0).gameObject.SetActive(false);
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		//如果自己没有能操作的权限，那就直接return掉，不再下面进行input操作的处理了
		if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
		{
			return;
		}

		// The x button opens the item's details. The range check skips this when the cursor is -1.
		if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
		{
			//如果光标在道具列表中
			if (cursorIndex >= 0 && cursorIndex < lsit.Count)
			{
				AudioSEManager.GetInstance().OnCursorOK();
				//菜单不可操作，等待下面的窗口使用完成，再关闭
				MenuPanel.GetInstance().activeUI = null;
				//光标使用
				RefreshCursor();

				ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.HumanItemList);
			}
		}
		else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
		{
			// The a button opens the action menu only when the page has items. Clearing activeUI
			// afterwards blocks this panel's input until a menu callback restores it.
			if (lsit.Count > 0)
			{
				AudioSEManager.GetInstance().OnCursorOK();

				OnPressEnter();

				//菜单不可操作，等待下面的窗口使用完成，再关闭
				MenuPanel.GetInstance().activeUI = null;
				//光标使用
				RefreshCursor();
			}
		}
		else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorCancel();

			// The b button returns to BaoguoPanel.
			Close();
			BaoguoPanel.GetInstance().ReOpen();
		}
		else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();

			cursorIndex--;
			if (cursorIndex < 0)
			{
				// Moving up wraps around: on a five-row page, row 0 goes to row 4.
				cursorIndex = curPageMaxCount - 1;
			}
			RefreshCursor();
		}
		else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();

			cursorIndex++;
			if (cursorIndex >= curPageMaxCount)
			{
				cursorIndex = 0;
			}
			RefreshCursor();
		}
		else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();

			pageleft.Active();
			pageIndex--;
			if (pageIndex < 0)
			{
				// Paging wraps around: page 0 goes to pageMax - 1. RefreshPage reloads the list
				// and clamps the cursor.
				pageIndex = pageMax - 1;
			}
			RefreshPage();
		}
		else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();

			pageright.Active();
			pageIndex++;
			if (pageIndex >= pageMax)
			{
				pageIndex = 0;
			}
			RefreshPage();
		}
	}

	/// <summary>
	/// Opens the action menu. Index 0 uses or equips the item, 1 moves it to the top, and 2
	/// discards it. The equip category passes its own three labels.
	/// </summary>
	private void OnPressEnter()
	{
		if (openType == ItemLsitOpenType.BaoguoEquip)
		{
			ItemMenuPanel.GetInstance().Open(ItemMenuPanelOpenType.HumanItemList, delegate (int index) {

				if (index == 0)
				{
					//收起菜单
					GetInstance().Close();
					BaoguoPanel.GetInstance().Close();
					MenuPanel.GetInstance().Close();

					// Weapons open the weapon panel and IsFangju items open the other panel. Any
					// other item opens nothing after the menus close.
					ItemInstance item = lsit[cursorIndex];
					if (item.itemType == ItemType.HumanWeapon)
					{
						ItemToWeaponPanel.GetInstance().Open(item);	
					}
					else if (item.IsFangju())
					{
						ItemToFangjuPanel.GetInstance().Open(item);
					}
				}
				else if (index == 1)
				{
					// The list is redrawn after TopItems so the new order shows. activeUI is
					// restored before RefreshCursor so the marker shows again.
					SaveManager.GetSavePlayer().TopItems(lsit[cursorIndex]);
					RefreshPage();

					MenuPanel.GetInstance().activeUI = gameObject;
					RefreshCursor();
				}
				else if (index == 2)
				{
					ItemInstance item = lsit[cursorIndex];
					// Protected items never reach the confirmation. Closing the first message
					// reopens the whole panel; closing the mission message only returns focus.
					if (WorldBossEpilogueClient.ProtectedGift(item.id))
					{
						AsidePanel.GetInstance().Open("流光脉冲炮不可丢弃。", delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							ReOpen();
						}, true);
						return;
					}
					if (GuanghuanTowerMission.IsProtectedItem(item.id))
					{
						AsidePanel.GetInstance().Open("这是任务道具，不能丢弃。", delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							MenuPanel.GetInstance().activeUI = gameObject;
							RefreshCursor();
						}, true);
						return;
					}
					// The message states the full stack count, and "是" removes the whole
					// ItemInstance from items, not one unit.
					string askText = string.Format("把{0}丢弃{1}个。\n可以吗？", item.GetShowName(), item.num);

					List<ChoiceItem> list = new List<ChoiceItem>();
					list.Add(new ChoiceItem("是", delegate ()
					{
						SaveManager.GetSavePlayer().items.Remove(item);
						string text = string.Format("把{0}丢弃了{1}个。", item.GetShowName(), item.num);

						AsidePanel.GetInstance().Open(text, delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							YesNoPanel.GetInstance().Close();
							MenuPanel.GetInstance().activeUI = gameObject;
							RefreshCursor();
							RefreshPage();
						}, true);
					}));

					list.Add(new ChoiceItem("不是", delegate ()
					{
						AsidePanel.GetInstance().Close();
						YesNoPanel.GetInstance().Close();
						MenuPanel.GetInstance().activeUI = gameObject;
						RefreshCursor();
					}));

					// The choices in YesNoPanel do all the closing. The aside text shown with them
					// ignores both of its callbacks.
					YesNoPanel.GetInstance().Open(list, 1, -160);
					AsidePanel.GetInstance().Open(askText, delegate ()
					{
						return;
					}, delegate ()
					{
						return;
					}, false);
				}

			}, new string[] { "装备", "置顶", "丢弃" });
		}
		else { 
			ItemMenuPanel.GetInstance().Open(ItemMenuPanelOpenType.HumanItemList, delegate (int index) {

				if (index == 0)
				{
					// Use is tried in order: the world-boss bag action (given ReOpen as a way
					// back), the hotfix bridge, the battle-item message, then actor selection.
					// Each step that handles the item returns.
					if (TorsaVia.WorldBoss.WorldBossBagActions.TryUse(lsit[cursorIndex], new UnityEngine.Events.UnityAction(ReOpen)))
					{
						return;
					}
					if (TorsaVia.HotfixBridge.IsHotUseItem(lsit[cursorIndex].id))
					{
						TorsaVia.HotfixBridge.Log("背包里点「使用」：" + lsit[cursorIndex].id + " 是热更侧接手的道具 → 转发给热更界面");
						// If the hotfix side does not take the item, control falls through to the
						// normal use logic.
						if (TorsaVia.HotfixBridge.RequestUseItem(lsit[cursorIndex].id, lsit[cursorIndex].num))
						{
							return;
						}
						else
						{
							TorsaVia.HotfixBridge.Log("热更侧没能接手（热更未就绪）→ 交给原版道具逻辑处理");
						}
					}
					// Battle items are not used here. The item's useText is shown, formatted with
					// its name, and the panel then reopens.
					if (openType == ItemLsitOpenType.BaoguoBattle)
					{
						ItemInstance item = lsit[cursorIndex];
						string text = DataUtil.itemDataDic[item.id].useText;
						AsidePanel.GetInstance().Open(string.Format(text, StringUtil.GetNameById(item.id)), delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							ReOpen();
						}, true);
						return;
					}

					//收起菜单
					GetInstance().Close();
					BaoguoPanel.GetInstance().Close();
					MenuPanel.GetInstance().Close();

					// The menus are closed first, then the item goes to actor selection with the
					// mapped open type.
					ActorSelectPanel.GetInstance().Open(lsit[cursorIndex], GetOpenType(openType));
				}
				else if (index == 1)
				{
					SaveManager.GetSavePlayer().TopItems(lsit[cursorIndex]);
					RefreshPage();

					MenuPanel.GetInstance().activeUI = gameObject;
					RefreshCursor();
				}
				else if (index == 2)
				{
					ItemInstance item = lsit[cursorIndex];
					// In this branch, event items with any of these three ids or checks cannot be
					// discarded.
					if (WorldBossEpilogueClient.ProtectedGift(item.id)
						|| item.id == "wb_residue_detector"
						|| WorldBossPhaseTwoBag.IsBagItem(item.id))
					{
						AsidePanel.GetInstance().Open("这是活动道具，不能丢弃。", delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							ReOpen();
						}, true);
						return;
					}
					string askText = string.Format("把{0}丢弃{1}个。\n可以吗？", item.GetShowName(), item.num);

					List<ChoiceItem> list = new List<ChoiceItem>();
					list.Add(new ChoiceItem("是", delegate ()
					{
						SaveManager.GetSavePlayer().items.Remove(item);
						string text = string.Format("把{0}丢弃了{1}个。", item.GetShowName(), item.num);

						AsidePanel.GetInstance().Open(text, delegate ()
						{
							return;
						}, delegate ()
						{
							AsidePanel.GetInstance().Close();
							YesNoPanel.GetInstance().Close();
							MenuPanel.GetInstance().activeUI = gameObject;
							RefreshCursor();
							RefreshPage();
						}, true);
					}));

					list.Add(new ChoiceItem("不是", delegate ()
					{
						AsidePanel.GetInstance().Close();
						YesNoPanel.GetInstance().Close();
						MenuPanel.GetInstance().activeUI = gameObject;
						RefreshCursor();
					}));

					YesNoPanel.GetInstance().Open(list, 1, -160);
					AsidePanel.GetInstance().Open(askText, delegate ()
					{
						return;
					}, delegate ()
					{
						return;
					}, false);

				}

			});
		}
	}

	/// <summary>
	/// Maps BaoguoRecover to UseRecover; every other category maps to UseItem.
	/// </summary>
	private ActorSelectPanelOpenType GetOpenType(ItemLsitOpenType openType)
	{
		switch (openType)
		{
			case ItemLsitOpenType.BaoguoItem:
			case ItemLsitOpenType.BaoguoEquip:
				return ActorSelectPanelOpenType.UseItem;
			case ItemLsitOpenType.BaoguoRecover:
				return ActorSelectPanelOpenType.UseRecover;
			default:
				return ActorSelectPanelOpenType.UseItem;
		}
	}
}
