/*
 * Lets the player put a tank computer or engine into one of the tank's matching slots, of which
 * there are one or two, and swaps out the old one. CalcMaxCount picks the slot count from the
 * tank's tankCEType, copies the current slot items and their indexes into list, and sets the
 * column titles. RefreshCenter and RefreshCursor then draw rows Equip1 and Equip2. Update moves
 * the cursor with up/down and cancels or confirms. OnPressEnter writes the item into computer or
 * engine at the chosen index, and OnFinishUI returns to the tank item list.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ItemToTankBPanel : MonoBehaviour
{
	/// <summary>
	/// 静态变量，这个类的实例化
	/// </summary>
	private static ItemToTankBPanel instance;

    /// <summary>
    /// 获得这个类的实例化
    /// </summary>
    /// <returns></returns>
    public static ItemToTankBPanel GetInstance()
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
    private int maxCount = 0;
    private ItemInstance itemInstance;
    private TankStat tankStat;
    /// <summary>
    /// Holds (current slot item, slot index) pairs; the list position is the row and the cursor
    /// index.
    /// </summary>
    private System.Collections.Generic.List<(ItemInstance, int)> list = new System.Collections.Generic.List<(ItemInstance, int)>();

    public void Open(TankStat tankStat, ItemInstance item)
    {
        this.tankStat = tankStat;
        this.cursorIndex = 0;
        this.itemInstance = item;

        MenuPanel.GetInstance().activeUI = this.gameObject;
        // This must run before the refreshes, which read list and the titles it sets.
        CalcMaxCount();
        RefreshCenter();
        RefreshCursor();
        this.gameObject.SetActive(true);
    }

    private void CalcMaxCount() {
        // One slot by default. CCE gives two computer slots and CEE gives two engine slots; for
        // example, an engine on a CCE tank gets 1.
        maxCount = 1;
        if (itemInstance.itemType == ItemType.TankComputer) {
            if (tankStat.tankCEType == TankCEType.CCE) {
                maxCount = 2;
            }
        }
        else if (itemInstance.itemType == ItemType.TankEngine) {
            if (tankStat.tankCEType == TankCEType.CEE) {
                maxCount = 2;
            }
        }
        list = new System.Collections.Generic.List<(ItemInstance, int)>();
        // Entries are added only for computer or engine items, and the matching array must hold at
        // least maxCount entries.
        for (int i = 0; i < maxCount; i++) {
            if (itemInstance.itemType == ItemType.TankComputer) {
                list.Add((tankStat.computer[i], i));
            }
            else if (itemInstance.itemType == ItemType.TankEngine) {
                list.Add((tankStat.engine[i], i));
            }
        }

        // The second title column names the stat shown (defence or load), and the first names the
        // slot kind.
        this.transform.Find("Center").Find("Title").GetChild(1).GetComponent<Text>().text = itemInstance.itemType == ItemType.TankComputer ? "防御" :"载重";
        this.transform.Find("Center").Find("Title").GetChild(0).GetComponent<Text>().text = itemInstance.itemType == ItemType.TankComputer ? "C装置" : "引擎";
    }

    private void RefreshCenter()
    {
        RenderItem(this.transform.Find("Center").Find("ToEquip"), this.itemInstance);

        for (int i = 0; i < list.Count; i++)
        {
            RenderListItem(this.transform.Find("Center").Find("Equip" + (i + 1)), i, list[i].Item1);
        }
        // 显示时关掉不用的空格子
        for (int i = list.Count; i < 2; i++)
        {
            Transform child = this.transform.Find("Center").Find("Equip" + (i + 1));
            child.Find("Name").gameObject.SetActive(false);
            child.Find("Atk").gameObject.SetActive(false);
        }
    }
    private void RenderItem(Transform parentTrans, ItemInstance equip) {
        ItemData d = DataUtil.itemDataDic[equip.id];
        parentTrans.Find("Name").gameObject.SetActive(true);
        parentTrans.Find("Name").GetComponent<Text>().text = equip.GetShowName();
        parentTrans.Find("Atk").gameObject.SetActive(true);
        // Computers show def. Engines show the weight limit from GetEngineWeightMax for the tank's
        // dipanId with two decimals, so 12.5 shows as 12.50t. The type test and that call use the
        // panel's itemInstance, not equip.
        parentTrans.Find("Atk").GetComponent<Text>().text = (itemInstance.itemType == ItemType.TankComputer ? d.def + "" : d.GetEngineWeightMax(tankStat.dipanId, itemInstance).ToString("0.00") + "t");
    }

    private void RenderListItem(Transform parentTrans, int i, ItemInstance equip)
    {
        if (equip != null)
        {
            RenderItem(parentTrans, equip);
        }
        else
        {
            // An empty slot shows <空> in its name row and hides the number.
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = "<空>";
            parentTrans.Find("Atk").gameObject.SetActive(false);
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
            // Wrap example: with maxCount 2, up at 0 gives 1, and down at 1 gives 0.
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
        // Item2 turns the selected row into the slot index in computer or engine.
        int i = list[cursorIndex].Item2;


        // Any item that is not a computer takes the engine branch.
        if (this.itemInstance.itemType == ItemType.TankComputer)
        {
            // The old computer goes back into the tank's items, with num 1, before the slot is
            // overwritten.
            if (tankStat.computer[i] != null) {
                ItemInstance oldItem = tankStat.computer[i];
                oldItem.num = 1;
                tankStat.items.Add(oldItem);
            }

            {
                // The instance itself fills the slot with num forced to 1; no copy is made.
                ItemInstance item_one = itemInstance;
                item_one.num = 1;
                tankStat.computer[i] = item_one;
            }

            // Remove takes out the first entry in tankStat.items equal to itemInstance, after the
            // old item has been added.
            tankStat.items.Remove(itemInstance);
        }
        else
        {
            // The old engine is returned the same way, with num 1, before the engine slot is
            // overwritten.
            if (tankStat.engine[i] != null) {
                ItemInstance oldItem = tankStat.engine[i];
                oldItem.num = 1;
                tankStat.items.Add(oldItem);
            }

            {
                ItemInstance item_one = itemInstance;
                item_one.num = 1;
                tankStat.engine[i] = item_one;
            }

            tankStat.items.Remove(itemInstance);
        }

        StartCoroutine(OnFinishUI());

    }


    private void RefreshCursor()
    {
        // Both rows are visited so the other highlight is cleared. list[i] is read only at the
        // cursor row, which stays below maxCount.
        for (int i = 0; i < 2; i++)
        {
            var child = this.transform.Find("Center").Find("Equip" + (i + 1).ToString());
            if (i == this.cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    child.GetChild(0).gameObject.SetActive(true);

                    if (list[i].Item1 != null)
                    {
                        ItemData d1 = DataUtil.itemDataDic[itemInstance.id];
                        ItemData d2 = DataUtil.itemDataDic[list[i].Item1.id];
                        // Computers compare def and engines compare value: green if the new item
                        // is higher or the slot is empty, red if it is lower, white if they are
                        // equal. For example, def 30 against 25 gives green.
                        int s1 = itemInstance.itemType == ItemType.TankComputer ? d1.def : d1.value;
                        int s2 = itemInstance.itemType == ItemType.TankComputer ? d2.def : d2.value;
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
