/*
 * Shows a paged list of repairable entries, eight per page, with a cursor, and applies a repair
 * skill to the chosen entry. Open takes a page already fetched by the caller and renders it
 * without querying; later page changes fetch again from the save. Pressing A in Posunxiuli mode
 * hands input to the skill aside panel and checks, in order, remaining skill uses, whether the
 * entry is Broken, and whether a repair item exists. Each message's close callback gives input
 * back to this panel, and a successful repair only changes the save once its message is closed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RepairListPanel : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// Entries of the page on screen; OnPressEnter indexes it with cursorIndex.
    /// </summary>
    List<RepairListItem> lsit=new List<RepairListItem>();
    int cursorIndex;
    int pageIndex;
    int curPageMaxCount;
    int pageMax;
    RepairListOpenType openType;
    public BtnAnim pageleft;
    public BtnAnim pageright;
    (List<RepairListItem>, int,int) pageRes = (null,0, 0);
    SkillInstance skillInstance;
    public void Open(RepairListOpenType openType,(List<RepairListItem>, int, int) pageRes, SkillInstance skillInstance, int cursorIndex = 0, int pageIndex = 0)
    {
        this.skillInstance = skillInstance;
        this.pageRes = pageRes;
        this.openType = openType;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = this.gameObject;
        gameObject.SetActive(true);
        // Passing false renders the page given to Open as is, without calling GetRepairListPage.
        RefreshPage(false);
        RefreshBottom();
    }

    void RefreshBottom()
    {
        // Only Posunxiuli shows the prompt; other open types leave the aside panel as it is.
        if (openType == RepairListOpenType.Posunxiuli)
        {
            SkillListPanel.GetInstance().skillAsidePanel.Open("要修理哪一个装备？", () =>
            {

            }, () =>
            {

            }, false);
        }
    }
    public void Close()
    {
        // Closes the aside panel too, since Open and each message may have left it showing.
        SkillListPanel.GetInstance().skillAsidePanel.Close();
        this.gameObject.SetActive(false);
    }

    void RefreshPage(bool needRefresh=true)
    {
        if (needRefresh)
        {
            // Refetches the current page of eight from the save, so repairs and item removals show
            // up.
            pageRes = SaveManager.GetSavePlayer().GetRepairListPage(pageIndex, 8);
        }
        this.lsit = pageRes.Item1;
        this.pageMax = pageRes.Item2;
        this.curPageMaxCount = pageRes.Item1.Count;
        for (int k = 0; k < 8; k++)
        {
            Transform item = transform.Find("Main").Find(k.ToString());

            // Hides each row's cursor marker before rendering; RefreshCursor turns the right one
            // back on.
            item.GetChild(0).gameObject.SetActive(false);
            if (k < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                RenderListItem(item, pageRes, k);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
 
        }
        // Pulls the cursor onto the last row when the page is shorter, e.g. cursor 6 on a page of
        // 4 rows moves to 3. On an empty page it becomes -1 and no row is marked.
        if(cursorIndex>= this.curPageMaxCount)
        {
            cursorIndex = this.curPageMaxCount-1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        RefreshCursor();
    }


    void RenderListItem(Transform item, (List<RepairListItem>, int, int) pageRes, int i)
    {
        if (i < pageRes.Item1.Count)
        {
            RepairListItem repairListItem = pageRes.Item1[i];
            // Chassis rows name the chassis by dipanId, and item rows use the item's display name.
            // Both show condition and tank name.
            if (repairListItem.isDipan)
            {
                item.GetChild(1).GetComponent<Text>().text = StringUtil.GetNameById(repairListItem.tankStat.dipanId);
                item.GetChild(2).GetComponent<Text>().text = StringUtil.GetSiduationWithColor(repairListItem.tankStat.tankSituation);
                item.GetChild(3).GetComponent<Text>().text = StringUtil.GetTankName(repairListItem.tankId);
            }
            else
            {
                item.GetChild(1).GetComponent<Text>().text = repairListItem.itemInstance.GetShowName();
                item.GetChild(2).GetComponent<Text>().text = StringUtil.GetSiduationWithColor(repairListItem.itemInstance.tankSituation);
                item.GetChild(3).GetComponent<Text>().text = StringUtil.GetTankName(repairListItem.tankId);
            }
        }
    }
    void RefreshCursor()
    {
        for (int k = 0; k < 8; k++)
        {
            Transform item = transform.Find("Main").Find(k.ToString());
            item.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == k)
            {
                // While the panel owns input, the row shows its marker. While another UI does, as
                // during OnPressEnter's messages, the marker hides and the name turns selectedRed
                // so the chosen row stays visible.
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    item.GetChild(0).gameObject.SetActive(true);
                    item.GetChild(1).GetComponent<Text>().color = Color.white;
                }
                else
                {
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

    void Update()
    {
        if (!this.gameObject.activeInHierarchy) return;
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject)) return;
        // X is consumed and does nothing.
        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            // A does nothing on an empty page or outside Posunxiuli mode.
            if (lsit.Count > 0)
            {
                if (this.openType == RepairListOpenType.Posunxiuli)
                {
                    AudioSEManager.GetInstance().OnCursorOK();
                    OnPressEnter();
                    return;
                }
            }
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            // B leaves the list and hands control back to SkillListPanel.
            SkillListPanel.GetInstance().ReOpen();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Up from the top row wraps to the last row of the page; down from the last row
                // wraps to the top.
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
                pageIndex = pageMax - 1;
            }
            // Page changes refetch and may clamp the cursor to the new page's length.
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

    void OnPressEnter()
    {
        // Clearing activeUI stops this panel's Update from taking input and makes RefreshCursor
        // show the red selection while a message is up.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        RepairListItem repairListItem = lsit[cursorIndex];
        if (this.openType == RepairListOpenType.Posunxiuli)
        {
            // Checks run in this order, so with no uses left the player sees that message even for
            // a Broken entry or with no repair item.
            if (skillInstance.useTimesLeft <= 0)
            {
                SkillListPanel.GetInstance().skillAsidePanel.Open("技能次数不足", () =>
                {

                }, () =>
                {
                    RefreshBottom();
                    MenuPanel.GetInstance().activeUI = this.gameObject;
                    RefreshCursor();
                }, true);
                return;
            }
            else if (repairListItem.GetTankEquipSituation() == TankEquipSituation.Broken)
            {
                SkillListPanel.GetInstance().skillAsidePanel.Open("无法修理大破" , () =>
                {

                }, () =>
                {
                    RefreshBottom();
                    MenuPanel.GetInstance().activeUI = this.gameObject;
                    RefreshCursor();
                }, true);
                return;
            }
            else
            {
                // A null result means no repair item is available.
                ItemInstance repairItem = SaveManager.GetSavePlayer().GetRepairItem();
                if (repairItem == null)
                {
                    SkillListPanel.GetInstance().skillAsidePanel.Open("修理工具不足", () =>
                    {

                    }, () =>
                    {
                        RefreshBottom();
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                    }, true);
                    return;
                }
                else
                {
                    // The sound plays at once, but the entry, the skill uses and the item count
                    // change only when the message is closed.
                    AudioSEManager.GetInstance().OnRepair();
                    SkillListPanel.GetInstance().skillAsidePanel.Open("修理成功" , () =>
                    {

                    }, () =>
                    {
                        RefreshBottom();
                        // Marks the entry OK, spends one use and one item, lets AfterUseItem
                        // update the save, then refetches so the page shows the new state.
                        repairListItem.OnRepair();
                        skillInstance.useTimesLeft--;
                        repairItem.num--;
                        SaveManager.GetSavePlayer().AfterUseItem(repairItem);//里面会移除装卸列表中的内容
                        RefreshPage();
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                    }, true);
                    return;
                }
            }

            
        }
         
    }
}
