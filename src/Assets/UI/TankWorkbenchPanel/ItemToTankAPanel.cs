/*
 * Lets the player place an item into one of a tank's holes whose type accepts it, swapping out
 * whatever was there. Open stores the tank and the item, then CalcMaxCount builds list by pairing
 * each matching hole's current item with its hole index, looking at no more than the first five
 * holes. If no hole matches, a message is shown and the panel stays hidden. Rows Equip1 to Equip5
 * show the list in order, and Update moves the cursor over them. A writes the item into the chosen
 * hole, then OnFinishUI returns to the tank item list.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemToTankAPanel : MonoBehaviour
{
	/// <summary>
	/// 静态变量，这个类的实例化
	/// </summary>
	private static ItemToTankAPanel instance;

    /// <summary>
    /// 获得这个类的实例化
    /// </summary>
    /// <returns></returns>
    public static ItemToTankAPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
	/// 在Start前调用，初始化这些脚本上的变量
	/// </summary>
    private void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    
    private int cursorIndex = 0;
    /// <summary>
    /// Each entry is (item now in the hole, hole index). The list position is the row and cursor
    /// index, and Item2 is the real hole. For example, if only holes 0 and 2 match, rows 1 and 2
    /// map to holes 0 and 2.
    /// </summary>
    private List<(ItemInstance, int)> list = new List<(ItemInstance, int)>();

    /// <summary>
    /// After CalcMaxCount this always equals list.Count, and the cursor wraps within it.
    /// </summary>
    private int maxCount = 0;
    private ItemInstance itemInstance;
    private TankStat tankStat;

    public void Open(TankStat tankStat, ItemInstance item)
    {
        this.tankStat = tankStat;
        this.cursorIndex = 0;
        this.itemInstance = item;

        // This is set even when CalcMaxCount fails, before its message opens.
        MenuPanel.GetInstance().activeUI = this.gameObject;
        if (CalcMaxCount()) {
            RefreshCenter();
            RefreshCursor();
            this.gameObject.SetActive(true);
        }
    }

    private bool CalcMaxCount() {
        maxCount = 0;
        list = new List<(ItemInstance, int)>();

        // Caps the scan at five rows and at the shorter of the two arrays, counting a null array
        // as 0. For example, 6 hole types and 4 holes give 4.
        int len = Mathf.Min(5, Mathf.Min(tankStat.holeTypes == null ? 0 : tankStat.holeTypes.Length, tankStat.holes == null ? 0 : tankStat.holes.Length));
    
        for (int i = 0; i < len; i++) {
            // DataUtil decides whether the item type fits this hole type.
            if (DataUtil.IsMatchItemTypeAndHoleType(this.itemInstance.itemType, tankStat.holeTypes[i])) {
                maxCount ++;
                list.Add((tankStat.holes[i], i));
            }
        }

        if (list.Count <= 0) {
            // When no hole matches, the second callback closes the message and reopens the menu,
            // the bag and the tank item list, since this panel was never shown.
            AsidePanel.GetInstance().Open("该战车不能装备此武器类型", delegate
            {
                return;
            }, delegate
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().gameObject.SetActive(true);
                BaoguoPanel.GetInstance().gameObject.SetActive(true);
                TankItemListPanel.GetInstance().ReOpen();
                return;
            }, true);
            return false;
        }
        return true;
    

        
    }

    private void RefreshCenter()
    {
        RenderItem(this.transform.Find("Center").Find("ToEquip"), this.itemInstance);
        
        for (int i = 0; i < list.Count; i++)
        {
            RenderListItem(this.transform.Find("Center").Find("Equip" + (i + 1)), i, list[i].Item1);
        }
        // 显示时关掉不用的空格子
        for (int i = list.Count; i < 5; i++)
        {
            Transform child = this.transform.Find("Center").Find("Equip" + (i + 1));
            child.Find("Name").gameObject.SetActive(false);
            child.Find("Shuxing").gameObject.SetActive(false);
            child.Find("Atk").gameObject.SetActive(false);
            child.Find("Range").gameObject.SetActive(false);
        }
    }

    private void RenderItem(Transform parentTrans, ItemInstance equip) {
        // The id must have an entry in itemDataDic. The row shows the name, the attack property
        // sprite, the value and the range.
        ItemData d = DataUtil.itemDataDic[equip.id];
        parentTrans.Find("Name").gameObject.SetActive(true);
        parentTrans.Find("Name").GetComponent<Text>().text = equip.GetShowName();
        parentTrans.Find("Shuxing").gameObject.SetActive(true);
        parentTrans.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(d.attackProperty);
        parentTrans.Find("Atk").gameObject.SetActive(true);
        parentTrans.Find("Atk").GetComponent<Text>().text = d.value + "";
        parentTrans.Find("Range").gameObject.SetActive(true);
        // StringUtil builds the range text from both attackRange and attackTimes.
        parentTrans.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(d.attackRange, d.attackTimes);
    }

    private void RenderListItem(Transform parentTrans, int i, ItemInstance equip)
    {
        
        if (equip != null)
        {
            RenderItem(parentTrans, equip);
        }
        else
        {
            // An empty hole still shows its name row, reading <空>, but hides the other fields.
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = "<空>";
            parentTrans.Find("Shuxing").gameObject.SetActive(false);
            parentTrans.Find("Atk").gameObject.SetActive(false);
            parentTrans.Find("Range").gameObject.SetActive(false);
        }


    }

    

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }


        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Wrap example: with maxCount 3, up at 0 gives 2, and down at 2 gives 0.
            cursorIndex--;
            if (cursorIndex < 0)
            {
                cursorIndex = maxCount - 1;
            }

            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= maxCount)
            {
                cursorIndex = 0;
            }

            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            StartCoroutine(OnFinishUI());
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
    }

    IEnumerator OnFinishUI()
    {
        yield return new WaitForSeconds(0.1f);
        Close();
        MenuPanel.GetInstance().gameObject.SetActive(true);
        BaoguoPanel.GetInstance().gameObject.SetActive(true);
        TankItemListPanel.GetInstance().ReOpen();
    }

    private void OnPressEnter()
    {
        // Item2 turns the selected row into the hole index in tankStat.holes.
        int i = list[cursorIndex].Item2;

        // The old item goes back into the tank's own items, with num 1, before the hole is
        // overwritten.
        if (tankStat.holes[i] != null) {
            ItemInstance holeItem = tankStat.holes[i];
            holeItem.num = 1;
            tankStat.items.Add(holeItem);
        }

        {
            // The instance itself goes into the hole with num forced to 1; no copy is made.
            ItemInstance item = itemInstance;
            item.num = 1;
            tankStat.holes[i] = item;
        }

        // This runs after the old item has been added. Remove takes out the first entry equal to
        // itemInstance.
        tankStat.items.Remove(itemInstance);


        StartCoroutine(OnFinishUI());

    }

    private void RefreshCursor()
    {
        for (int i = 0; i < 5; i++)
        {
            var child = this.transform.Find("Center").Find("Equip" + (i + 1).ToString());
            // All five rows are visited so the other highlights are cleared. list[i] is read only
            // at the cursor row, which stays below list.Count.
            if (i == this.cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    child.GetChild(0).gameObject.SetActive(true);

                    // The value fields are compared: green if the new item is higher or the hole
                    // is empty, red if it is lower, white if they are equal. For example, 20
                    // against 25 gives red.
                    if (list[i].Item1 != null)
                    {
                        ItemData d1 = DataUtil.itemDataDic[itemInstance.id];
                        ItemData d2 = DataUtil.itemDataDic[list[i].Item1.id];
                        int s1 = d1.value;
                        int s2 = d2.value;
                        if (s1 > s2)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                        }
                        else if (s1 < s2)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.red;
                        }
                        else
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.white;
                        }
                    }
                    else
                    {
                        this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                    }
                }
                else
                {
                    child.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                child.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
