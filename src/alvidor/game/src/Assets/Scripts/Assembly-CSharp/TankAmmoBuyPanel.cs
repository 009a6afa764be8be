/*
 * A shop panel where the player buys ammo items and loads them onto a tank. Open stores the item
 * id list, the town price rate and a TankStat for each eligible tank, pauses the game and takes
 * menu focus. RefreshPage then splits the ids into pages of seven, and RefreshCursor highlights
 * the selected row and fills the right and compare areas. Update reads joystick input only while
 * MenuPanel reports this panel enabled. OnPressEnter gives up focus and chains ChoicePanel and
 * SelectNumPanel, and every exit from those ends in ReOpen, which rebuilds the panel from the
 * saved list, cursor and page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TankAmmoBuyPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns null until Awake has run.
    /// </summary>
    private static TankAmmoBuyPanel instance;
    /// <summary>
    /// Ids on the current page, at most seven; RenderForCurItem, OnPressEnter and the X-button
    /// handler index it with cursorIndex.
    /// </summary>
    private List<string> pageList = new List<string>();
    public BtnAnim pageleft;
    public BtnAnim pageright;
    private int cursorIndex = 0;
    private int pageIndex = 0;
    /// <summary>
    /// Visible row count on the current page; it bounds cursor wrapping in Update and clamping in
    /// RefreshPage.
    /// </summary>
    private int curPageMaxCount = 0;
    /// <summary>
    /// Total page count from GetItemByTypesByPage, 0 when the id list is empty.
    /// </summary>
    private int pageMax = 0;
    /// <summary>
    /// RenderForCurItem resets this to None just before RenderTankItemStat, which draws only when
    /// it is None.
    /// </summary>
    private CompareType compareType = CompareType.None;
    private List<string> itemIdList = new List<string>();
    /// <summary>
    /// Tanks that can receive ammo, rebuilt on every Open; the compare area shows the first four.
    /// </summary>
    private List<TankStat> tankStats = new List<TankStat>();
    /// <summary>
    /// Town price multiplier captured at Open, so list prices and the purchase price use the same
    /// rate.
    /// </summary>
    private float consumeRate = 1f;

    public static TankAmmoBuyPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        base.gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Keeps the stored list, cursor and page so the player returns to the same row, while Open
        // re-reads the rate, tanks and gold so money and ammo counts are redrawn.
        Open(itemIdList, cursorIndex, pageIndex);
    }

    public void Open(List<string> itemIdList, int cursorIndex = 0, int pageIndex = 0)
    {
        consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();
        // Stays paused until Close clears the flag.
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        this.itemIdList = itemIdList;
        // With focus on this object IsUIEnable is true, so Update accepts input and RefreshCursor
        // draws the highlight marker.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshMoney();
        tankStats = new List<TankStat>();
        foreach (var item in SaveManager.GetSavePlayer().actors)
        {
            // Only actors with a tank id contribute a tank.
            if (!string.IsNullOrEmpty(item.tankId))
                tankStats.Add(SaveManager.GetSavePlayer().GetTankStatById(item.tankId));
        }
        // The qianyinTankId tank, when set, is appended after the actor tanks.
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            tankStats.Add(SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId));
        }
        gameObject.SetActive(true);
        RefreshPage();
        RefreshTalk();
    }

    private void RefreshTalk(string text = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            text = "：买点什么？";
        }
        transform.Find("Bottom").Find("Content").GetChild(0).GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Returns one page of ids plus the page count. Example: 16 ids, pageCount 7, pageNum 2 gives
    /// i=14, j=min(16,21)=16, two ids, and ceil(16/7)=3 pages. A page past the end yields an empty
    /// list.
    /// </summary>
    internal (List<string>, int) GetItemByTypesByPage(int pageNum, int pageCount)
    {
        int i = pageNum * pageCount;
        int j = Mathf.Min(itemIdList.Count, (pageNum + 1) * pageCount);
        List<string> result = new List<string>();
        for (int k = i; k < j; k++)
        {
            result.Add(itemIdList[k]);
        }

        // Float division before the ceiling; zero ids give zero pages.
        int length = (int)Math.Ceiling((float)itemIdList.Count / pageCount);
        return (result, length);
    }

    private void RefreshPage()
    {
        (List<string>, int) pageRes = (null, 0);

        // Seven rows per page, matching the seven row objects under Main.
        pageRes = GetItemByTypesByPage(pageIndex, 7);

        pageList = pageRes.Item1;
        pageMax = pageRes.Item2;

        // Falls back to page 0 when the stored page no longer exists. With zero ids pageMax is 0,
        // so this branch runs and the label reads 1/0.
        if (pageIndex >= pageRes.Item2)
        {
            pageIndex = 0;
            pageRes = GetItemByTypesByPage(pageIndex, 7);
            pageList = pageRes.Item1;
            pageMax = pageRes.Item2;
        }
        curPageMaxCount = pageRes.Item1.Count;
        // Rows are Main's children 1 to 7; each row's child 1 is the selection marker, hidden here
        // and shown by RefreshCursor.
        for (int i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").GetChild(i + 1);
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
        // Clamps the cursor when the new page is shorter, e.g. row 5 on a two-item page becomes 1;
        // an empty page gives -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // The page label is 1-based.
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        RefreshCursor();
    }

    private void RefreshCursor()
    {
        RefreshTalk();
        for (int i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").GetChild(i + 1);
            item.GetChild(2).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                // While another panel holds focus, the selected row drops its marker and shows a
                // red label instead, and the right and compare areas are not redrawn.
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

    private void RenderForCurItem()
    {
        string thisId = null;
        ItemData thisItemData = null;
        // An empty page leaves thisItemData null, so the right and compare areas are only cleared.
        if (pageList.Count > 0)
        {
            thisId = pageList[cursorIndex];
            thisItemData = DataUtil.itemDataDic[thisId];
        }
        var rightTrans = transform.Find("Right");
        // Both children of every Right entry are hidden before one is filled again.
        foreach (Transform item in rightTrans)
        {
            item.GetChild(0).gameObject.SetActive(false);
            item.GetChild(1).gameObject.SetActive(false);
        }
        var compareTrans = transform.Find("Bottom").Find("Compare");
        compareTrans.gameObject.SetActive(true);
        transform.Find("Bottom").Find("Tip2").gameObject.SetActive(false);
        compareType = CompareType.None;
        if (thisItemData != null)
        {
            // Only TankAmmo items fill the right area, but the tank compare area is drawn for any
            // item.
            if (thisItemData.itemType == ItemType.TankAmmo)
            {
                RenderRightAmmo(rightTrans, thisItemData);
            }
            RenderTankItemStat(compareTrans);
        }
    }

    private void RenderRightAmmo(Transform parentTrans, ItemData itemData)
    {
        parentTrans.GetChild(0).GetChild(0).gameObject.SetActive(true);
        parentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "特殊炮弹";
    }

    private void OnPressEnter()
    {
        if (pageList.Count == 0)
        {
            return;
        }
        var id = pageList[cursorIndex];
        var thisItemData = DataUtil.itemDataDic[id];
        int gold = thisItemData.GetBuyGold(consumeRate);
        // The player must afford at least one unit before choosing a tank.
        if (SaveManager.GetSavePlayer().gold < gold)
        {
            RefreshTalk("钱不够...");
            return;
        }
        var infoList = new List<ChoiceItem>();
        // Only tanks below ammoMax are offered; each closure keeps the ammoHaveNum read here.
        foreach (var tankStat in tankStats)
        {
            int ammoHaveNum = tankStat.GetAmmoHaveNum();
            if (ammoHaveNum < tankStat.ammoMax)
            {
                infoList.Add(new ChoiceItem(StringUtil.GetTankName(tankStat.id), delegate
                {
                    ChoicePanel.GetInstance().Close();
                    // Maximum quantity is limited by gold and free ammo space, e.g. 100 gold at 30
                    // each with 7 of 10 loaded gives min(3, 3) = 3.
                    int num = Math.Min(SaveManager.GetSavePlayer().gold / gold, tankStat.ammoMax - ammoHaveNum);
                    SelectNumPanel.GetInstance().Open(StringUtil.GetNameById(id), gold, num, delegate (bool isOk, int okNum)
                    {
                        if (isOk)
                        {
                            int goldNeed = gold * okNum;
                            // Gold is checked again for the chosen count; if it falls short, the
                            // grant is skipped, but ReOpen and the talk line below still run.
                            if (SaveManager.GetSavePlayer().gold >= goldNeed)
                            {
                                // Ammo is added to the tank and gold deducted only in the success
                                // callback; the failure callback shows a tip and leaves gold
                                // unchanged.
                                ItemUtil.GrantEquipment("shop", new ItemInstance(id, okNum), delegate (List<ItemInstance> granted)
                                {
                                    foreach (var ammo in granted)
                                    {
                                        ItemUtil.AddItemInstanceToTankAmmo(tankStat, ammo);
                                        // Each granted instance is also passed to OnTujianItem.
                                        SaveManager.GetSavePlayer().OnTujianItem(ammo);
                                    }
                                    SaveManager.GetSavePlayer().gold -= goldNeed;
                                }, () =>
                                {
                                    TorsaVia.HotfixBridge.Tip("网络异常，未能取得弹药，请稍后再试");
                                });
                            }
                            ReOpen();
                            RefreshTalk("：交易成功！\n" + "再买点什么吗？");
                        }
                        else
                        {
                            ReOpen();
                            RefreshTalk("：哦豁！\n不买点什么吗？");
                        }
                    });
                }));
            }
        }
        // The cancel choice is always appended last, so the list is never empty even when every
        // tank is full.
        infoList.Add(new ChoiceItem("算了", delegate
        {
            ChoicePanel.GetInstance().Close();
            ReOpen();
            RefreshTalk("：哦豁！\n不买点什么吗？");
        }));
        ChoicePanel.GetInstance().Open(infoList);
        // Clearing focus makes Update ignore input while ChoicePanel is open, and the following
        // RefreshCursor draws the red label.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        RefreshTalk(":放哪辆战车上？");
    }

    private void RenderTankItemStat(Transform compareTrans)
    {
        if (compareType != CompareType.None)
        {
            return;
        }
        // Four compare slots; tanks beyond the fourth are not shown.
        for (int i = 0; i < 4; i++)
        {
            var tankItem = compareTrans.GetChild(i);
            if (i < tankStats.Count)
            {
                tankItem.gameObject.SetActive(true);
                var tankStat = tankStats[i];
                // The icon comes from the config keyed by dipanId, using the first sprite of
                // spriteArrDown.
                var tankConfig = DataUtil.tankConfigDic[tankStat.dipanId];
                tankItem.GetChild(0).GetComponent<Image>().sprite = tankConfig.spriteArrDown[0];
                tankItem.GetChild(1).gameObject.SetActive(false);
                tankItem.GetChild(2).gameObject.SetActive(true);
                tankItem.GetChild(2).GetComponent<Text>().text = string.Format("弹{0}/{1}", tankStat.GetAmmoHaveNum(), tankStat.ammoMax);
            }
            else
            {
                tankItem.gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            if (MenuPanel.GetInstance().IsUIEnable(gameObject))
            {
                if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
                {
                    // On an empty page the cursor is -1, so X does nothing.
                    if (cursorIndex >= 0)
                    {
                        AudioSEManager.GetInstance().OnCursorOK();
                        // Focus is released before the detail panel opens so this panel stops
                        // handling input.
                        MenuPanel.GetInstance().activeUI = null;
                        RefreshCursor();
                        ItemDetailPanel.GetInstance().Open(new ItemInstance(pageList[cursorIndex], 1),
                        ItemDetailPanelOpenType.TankAmmoBuyPanel);
                    }
                }
                else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
                {
                    AudioSEManager.GetInstance().OnCursorOK();
                    OnPressEnter();
                }
                else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
                {
                    AudioSEManager.GetInstance().OnCursorCancel();
                    Close();
                }
                else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
                {
                    AudioSEManager.GetInstance().OnCursorMove();
                    // Moving up from row 0 wraps to the last row, curPageMaxCount - 1.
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
                    pageleft.Active();
                    // Paging left from page 0 wraps to pageMax - 1; the cursor keeps its row and
                    // is only clamped by RefreshPage.
                    pageIndex--;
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
        }
    }

    private void RenderListItem(Transform item, (List<string>, int) pageRes, int i)
    {
        if (i < pageRes.Item1.Count)
        {
            string thisId = pageRes.Item1[i];
            var thisItemData = DataUtil.itemDataDic[thisId];
            item.GetChild(2).GetComponent<Text>().text = StringUtil.GetNameById(thisId);
            // The displayed price uses the same consumeRate as OnPressEnter.
            item.GetChild(3).GetComponent<Text>().text = thisItemData.GetBuyGold(consumeRate).ToString() + "G";
            item.GetChild(0).GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("TankAmmoIcon");
        }
    }

    private void RefreshMoney()
    {
        // Gold is shown from the save data and is redrawn only by Open.
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString() ?? "";
    }

    public void Close()
    {
        // Unpauses the game and hides the panel; menu focus is not reset here.
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
    }
}
