/*
 * A modal shop screen for buying human-side items, driven by joystick polling in Update while the
 * panel holds menu focus. Open stores the full id list and cursor/page positions, pauses the game,
 * then RefreshPage slices one seven-row page and RefreshCursor highlights a row and renders the
 * detail and party-comparison areas for it. The A button routes to OnPressEnter, which either asks
 * for a quantity (consumables) or offers a choice of party member or bag (equipment), deducting
 * gold and calling ReOpen on completion. ReOpen re-runs Open with the stored state, so every
 * purchase path ends with a full redraw of money, page and cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HumanShopBuyPanel : MonoBehaviour
{
    /// <summary>
    /// Ids of the rows on the current page only, as returned by GetItemByTypesByPage; cursorIndex
    /// indexes into this list, not into itemIdList.
    /// </summary>
    private List<string> pageList = new List<string>();
    /// <summary>
    /// The full list of ids for sale, kept so that ReOpen and page changes can re-slice it.
    /// </summary>
    private List<string> itemIdList = new List<string>();

    /// <summary>
    /// Price multiplier read from the active town on each Open and passed to every GetBuyGold call,
    /// so list prices, affordability checks and deductions all use the same rate.
    /// </summary>
    private float consumeRate = 1f;

    private static HumanShopBuyPanel instance;

    public BtnAnim pageleft;
    public BtnAnim pageright;

    int cursorIndex;
    int pageIndex;
    int curPageMaxCount;
    int pageMax;
    /// <summary>
    /// Which weapon slot (0 to 2, cycled by OnPressY) is compared against and filled when buying a
    /// weapon; it is never reset by Open, so the choice persists between visits.
    /// </summary>
    int weaponIndex;
    /// <summary>
    /// Set by RenderForCurItem for the highlighted item and read by RenderCompareHuman and
    /// OnPressY, so it must be assigned before either runs.
    /// </summary>
    CompareType compareType;

    public static HumanShopBuyPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        // The panel starts hidden; Update returns early until Open activates it.
        gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Re-runs the full Open with the stored list and positions, which also refreshes the gold
        // display after a purchase and re-reads the town rate.
        Open(itemIdList, cursorIndex, pageIndex);
    }
    public void Open(List<string> itemIdList, int cursorIndex = 0, int pageIndex = 0)
    {
        consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        this.itemIdList = itemIdList;

        // Claiming menu focus here is what lets Update accept input, since Update returns whenever
        // IsUIEnable reports false for this panel.
        MenuPanel.GetInstance().activeUI = gameObject;

        RefreshMoney();

        // Activation comes before RefreshPage so that the cursor rendering inside it sees the
        // panel as enabled.
        gameObject.SetActive(true);

        RefreshPage();
        RefreshTalk();
    }

    private void RefreshTalk(string text = null)
    {
        // Null or empty text falls back to the default greeting, which is what RefreshCursor uses
        // on every redraw.
        if (string.IsNullOrEmpty(text))
        {
            text = "：买点什么？";
        }

        // Callers that want a custom message must call this after RefreshCursor, because
        // RefreshCursor resets the text to the default.
        transform.Find("Bottom").Find("Content").GetChild(0).GetComponent<Text>().text = text;
    }

    /**
      * 通过页码获取这一页的数据
      */
    internal (List<string>, int) GetItemByTypesByPage(int pageNum, int pageCount)
    {
        // Slices one page and counts the pages: for 16 items and pageCount 7, page 2 starts at 14,
        // ends at min(16, 21) = 16 and yields two ids, and pageMax is ceil(16 / 7) = 3. A page
        // past the end yields an empty list.
        int startItemIndex = pageNum * pageCount;
        int max_len = Mathf.Min(itemIdList.Count, (pageNum + 1) * pageCount);
        List<string> newItemIdList = new List<string>();
        for (int i = startItemIndex; i < max_len; i++)
        {
            newItemIdList.Add(itemIdList[i]);
        }
        int pageMax = (int)Math.Ceiling((float)itemIdList.Count / (float)pageCount);
        return (newItemIdList, pageMax);
    }
    private void RefreshPage()
    {
        (List<string>, int) pageRes = (null, 0);
        // Seven is the number of row objects under Main; the same constant bounds the loops here
        // and in RefreshCursor.
        pageRes = GetItemByTypesByPage(pageIndex, 7);

        pageList = pageRes.Item1;
        pageMax = pageRes.Item2;

        // A stored page index that no longer exists, for example after the list shrank, is reset
        // to the first page and re-sliced.
        if (pageIndex >= pageRes.Item2)
        {
            pageIndex = 0;
            pageRes = GetItemByTypesByPage(pageIndex, 7);

            pageList = pageRes.Item1;
            pageMax = pageRes.Item2;
        }

        curPageMaxCount = pageRes.Item1.Count;
        for (int i = 0; i < 7; i++)
        {
            // Row objects start at child 1 of Main; within a row, child 0 is the icon, child 1 the
            // highlight, child 2 the name and child 3 the price.
            var item = transform.Find("Main").GetChild(i + 1);
            item.GetChild(1).gameObject.SetActive(false);

            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                // Rows beyond the page's item count are hidden rather than cleared, so stale text
                // stays on hidden rows.
                RenderListItem(item, pageRes, i);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        // Keeps the cursor on a real row when moving to a shorter page: cursor 5 on a page of 2
        // items becomes 1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }

        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text =
            StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());

        RefreshCursor();
    }

    private void RefreshCursor()
    {
        // Each cursor move resets the shopkeeper line to the default prompt.
        RefreshTalk();
        for (int i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").GetChild(i + 1);
            item.GetChild(2).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                // When the panel holds focus the row gets the highlight and the right-side details
                // are rendered; when another panel has focus the row is only tinted red and
                // details are left as they were.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    item.GetChild(1).gameObject.SetActive(true);
                    item.GetChild(2).GetComponent<Text>().color = Color.white;

                    RenderForCurItem();
                }
                else
                {
                    item.GetChild(1).gameObject.SetActive(false);
                    item.GetChild(2).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                item.GetChild(1).gameObject.SetActive(false);
            }
        }
    }

    /**
      * 渲染当前所选道具（右边的道具栏）
      */
    private void RenderForCurItem()
    {
        string curId = null;
        ItemData curItemData = null;
        // With an empty page no item is chosen, so the detail area and comparison are just cleared
        // below.
        if (pageList.Count > 0)
        {
            curId = pageList[cursorIndex];
            curItemData = DataUtil.itemDataDic[curId];
        }

        var rightTrans = transform.Find("Right");
        // Every detail cell is hidden first so that cells used by a previous item type do not leak
        // into a type that fills fewer cells.
        foreach (Transform item in rightTrans)
        {
            item.GetChild(0).gameObject.SetActive(false);
            item.GetChild(1).gameObject.SetActive(false);
        }

        var compareTrans = transform.Find("Bottom").Find("Compare");
        compareTrans.gameObject.SetActive(false);
        var tip2Trans = transform.Find("Bottom").Find("Tip2");
        tip2Trans.gameObject.SetActive(false);

        // Reset per render so that OnPressY only cycles weapon slots while a weapon is
        // highlighted.
        compareType = CompareType.None;
        if (curItemData != null)
        {
            if (curItemData.itemType == ItemType.HumanRecover ||
                curItemData.itemType == ItemType.HumanTool ||
                curItemData.itemType == ItemType.HumanBattle ||
                curItemData.itemType == ItemType.HumanNormal)
            {
                RenderRightNormal(rightTrans, curItemData);
            }
            else if (curItemData.itemType == ItemType.HumanWeapon)
            {
                compareType = CompareType.HumanWeapon;
                RenderRightHumanWeapon(rightTrans, curItemData);
                RenderCompareHuman(compareTrans, curItemData);
                // The extra tip is shown only for weapons, the one case where the Y button changes
                // the compared slot.
                tip2Trans.gameObject.SetActive(true);
            }
            else if (curItemData.itemType == ItemType.HumanHelmet ||
                curItemData.itemType == ItemType.HumanArmor ||
                curItemData.itemType == ItemType.HumanCloth ||
                curItemData.itemType == ItemType.HumanGlove ||
                curItemData.itemType == ItemType.HumanShoe ||
                curItemData.itemType == ItemType.HumanJewelry)
            {
                compareType = CompareType.HumanFangju;
                RenderRightHumanFangju(rightTrans, curItemData);
                RenderCompareHuman(compareTrans, curItemData);
            }
        }
    }

    private void OnPressEnter()
    {
        string id = null;
        // Nothing to buy on an empty page.
        if (pageList.Count == 0)
        {
            return;
        }

        id = pageList[cursorIndex];
        ItemData itemData = DataUtil.itemDataDic[id];
        int gold = itemData.GetBuyGold(consumeRate);
        // Checks the price of a single unit; the quantity path checks the total again when the
        // quantity is confirmed.
        if (SaveManager.GetSavePlayer().gold < gold)
        {
            RefreshTalk("钱不够...");
            return;
        }

        if (itemData.itemType == ItemType.HumanRecover ||
            itemData.itemType == ItemType.HumanBattle ||
            itemData.itemType == ItemType.HumanTool||
            itemData.itemType == ItemType.HumanNormal)
        {
            // Integer division gives the largest affordable quantity: 1000 gold at 300 each allows
            // 3.
            int maxNum = SaveManager.GetSavePlayer().gold / gold;
            SelectNumPanel.GetInstance().Open(StringUtil.GetNameById(id), gold, maxNum, SelectOne);
            // Redraws the cursor after the quantity panel has opened so the row reflects that this
            // panel no longer has focus.
            RefreshCursor();

            void SelectOne(bool isOk, int okNum)
            {
                if (isOk)
                {
                    int totalGold = gold * okNum;
                    // The total is re-checked against current gold; if it fails nothing is added
                    // or deducted but the success message is still shown.
                    if (SaveManager.GetSavePlayer().gold >= totalGold)
                    {
                        ItemUtil.AddItemInstanceToPlayer(new ItemInstance(id, okNum));
                        SaveManager.GetSavePlayer().gold = SaveManager.GetSavePlayer().gold - totalGold;
                    }
                    // 刷新页面
                    ReOpen();
                    RefreshTalk("：交易成功！\n再买点什么吗？");
                }
                else
                {
                    ReOpen();
                    RefreshTalk("：哦豁！\n不买点什么吗？");
                }
            }
        }
        else if (
            itemData.itemType == ItemType.HumanHelmet ||
                itemData.itemType == ItemType.HumanArmor ||
                itemData.itemType == ItemType.HumanCloth ||
                itemData.itemType == ItemType.HumanGlove ||
                itemData.itemType == ItemType.HumanShoe ||
                itemData.itemType == ItemType.HumanJewelry ||
                itemData.itemType == ItemType.HumanWeapon
        )
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            // Only party members whose profession meets the item's requirement get an equip
            // option.
            foreach (var actorStat in SaveManager.GetSavePlayer().actors)
            {
                ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
                if (itemData.IsPropMeet(actorConfig.prof))
                {
                    choiceList.Add(new ChoiceItem(SaveManager.GetSavePlayer().nameDic[actorStat.id], delegate ()
                    {
                        // Gold is taken before the asynchronous grant and is refunded in the
                        // failure callback, so a failed grant leaves the balance unchanged.
                        SaveManager.GetSavePlayer().gold = SaveManager.GetSavePlayer().gold - itemData.GetBuyGold(consumeRate);
                        int equipIndex = 0;
                        if (itemData.itemType == ItemType.HumanWeapon)
                        {
                            // Weapons go into the slot chosen with the Y button; other equipment
                            // goes into the slot derived from its item type.
                            equipIndex = weaponIndex;
                        }
                        else
                        {
                            equipIndex = DataUtil.GetEquipFangjuIndex(itemData.itemType);
                        }
                        // 云端生成装备实例 id，再挂到角色装备栏；重开页面在授发成功回调里执行
                        ItemUtil.GrantEquipment("shop", new ItemInstance(itemData.id, 1),
                            delegate (List<ItemInstance> granted)
                            {
                                // An item already in the target slot is moved to the bag as a
                                // single unit before the new one replaces it.
                                if (actorStat.equiped[equipIndex] != null)
                                {
                                    ItemInstance oldItem = actorStat.equiped[equipIndex];
                                    oldItem.num = 1;
                                    ItemUtil.AddItemInstanceToPlayer(oldItem);
                                }
                                // Only the first granted instance is equipped; the instance id
                                // comes from the grant, not from the locally built ItemInstance.
                                ItemInstance instance = granted[0];
                                actorStat.equiped[equipIndex] = instance;
                                SaveManager.GetSavePlayer().OnTujianItem(instance);

                                ChoicePanel.GetInstance().Close();
                                ReOpen();
                                RefreshTalk("：交易成功！\n再买点什么吗？");
                            },
                            delegate ()
                            {
                                SaveManager.GetSavePlayer().gold = SaveManager.GetSavePlayer().gold + itemData.GetBuyGold(consumeRate);
                                ChoicePanel.GetInstance().Close();
                                ReOpen();
                                TorsaVia.HotfixBridge.Tip("网络异常，未能取得装备，请稍后再试");
                            });
                    }));
                }
            }
            // The bag option is always offered, even when no party member can use the item.
            choiceList.Add(new ChoiceItem("放包裹", delegate ()
            {
                SaveManager.GetSavePlayer().gold = SaveManager.GetSavePlayer().gold - itemData.GetBuyGold(consumeRate);
                // 云端生成装备实例 id，再放入包裹；重开页面在授发成功回调里执行
                ItemUtil.GrantEquipment("shop", new ItemInstance(itemData.id, 1),
                    delegate (List<ItemInstance> granted)
                    {
                        // Every granted instance goes into the bag.
                        foreach (var itemInstance in granted)
                        {
                            ItemUtil.AddItemInstanceToPlayer(itemInstance);
                        }

                        ChoicePanel.GetInstance().Close();
                        ReOpen();
                        RefreshTalk("：交易成功！\n再买点什么吗？");
                    },
                    delegate ()
                    {
                        SaveManager.GetSavePlayer().gold = SaveManager.GetSavePlayer().gold + itemData.GetBuyGold(consumeRate);
                        ChoicePanel.GetInstance().Close();
                        ReOpen();
                        TorsaVia.HotfixBridge.Tip("网络异常，未能取得装备，请稍后再试");
                    });
            }));
            // Cancelling only closes the choice panel and redraws; no gold has been taken on this
            // path.
            choiceList.Add(new ChoiceItem("算了", delegate ()
            {
                ChoicePanel.GetInstance().Close();
                ReOpen();
                RefreshTalk("：哦豁！\n不买点什么吗？");
            }));

            ChoicePanel.GetInstance().Open(choiceList);
            // Focus is cleared while the choice panel is open so that this panel's Update stops
            // reading input; each choice's ReOpen gives focus back.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            // Set after RefreshCursor, which would otherwise overwrite it with the default prompt.
            RefreshTalk(":要直接装备，\n还是放包裹？");
        }
    }


    void RenderCompareHuman(Transform compareTrans, ItemData itemData)
    {
        compareTrans.gameObject.SetActive(true);
        // The comparison area has four actor slots; any beyond the party size are hidden.
        for (int i = 0; i < 4; i++)
        {
            var item = compareTrans.GetChild(i);
            if (i < SaveManager.GetSavePlayer().actors.Count)
            {
                item.gameObject.SetActive(true);
                var actorStat = SaveManager.GetSavePlayer().actors[i];
                var actorConfig = DataUtil.actorConfigDic[actorStat.id];
                item.GetChild(0).GetComponent<Image>().sprite = actorConfig.spriteArrDown[0];
                // Re-enabled on every render because RenderIconByValue hides this icon when the
                // values are equal.
                item.GetChild(1).gameObject.SetActive(true);

                ItemInstance equipedItem = null;
                if (compareType == CompareType.HumanWeapon)
                {
                    // Uses compareType rather than the item type to pick the slot, so it relies on
                    // RenderForCurItem having set it just before.
                    equipedItem = actorStat.equiped[weaponIndex];
                }
                else if (compareType == CompareType.HumanFangju)
                {
                    equipedItem = actorStat.equiped[DataUtil.GetEquipFangjuIndex(itemData.itemType)];
                }
                ItemData equipedItemData = null;
                // An empty slot or an empty id counts as nothing equipped, which compares as value
                // 0.
                if (equipedItem != null && !string.IsNullOrEmpty(equipedItem.id))
                {
                    equipedItemData = DataUtil.itemDataDic[equipedItem.id];
                }

                bool isPropMeetCur = itemData.IsPropMeet(actorConfig.prof);
                // The same item already being equipped takes priority over the profession check
                // and the value comparison.
                if (equipedItemData != null && equipedItemData.id.Equals(itemData.id))
                {
                    //当前选中的和已装备的是一样的
                    item.GetChild(1).GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("compare_3");
                    item.GetChild(2).GetComponent<Text>().text = "已装备";
                }
                else if (!isPropMeetCur)
                {
                    item.GetChild(1).GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("compare_4");
                }
                else
                {
                    int valueEquiped = equipedItemData == null ? 0 : equipedItemData.value;
                    int valueNew = itemData.value;
                    RenderIconByValue(valueEquiped, valueNew, item.GetChild(1));
                }

                if (isPropMeetCur)
                {
                    int curValue1 = equipedItemData == null ? 0 : equipedItemData.value;
                    // The label shows only the size of the difference; the icon carries the
                    // direction. With 12 equipped and 20 offered it reads attack 8, and with
                    // nothing equipped it shows the full value.
                    int value = (int)Math.Abs(itemData.value - curValue1);
                    if (value == 0)
                    {
                        item.GetChild(2).gameObject.SetActive(false);
                    }
                    else
                    {
                        item.GetChild(2).gameObject.SetActive(true);
                        if (compareType == CompareType.HumanWeapon)
                        {
                            item.GetChild(2).GetComponent<Text>().text = "攻" + value;
                        }
                        else if (compareType == CompareType.HumanFangju)
                        {
                            item.GetChild(2).GetComponent<Text>().text = "防" + value;
                        }
                    }
                }
                else
                {
                    item.GetChild(2).gameObject.SetActive(false);
                }
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    void RenderIconByValue(int valueEquiped, int valueNew, Transform parentTrans)
    {
        // Higher, lower and equal map to the up icon, the down icon and a hidden icon.
        if (valueNew > valueEquiped)
        {
            parentTrans.GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("compare_1");
        }
        else if (valueNew < valueEquiped)
        {
            parentTrans.GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("compare_2");
        }
        else
        {
            parentTrans.gameObject.SetActive(false);
        }
    }

    void RenderRightHumanFangju(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "持有";
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
        // The owned count comes from the save, so it reflects purchases once ReOpen redraws the
        // panel.
        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = SaveManager.GetSavePlayer().GetHumanItemsHaveCount(itemData.id).ToString();
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "防";
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = itemData.value.ToString();
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = "速";
        parentTrans.GetChild(2).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = itemData.speed.ToString();
    }

    void RenderRightHumanWeapon(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "持有";
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = SaveManager.GetSavePlayer().GetHumanItemsHaveCount(itemData.id).ToString();
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "攻";
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = itemData.value.ToString();
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        // Weapons fill five detail rows: owned count, attack, distance type, range with hit count,
        // and attack property.
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = StringUtil.GetDistanceTypeText(itemData.weaponDistanceType);
        parentTrans.GetChild(3).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes);
        parentTrans.GetChild(4).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = StringUtil.GetAttackProperty(itemData.attackProperty);
    }

    void RenderRightNormal(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "持有";
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);

        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = SaveManager.GetSavePlayer().GetHumanItemsHaveCount(itemData.id).ToString();
    }

    void Update()
    {
        // Input is read only while the panel is active and holds menu focus.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // Opens the detail view for the highlighted item; focus is released first, so this
            // panel ignores input until it is given back.
            if (cursorIndex >= 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();

                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(new ItemInstance(pageList[cursorIndex], 1), ItemDetailPanelOpenType.HumanShopBuyPanel);
            }
            return;
        }

        //Enter
        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.yBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressY();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Up and down wrap within the current page: pressing up at row 0 on a page of 5 goes
            // to row 4.
            if (cursorIndex < 0)
            {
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
            // Left and right wrap across pages, and RefreshPage then clamps the cursor to the new
            // page's length.
            if (pageIndex < 0)
            {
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

    private void OnPressY()
    {
        if (compareType == CompareType.HumanWeapon)
        {
            weaponIndex++;
            // Cycles the compared weapon slot through 0, 1 and 2 and re-renders so the comparison
            // reflects the new slot.
            if (weaponIndex >= 3)
            {
                weaponIndex = 0;
            }
            RenderForCurItem();
        }
    }

    private void RenderListItem(Transform item, (List<string>, int) pageRes, int i)
    {
        // The index check repeats RefreshPage's guard so the method cannot read past the page.
        if (i < pageRes.Item1.Count)
        {
            string id = pageRes.Item1[i];
            ItemData itemData = DataUtil.itemDataDic[id];
            item.GetChild(2).GetComponent<Text>().text = StringUtil.GetNameById(id);
            // The shown price uses the same town rate as the purchase, so the listed and charged
            // amounts match.
            item.GetChild(3).GetComponent<Text>().text = itemData.GetBuyGold(consumeRate) + "G";
            item.GetChild(0).GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon(StringUtil.GetIconIdByItemType(itemData.itemType));
        }
    }

    void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold + "";
    }

    public void Close()
    {
        // Unpauses the game, undoing the pause set in Open.
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
    }
}
