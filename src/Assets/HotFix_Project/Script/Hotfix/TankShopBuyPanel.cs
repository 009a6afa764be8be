/*
 * Runs a paged shop menu where the player buys tank equipment and picks which owned tank receives
 * it. Open stores the stock list, pauses the game, claims menu focus and gathers the player's
 * tanks. RefreshPage then slices out a seven-row page, and RefreshCursor draws the detail and
 * comparison panels for the highlighted item. Update reads one controller button per frame to move
 * the cursor, change page, open item details, cycle the compared weapon slot or start a purchase.
 * A purchase takes the gold at once and hands the item to ItemUtil.GrantEquipment; the
 * purchasePending flag blocks a second purchase until the success or failure callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TankShopBuyPanel : MonoBehaviour
{
    /// <summary>
    /// Item ids on the current page, refilled by RefreshPage; cursorIndex indexes into this list.
    /// </summary>
    List<string> pageList = new List<string>();
    /// <summary>
    /// Full stock passed to Open; ReOpen reuses it so the same stock is shown again after a choice
    /// dialog closes.
    /// </summary>
    List<string> itemIdList = new List<string>();
    /// <summary>
    /// Tanks that can receive a purchase, rebuilt on every Open. Their order sets which of the four
    /// comparison slots each tank fills.
    /// </summary>
    List<TankStat> tankStats = new List<TankStat>();

    private static TankShopBuyPanel instance;
    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// Row within the current page, not an index into the whole stock. It becomes -1 when the page
    /// has no rows.
    /// </summary>
    int cursorIndex;
    int pageIndex;
    /// <summary>
    /// Number of rows actually shown on the current page (0–7); the up and down keys wrap the
    /// cursor within this count.
    /// </summary>
    int curPageMaxCount;
    /// <summary>
    /// Total page count from GetItemByTypesByPage; the left and right keys wrap pageIndex within
    /// it.
    /// </summary>
    int pageMax;
    /// <summary>
    /// Weapon slot (0–4) compared against when a weapon is highlighted, cycled by OnPressY; it
    /// keeps its value across opens.
    /// </summary>
    int weaponIndex;
    /// <summary>
    /// Set by RenderForCurItem before the comparison renderers run, because RenderCompareTank and
    /// RenderTankItemStat both branch on it.
    /// </summary>
    CompareType compareType;
    /// <summary>
    /// Town price multiplier given to GetBuyGold both for the listed price and for the price
    /// charged, so the two always match.
    /// </summary>
    float consumeRate = 1;
    /// <summary>
    /// True from the moment gold is taken until GrantEquipment calls back. While it is true, both
    /// the A button and every tank choice do nothing.
    /// </summary>
    bool purchasePending;

    public static TankShopBuyPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // Singleton reference used by GetInstance; the panel hides itself straight away and is
        // only shown through Open.
        instance = this;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores the last stock, cursor row and page. Because it goes through Open, money, tank list
    /// and price multiplier are read again, so results of a purchase show up.
    /// </summary>
    public void ReOpen()
    {
        Open(itemIdList, cursorIndex, pageIndex);
    }
    /// <summary>
    /// The order matters: the state fields and tankStats must be set before RefreshPage, which
    /// reads them and then draws the cursor and detail panels.
    /// </summary>
    public void Open(List<string> itemIdList, int cursorIndex = 0, int pageIndex = 0)
    {
        consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();

        // Pauses the game while shopping; Close undoes this.
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        this.itemIdList = itemIdList;
        // Gives this panel input focus; Update and RefreshCursor check it through
        // MenuPanel.IsUIEnable.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshMoney();
        tankStats = new List<TankStat>();
        // Only party members who have a tank id get a tank entry.
        foreach (var actorStat in SaveManager.GetSavePlayer().actors)
        {
            if (!string.IsNullOrEmpty(actorStat.tankId))
            {
                tankStats.Add(SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId));
            }
        }
        //如果有牵引战车，需要加到list中
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            tankStats.Add(SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId));
        }
        // The object is activated before rendering so the child lookups in RefreshPage work on a
        // live hierarchy.
        gameObject.SetActive(true);
        RefreshPage();
        // Resets the shopkeeper line to the default prompt; callers that want another message must
        // set it after Open returns.
        RefreshTalk();
    }

    /// <summary>
    /// Writes the shopkeeper's dialogue line; a null or empty text falls back to the default "what
    /// will you buy" prompt.
    /// </summary>
    void RefreshTalk(string text = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            text = "：买点什么？";
        }
        transform.Find("Bottom").Find("Content").GetChild(0).GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Returns the ids for one page and the page count. For example, with 16 items and pageCount 7,
    /// page 2 gives start 14 and end min(16, 21) = 16, so two ids, and a total of ceil(16 / 7) = 3
    /// pages. An empty stock gives 0 pages.
    /// </summary>
    internal (List<string> pageResult, int pageTotalCount) GetItemByTypesByPage(int pageNum, int pageCount)
    {
        var start = pageNum * pageCount;
        var end = Mathf.Min(itemIdList.Count, (pageNum + 1) * pageCount);
        var pageResult = new List<string>();
        for (var i = start; i < end; i++)
        {
            pageResult.Add(itemIdList[i]);
        }
        var pageTotalCount = (int)Math.Ceiling((float)itemIdList.Count / pageCount);
        return (pageResult, pageTotalCount);
    }
    private void RefreshPage()
    {
        (List<string> pageList, int pageMax) pageRes = (null, 0);
        // Seven rows fit on a page. This matches the seven row objects the loop below fills.
        pageRes = GetItemByTypesByPage(pageIndex, 7);
        pageList = pageRes.pageList;
        pageMax = pageRes.pageMax;
        // A stored page index can be past the end, for example after ReOpen with a shorter list,
        // so it falls back to page 0 and the page is fetched again. With an empty stock pageMax is
        // 0, so this also resets to page 0.
        if (pageIndex >= pageRes.pageMax)
        {
            pageIndex = 0;
            pageRes = GetItemByTypesByPage(pageIndex, 7);
            pageList = pageRes.pageList;
            pageMax = pageRes.pageMax;
        }

        curPageMaxCount = pageRes.pageList.Count;
        for (int i = 0; i < 7; i++)
        {
            // Rows are children 1–7 of Main. In each row, child 0 is the icon, child 1 the cursor
            // marker, child 2 the name and child 3 the price.
            var item = transform.Find("Main").GetChild(i + 1);
            // Every marker is hidden here; RefreshCursor shows only the selected one.
            item.GetChild(1).gameObject.SetActive(false);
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
        // Moves the cursor onto the last real row when the new page is shorter. For example, row 6
        // on a page of 2 becomes row 1; an empty page gives -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage(((pageIndex + 1).ToString() + "/" + pageMax.ToString()));
        //光标
        RefreshCursor();
    }
    /// <summary>
    /// Marks the cursor row. While this panel has focus it shows the marker and redraws the detail
    /// panels. While another dialog has focus, the marker is hidden and the name turns red, so the
    /// chosen item stays visible behind the dialog.
    /// </summary>
    void RefreshCursor()
    {
        // Resets dialogue to the default prompt on every cursor move, clearing messages such as
        // the not-enough-money line.
        RefreshTalk();
        for (int i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").GetChild(i + 1);
            item.GetChild(2).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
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

    /// <summary>
    /// Redraws the right-hand stat panel and the bottom comparison area for the highlighted item.
    /// With an empty page it clears the right panel and leaves compareType as None without drawing
    /// any item.
    /// </summary>
    private void RenderForCurItem()
    {
        string itemId = null;
        ItemData itemData = null;
        if (pageList.Count > 0)
        {
            itemId = pageList[cursorIndex];
            itemData = DataUtil.itemDataDic[itemId];
        }
        var rightTrans = transform.Find("Right");
        // Each right-panel row has a label (child 0) and a value (child 1). Both are hidden first
        // so the type-specific renderer only turns on the cells it fills.
        foreach (Transform child in rightTrans)
        {
            child.GetChild(0).gameObject.SetActive(false);
            child.GetChild(1).gameObject.SetActive(false);
        }

        var compareTrans = transform.Find("Bottom").Find("Compare");
        compareTrans.gameObject.SetActive(true);
        var tip2Trans = transform.Find("Bottom").Find("Tip2");
        // The Tip2 hint is hidden by default and shown only for weapons, where Y changes the
        // compared slot.
        tip2Trans.gameObject.SetActive(false);
        // Reset before the type dispatch. Armor, tools and any type not listed keep None, and that
        // makes RenderTankItemStat show cargo counts instead of a comparison.
        compareType = CompareType.None;
        if (itemData != null)
        {
            if (itemData.itemType == ItemType.TankArmor)
            {
                RenderRightArmor(rightTrans, itemData);
            }
            else if (itemData.itemType == ItemType.TankTool)
            {
                RenderRightTool(rightTrans, itemData);
            }
            else if (itemData.itemType == ItemType.TankMain || itemData.itemType == ItemType.TankSecond || itemData.itemType == ItemType.TankSpecial)
            {
                compareType = CompareType.TankWeapon;
                RenderRightWeapon(rightTrans, itemData);
                RenderCompareTank(compareTrans, itemData);
                tip2Trans.gameObject.SetActive(true);
            }
            else if (itemData.itemType == ItemType.TankComputer)
            {
                compareType = CompareType.TankComputer;
                RenderRightComputer(rightTrans, itemData);
                RenderCompareTank(compareTrans, itemData);
            }
            else if (itemData.itemType == ItemType.TankEngine)
            {
                compareType = CompareType.TankEngine;
                RenderRightEngine(rightTrans, itemData);
                RenderCompareTank(compareTrans, itemData);
            }
            // Called for every item type, but it returns early unless compareType is still None.
            RenderTankItemStat(compareTrans);
        }





    }

    /// <summary>
    /// Fills the engine rows: row 1 holds the capacity label and row 2 its tonnage value, then
    /// defense, a fixed "no trait" line and weight. Rows 2 and 5 labels stay hidden.
    /// </summary>
    private void RenderRightEngine(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "引擎";
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "承载";
        parentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = itemData.value.ToString("0.00") + "t";
        parentTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = "防";
        parentTrans.GetChild(3).GetChild(1).GetComponent<Text>().text = (itemData.def.ToString() ?? "");
        parentTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = "无特性";
        parentTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = "重";
        parentTrans.GetChild(6).GetChild(1).GetComponent<Text>().text = itemData.weight.ToString("0.00") + "t";
    }

    /// <summary>
    /// Fills the computer rows: hit, evasion and defense, the computer affix name, a "no trait"
    /// line and weight.
    /// </summary>
    private void RenderRightComputer(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(5).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "C装置";
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "命中";
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = itemData.hit.ToString() ?? "";
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = "回避";
        parentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = itemData.miss.ToString() ?? "";
        parentTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = "防";
        parentTrans.GetChild(3).GetChild(1).GetComponent<Text>().text = (itemData.def.ToString() ?? "");
        parentTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = (itemData.GetComputerAffixName());
        parentTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = "无特性";
        parentTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = "重";
        parentTrans.GetChild(6).GetChild(1).GetComponent<Text>().text = itemData.weight.ToString("0.00") + "t";
    }

    /// <summary>
    /// Fills all seven weapon rows: slot kind and attack property, attack value, distance type,
    /// range text, defense, magazine size and weight.
    /// </summary>
    private void RenderRightWeapon(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(5).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(5).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(6).GetChild(1).gameObject.SetActive(true);

        // Main cannon is the default label; the switch only covers the three weapon types
        // RenderForCurItem sends here.
        var itemTypeText = "主炮";
        switch (itemData.itemType)
        {
            case ItemType.TankMain:
                itemTypeText = "主炮";
                break;
            case ItemType.TankSecond:
                itemTypeText = "副炮";
                break;
            case ItemType.TankSpecial:
                itemTypeText = "S-E";
                break;
        }
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = itemTypeText;
        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = StringUtil.GetAttackProperty(itemData.attackProperty);
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = ("攻");
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = itemData.value.ToString() ?? "";
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = StringUtil.GetDistanceTypeText(itemData.weaponDistanceType);
        parentTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes);
        parentTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = "防";
        parentTrans.GetChild(4).GetChild(1).GetComponent<Text>().text = (itemData.def.ToString() ?? "");
        parentTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = "弹仓";
        var ammoNumText = "";
        // A negative ammo count is shown as infinity instead of a number.
        if (itemData.ammoNum < 0)
        {
            ammoNumText = "∞";
        }
        else
        {
            ammoNumText = (itemData.ammoNum.ToString() ?? "");
        }
        parentTrans.GetChild(5).GetChild(1).GetComponent<Text>().text = ammoNumText;
        parentTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = "重";
        parentTrans.GetChild(6).GetChild(1).GetComponent<Text>().text = itemData.weight.ToString("0.00") + "t";
    }

    /// <summary>
    /// Tools only get a title line; no stats are shown.
    /// </summary>
    private void RenderRightTool(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "车用道具";
    }

    /// <summary>
    /// Starts a purchase for the highlighted item. It checks gold, then opens a ChoicePanel listing
    /// each tank with a free cargo slot plus a cancel entry. Gold is only taken when a tank is
    /// chosen.
    /// </summary>
    void OnPressEnter()
    {
        if (purchasePending)
        {
            return;
        }
        // Nothing to buy on an empty page; this also keeps pageList[cursorIndex] from reading
        // index -1.
        if (pageList.Count == 0)
        {
            return;
        }
        var itemId = pageList[cursorIndex];
        var itemData = DataUtil.itemDataDic[itemId];
        var gold = itemData.GetBuyGold(consumeRate);

        // A failed gold check only changes the dialogue; no dialog opens.
        if (SaveManager.GetSavePlayer().gold < gold)
        {
            RefreshTalk("钱不够...");
            return;
        }

        var list = new List<ChoiceItem>();
        foreach (var tankStat in tankStats)
        {
            // Tanks whose item count has reached itemMax are left out. If no tank has room, the
            // list holds only the cancel entry.
            if (tankStat.items.Count < tankStat.itemMax)
            {
                list.Add(new ChoiceItem(StringUtil.GetTankName(tankStat.id), () =>
                {
                    // Both checks run again when the choice is made, because another purchase may
                    // have started or gold may have changed since the list was built.
                    if (purchasePending)
                    {
                        return;
                    }
                    if (SaveManager.GetSavePlayer().gold < gold)
                    {
                        return;
                    }
                    purchasePending = true;
                    // Gold is taken before the asynchronous grant, and onSoldOut gives it back if
                    // the grant fails. This keeps the player from spending the same gold twice
                    // while the request is in flight.
                    SaveManager.GetSavePlayer().gold -= gold;
                    void onSoldOut()
                    {
                        purchasePending = false;
                        SaveManager.GetSavePlayer().gold += gold;
                        ChoicePanel.GetInstance().Close();
                        // ReOpen rebuilds the panel so the refunded gold shows; the tip explains
                        // the failure.
                        ReOpen();
                        TorsaVia.HotfixBridge.Tip("网络异常，未能取得装备，请稍后再试");
                    }
                    // One copy of the item is requested. Each granted instance is added to the
                    // chosen tank, which the lambda captured from this foreach iteration, and is
                    // also recorded through OnTujianItem.
                    ItemUtil.GrantEquipment("shop", new ItemInstance(itemData.id, 1, false, 0), (granted) =>
                    {
                        purchasePending = false;
                        foreach (var instance in granted)
                        {
                            tankStat.items.Add((ItemInstance)instance);
                            SaveManager.GetSavePlayer().OnTujianItem((ItemInstance)instance);
                        }
                        ChoicePanel.GetInstance().Close();
                        ReOpen();
                        // Set after ReOpen, because ReOpen resets the dialogue to the default
                        // prompt.
                        RefreshTalk("：交易成功！\n再买点什么吗？");
                    }, onSoldOut);
                }));

            }
        }
        list.Add(new ChoiceItem("算了", () =>
        {
            ChoicePanel.GetInstance().Close();
            ReOpen();
            // Closing the dialog without buying only restores the panel; no gold has changed.
            RefreshTalk("：哦豁！\n不买点什么吗？");
        }));

        // The dialog opens with its cursor on the first entry.
        ChoicePanel.GetInstance().Open(list, 0);
        // Dropping focus stops Update from reading input while the dialog is open. RefreshCursor
        // then draws the selected row in red, and the question is set last so RefreshCursor's
        // default prompt does not replace it.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        RefreshTalk(":放哪辆战车上？");
    }

    /// <summary>
    /// For items with no equipment comparison, shows up to four tanks in the comparison slots with
    /// their cargo usage, such as "货3/8". The comparison icon (child 1) is hidden.
    /// </summary>
    private void RenderTankItemStat(Transform compareTrans)
    {
        if (compareType != CompareType.None)
        {
            return;
        }
        for (int i = 0; i < 4; i++)
        {
            var child = compareTrans.GetChild(i);
            if (i < tankStats.Count)
            {
                child.gameObject.SetActive(true);
                var tankStat = tankStats[i];
                // The tank picture is the first downward-facing sprite of the tank's dipanId
                // config.
                var tankConfig = DataUtil.tankConfigDic[tankStat.dipanId];
                child.GetChild(0).GetComponent<Image>().sprite = (tankConfig.spriteArrDown[0]);
                child.GetChild(1).gameObject.SetActive(false);
                child.GetChild(2).gameObject.SetActive(true);
                child.GetChild(2).GetComponent<Text>().text = (string.Format("货{0}/{1}", tankStat.items.Count, tankStat.itemMax));
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the four comparison slots, one per tank, with the tank picture, a verdict icon (child
    /// 1) and the new value when it differs (child 2). Empty positions are hidden so each tank
    /// keeps a fixed slot.
    /// </summary>
    private void RenderCompareTank(Transform compareTrans, ItemData itemData)
    {
        //对比界面的坦克是固定4个无论是否存在，这样是为了对比显示固定的位置，如果不存在的话是为空
        compareTrans.gameObject.SetActive(true);
        for (int i = 0; i < 4; i++)
        {
            var dpp = compareTrans.GetChild(i);
            if (i < tankStats.Count)
            {
                dpp.gameObject.SetActive(true);
                var tankStat = tankStats[i];
                var tankConfig = DataUtil.tankConfigDic[tankStat.dipanId];
                dpp.GetChild(0).GetComponent<Image>().sprite = (tankConfig.spriteArrDown[0]);
                // The verdict icon is turned on again for every tank, because RenderIconByValue
                // hides it when values tie.
                dpp.GetChild(1).gameObject.SetActive(true);

                ItemInstance itemEquiped = null;
                // Only weapons check slot type. Computers and engines always count as matching.
                var isHoleTypeMatch = true;
                if (compareType == CompareType.TankWeapon)
                {
                    // Weapons compare against the slot chosen by weaponIndex, and whether the slot
                    // type accepts this weapon type is checked too; computers and engines always
                    // use their first slot.
                    itemEquiped = tankStat.holes[weaponIndex];
                    isHoleTypeMatch = DataUtil.IsHoleTypeMatchWeaponType(tankStat.holeTypes[weaponIndex], itemData.itemType);
                }
                else if (compareType == CompareType.TankComputer)
                {
                    itemEquiped = tankStat.computer[0];
                }
                else if (compareType == CompareType.TankEngine)
                {
                    itemEquiped = tankStat.engine[0];
                }
                ItemData itemDataEquiped = null;
                if (itemEquiped != null && !string.IsNullOrEmpty(itemEquiped.id))
                {
                    itemDataEquiped = DataUtil.itemDataDic[itemEquiped.id];
                }
                // Icon priority: the same item already equipped gives compare_3, a slot that
                // cannot take it gives compare_4, and otherwise the values decide. An empty slot
                // counts as value 0.
                if (itemDataEquiped != null && itemDataEquiped.id.Equals(itemData.id))
                {
                    dpp.GetChild(1).GetComponent<Image>().sprite = (SpriteUtil.GetBattleIcon("compare_3"));
                }
                else if (!isHoleTypeMatch)
                {
                    dpp.GetChild(1).GetComponent<Image>().sprite = (SpriteUtil.GetBattleIcon("compare_4"));
                }
                else if (compareType == CompareType.TankWeapon)
                {
                    var vv1 = itemDataEquiped != null ? itemDataEquiped.value : 0;
                    var vv2 = itemData.value;
                    RenderIconByValue(vv1, vv2, dpp.GetChild(1));
                }
                else if (compareType == CompareType.TankComputer)
                {
                    // Computers are compared by defense; weapons and engines by value.
                    var vv1 = itemDataEquiped != null ? itemDataEquiped.def : 0;
                    var vv2 = itemData.def;
                    RenderIconByValue(vv1, vv2, dpp.GetChild(1));
                }
                else if (compareType == CompareType.TankEngine)
                {
                    var vv1 = itemDataEquiped != null ? itemDataEquiped.value : 0;
                    var vv2 = itemData.value;
                    RenderIconByValue(vv1, vv2, dpp.GetChild(1));
                }
                // Shows the new item's value only when it differs from the equipped one. For
                // example, an equipped attack of 120 against a new 150 gives the up icon and
                // "攻150"; equal values hide the text.
                if (isHoleTypeMatch)
                {
                    if (compareType == CompareType.TankWeapon)
                    {
                        var vv1 = itemDataEquiped != null ? itemDataEquiped.value : 0;
                        var vv2 = itemData.value;
                        if (Math.Abs(vv2 - vv1) == 0)
                        {
                            dpp.GetChild(2).gameObject.SetActive(false);
                        }
                        else
                        {
                            dpp.GetChild(2).gameObject.SetActive(true);
                            dpp.GetChild(2).GetComponent<Text>().text = (isHoleTypeMatch ? "攻" + vv2.ToString() : "");
                        }
                    }
                    else if (compareType == CompareType.TankComputer)
                    {
                        var vv1 = itemDataEquiped != null ? itemDataEquiped.def : 0;
                        var vv2 = itemData.def;
                        if (Math.Abs(vv2 - vv1) == 0)
                        {
                            dpp.GetChild(2).gameObject.SetActive(false);
                        }
                        else
                        {
                            dpp.GetChild(2).gameObject.SetActive(true);
                            dpp.GetChild(2).GetComponent<Text>().text = (isHoleTypeMatch ? "防" + vv2.ToString() : "");
                        }
                    }
                    else if (compareType == CompareType.TankEngine)
                    {
                        var vv1 = itemDataEquiped != null ? itemDataEquiped.value : 0;
                        var vv2 = itemData.value;
                        if (Math.Abs(vv2 - vv1) == 0)
                        {
                            dpp.GetChild(2).gameObject.SetActive(false);
                        }
                        else
                        {
                            dpp.GetChild(2).gameObject.SetActive(true);
                            dpp.GetChild(2).GetComponent<Text>().text = (isHoleTypeMatch ? vv2.ToString("0.00") + "t" : "");
                        }
                    }
                }
                else
                {
                    dpp.GetChild(2).gameObject.SetActive(false);
                }
            }
            else
            {
                dpp.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Chooses compare_1 when the new value is higher and compare_2 when it is lower. On a tie it
    /// deactivates the icon object, and RenderCompareTank turns it back on before the next draw.
    /// </summary>
    private void RenderIconByValue(int valueEquiped, int valueNew, Transform parentTrans)
    {
        if (valueNew > valueEquiped)
        {
            parentTrans.GetComponent<Image>().sprite = (SpriteUtil.GetBattleIcon("compare_1"));
        }
        else if (valueNew < valueEquiped)
        {
            parentTrans.GetComponent<Image>().sprite = (SpriteUtil.GetBattleIcon("compare_2"));
        }
        else
        {
            parentTrans.gameObject.SetActive(false);
        }
    }

    private void RenderRightHumanFangju(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "持有";
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = (SaveManager.GetSavePlayer().GetHumanItemsHaveCount(itemData.id).ToString() ?? "");
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "防";
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = (itemData.value.ToString() ?? "");
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = "速";
        parentTrans.GetChild(2).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = (itemData.speed.ToString() ?? "");
    }
    private void RenderRightHumanWeapon(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "持有";
        parentTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(1).GetComponent<Text>().text = (SaveManager.GetSavePlayer().GetHumanItemsHaveCount(itemData.id).ToString() ?? "");
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "攻";
        parentTrans.GetChild(1).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = (itemData.value.ToString() ?? "");
        parentTrans.GetChild(2).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = (StringUtil.GetDistanceTypeText(itemData.weaponDistanceType));
        parentTrans.GetChild(3).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = (StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes));
        parentTrans.GetChild(4).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = (StringUtil.GetAttackProperty(itemData.attackProperty));
    }
    /// <summary>
    /// Shows the armor pack title and its value in row 2 as the number of plates it supplies.
    /// </summary>
    private void RenderRightArmor(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(1).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(2).GetChild(1).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "装甲包";
        parentTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = "补给片数";
        parentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = itemData.value.ToString() ?? "";
    }

    /// <summary>
    /// Input runs only while the panel is visible and has focus. The else-if chain handles one
    /// button per frame, checked in the order X, A, Y, B, up, down, left, right.
    /// </summary>
    void Update()
    {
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
            // A cursor of -1 means the page is empty, so no detail panel opens.
            if (cursorIndex >= 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // Focus goes to ItemDetailPanel. The open type tells that panel which caller it
                // came from, which needs ReOpen or focus to come back here.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(new ItemInstance(pageList[cursorIndex], 1, false), ItemDetailPanelOpenType.TankShopBuyPanel);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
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
            // B closes the panel without restoring earlier focus; Close only unpauses and hides
            // it.
            Close();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Up and down wrap within the rows shown on this page. For example, going up from row
            // 0 on a five-row page lands on row 4.
            cursorIndex--;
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
            // Plays the arrow button animation; the page index wraps from the first page to the
            // last.
            this.pageleft.Active();
            pageIndex--;
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            // RefreshPage clamps the cursor if the new page has fewer rows.
            RefreshPage();

        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.pageright.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
    }

    /// <summary>
    /// Y only matters while a weapon is highlighted: it moves the compared slot through 0–4 and
    /// redraws the comparison.
    /// </summary>
    private void OnPressY()
    {
        if (compareType == CompareType.TankWeapon)
        {
            weaponIndex++;
            if (weaponIndex >= 5)
            {
                weaponIndex = 0;
            }
            RenderForCurItem();
        }
    }

    /// <summary>
    /// Fills one row's name, price in gold using the current consumeRate, and type icon. The guard
    /// repeats the caller's row-count check.
    /// </summary>
    private void RenderListItem(Transform item, (List<string> pageList, int pageMax) pageRes, int i)
    {
        if (i < pageRes.pageList.Count)
        {
            var itemStr = pageRes.pageList[i];
            var itemData = DataUtil.itemDataDic[itemStr];
            item.GetChild(2).GetComponent<Text>().text = StringUtil.GetNameById(itemStr);
            item.GetChild(3).GetComponent<Text>().text = itemData.GetBuyGold(consumeRate).ToString() + "G";
            item.GetChild(0).GetComponent<Image>().sprite = (SpriteUtil.GetBattleIcon(StringUtil.GetIconIdByItemType(itemData.itemType)));
        }
    }
    /// <summary>
    /// Shows the saved gold amount; it is only called from Open, so the display changes when the
    /// panel is reopened.
    /// </summary>
    void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = (SaveManager.GetSavePlayer().gold.ToString() ?? "");
    }
    /// <summary>
    /// Undoes the pause set by Open and asks GameManager to recompute tank movement limits, since
    /// the tanks' cargo may have changed.
    /// </summary>
    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        GameManager.GetInstance().UpdateTankMoveLimit();
        this.gameObject.SetActive(false);
    }
}
