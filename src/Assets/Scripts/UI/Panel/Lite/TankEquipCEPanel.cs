/*
 * Chooses what fills one computer or engine slot of a tank. Row 0 ("不装备") unequips, and rows 1 to
 * 5 show a page of candidates from GetTankEquipByTypesByPage, each paired with the id of the tank
 * whose hold contains it. Open stores the tank, type and slot, then calls RefreshAll, which loads
 * the page, reads the equipped item and its value, fills the top area and rows, and finally the
 * cursor. RefreshCursor compares the highlighted candidate's GetValue with the equipped value and
 * colours the figure. Confirming moves items between the slot and tank holds, then OnFinishUI
 * closes this panel and reopens TankEquipPanel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 装备面板
/// </summary>
public class TankEquipCEPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and returned by GetInstance.
    /// </summary>
    private static TankEquipCEPanel instance;

    /// <summary>
    /// Index 0 is the background for computers and index 1 for engines; other types keep the
    /// current sprite.
    /// </summary>
    public Sprite[] backArr;

    //进入时光标index
    private int cursorIndex = 0;

    public BtnAnim left;
    public BtnAnim right;
    private ItemType itemType;//装备类型
    /// <summary>
    /// Index into tankStat.computer or tankStat.engine, depending on itemType.
    /// </summary>
    private int equipIndex;//装备位置
    private int pageIndex = 0;//当前页数
    private int curPageMaxCount = 0;//列表当前页面最大数量
    /// <summary>
    /// Each candidate is paired with the id of the tank holding it; row i shows list[i - 1].
    /// </summary>
    private List<(ItemInstance, string)> list = new List<(ItemInstance, string)>();
    private int pageMax = 0;//总页数

    //打开的车
    private TankStat tankStat;

    /// <summary>
    /// Filled by RefreshNowItem; null when the slot is empty.
    /// </summary>
    private ItemInstance nowEquipItem;//当前的装备
    /// <summary>
    /// Baseline for the green, red or white comparison in RefreshCursor; 0 for an empty slot.
    /// </summary>
    private float valueCur;//当前的值

    public static TankEquipCEPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// 重开界面
    /// </summary>
    public void ReOpen()
    {
        // Keeps the slot and cursor, but Open always returns to page 0.
        Open(tankStat, itemType, equipIndex, cursorIndex);
    }

    public void Open(TankStat tankStat, ItemType itemType, int equipIndex, int cursorIndex = 0)
    {
        this.equipIndex = equipIndex;
        this.tankStat = tankStat;
        this.itemType = itemType;
        if (this.itemType == ItemType.TankComputer)
        {
            transform.Find("Center").GetComponent<Image>().sprite = this.backArr[0];
        }
        else if (this.itemType == ItemType.TankEngine)
        {
            transform.Find("Center").GetComponent<Image>().sprite = this.backArr[1];
        }
        this.cursorIndex = cursorIndex;
        this.pageIndex = 0;
        // Focus is set before RefreshAll so that RefreshCursor's IsUIEnable check passes and the
        // comparison is drawn.
        MenuPanel.GetInstance().activeUI = this.gameObject;
        EquipmentWideLayout.Apply(this);
        RefreshAll();
        // The panel is shown only after its content has been filled.
        this.gameObject.SetActive(true);
    }
    /// <summary>
    /// 刷新当前装备
    /// </summary>
    public void RefreshNowItem()
    {
        if (itemType == ItemType.TankComputer)
        {
            // Reads the slot directly from the tank's array.
            nowEquipItem = tankStat.computer[equipIndex];
        }
        else if (itemType == ItemType.TankEngine)
        {
            nowEquipItem = tankStat.engine[equipIndex];
        }
        valueCur = 0f;
        if (nowEquipItem != null)
        {
            var itemData = DataUtil.itemDataDic[nowEquipItem.id];
            valueCur = GetValue(itemData, nowEquipItem);
        }
    }

    /// <summary>
    /// 刷新全部
    /// </summary>
    void RefreshAll()
    {
        (List<(ItemInstance, string)>, int) checkRes = (null, 0);
        // Five candidates per page, because row 0 is the unequip entry; Item2 is the total page
        // count.
        checkRes = SaveManager.GetSavePlayer().GetTankEquipByTypesByPage(pageIndex, 5, itemType, tankStat.id);
        this.list = checkRes.Item1;
        this.pageMax = checkRes.Item2;
        // If the page is out of range, e.g. after the candidate list shrank, page 0 is fetched
        // instead.
        if (pageIndex >= checkRes.Item2)
        {
            pageIndex = 0;//当前页数
            checkRes = SaveManager.GetSavePlayer().GetTankEquipByTypesByPage(pageIndex, 5, itemType, tankStat.id);//页数越界 重新获取
            this.list = checkRes.Item1;
            this.pageMax = checkRes.Item2;
        }

        // The +1 counts the unequip row. For example, 3 candidates give 4, so Equip1 to Equip4
        // show and Equip5 and Equip6 hide.
        this.curPageMaxCount = checkRes.Item1.Count + 1;
        // This must run before RefreshTop and RefreshCursor, since both read nowEquipItem or
        // valueCur.
        RefreshNowItem();//必须在最先刷新这个数据
        RefreshTop();
        this.transform.Find("Center").Find("Equip" + (1).ToString()).Find("Name").GetComponent<Text>().text = "不装备";
        // i = 1..5 maps to objects Equip2..Equip6, while Equip1 stays as the unequip row. Shadows
        // are switched off here and re-enabled only for the cursor row.
        for (int i = 1; i < 6; i++)
        {
            var trans = this.transform.Find("Center").Find("Equip" + (i + 1).ToString());
            trans.GetChild(0).gameObject.SetActive(false);//关闭阴影
            if (i < this.curPageMaxCount)
            {
                trans.gameObject.SetActive(true);
                RenderListItem(trans, i);
            }
            else
            {
                trans.gameObject.SetActive(false);
            }
        }
        // Clamps the cursor to the last visible row when the page has fewer rows.
        if (cursorIndex >= this.curPageMaxCount)
        {
            this.cursorIndex = this.curPageMaxCount - 1;
        }
        this.transform.Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }
    /// <summary>
    /// 刷新顶部文字
    /// </summary>
    void RefreshTop()
    {
        if (nowEquipItem != null)
        {
            var itemData = DataUtil.itemDataDic[nowEquipItem.id];
            this.transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = nowEquipItem.GetShowName();
            EquipmentDevourPresentation.Row(this.transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), nowEquipItem);
            System.String result;
            // Engines show a two-decimal value with "t", e.g. 1.5 becomes "1.50t"; computers show
            // the raw def value.
            if (itemData.itemType != ItemType.TankComputer)
            {
                result = GetValue(itemData, nowEquipItem).ToString("0.00") + "t";
            }
            else
            {
                result = GetValue(itemData, nowEquipItem).ToString();
            }
            this.transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = result;
        }
        else
        {
            this.transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = "";
            EquipmentDevourPresentation.Row(this.transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), null);
            this.transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = "0";
        }
        // The icon depends only on the slot type, so it is set even when the slot is empty.
        this.transform.Find("Center").Find("CurEquip").Find("Icon").GetComponent<Image>().sprite = SpriteUtil.GetTankEquipIcon(this.itemType);
    }
    /// <summary>
    /// 渲染关于物资的文字
    /// </summary>
    private void RenderListItem(Transform parentTrans, int i)
    {
        var rest = list[i - 1];
        if (rest.Item1 != null)
        {
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = rest.Item1.GetShowName();
            EquipmentDevourPresentation.Row(parentTrans.Find("Name").GetComponent<Text>(), rest.Item1);
            // A candidate in this tank's own hold shows no location; otherwise the row names the
            // tank whose hold contains it.
            if (tankStat.id.Equals(rest.Item2))
            {
                parentTrans.Find("Atk").gameObject.SetActive(false);
            }
            else
            {
                parentTrans.Find("Atk").gameObject.SetActive(true);
                parentTrans.Find("Atk").GetComponent<Text>().text = $"在{StringUtil.GetTankName(rest.Item2)}货仓";
            }
        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
            parentTrans.Find("Atk").gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        // Input is ignored unless this panel owns focus and is active.
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Up from row 0 wraps to the last visible row.
                cursorIndex = this.curPageMaxCount - 1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= this.curPageMaxCount)
            {
                // Down past the last visible row wraps to row 0.
                cursorIndex = 0;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            left.Active();
            pageIndex--;
            if (pageIndex < 0)
            {
                // Left from the first page wraps to the last; RefreshAll reloads and clamps the
                // cursor.
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            right.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // B does nothing while the detail panel is showing.
            if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
            {
                return;
            }
            AudioSEManager.GetInstance().OnCursorCancel();
            StartCoroutine(OnFinishUI());
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // Details are only shown for candidate rows, since row 0 has no item.
            if (cursorIndex > 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                var pair = GetCurItemInstance();
                if (pair.Item1 != null)
                {
                    ItemDetailPanel.GetInstance().Open(pair.Item1, ItemDetailPanelOpenType.TankToEquipCE);
                }
            }
        }
    }
    IEnumerator OnFinishUI()
    {
        //延迟，这样看起来动画才流畅
        yield return new WaitForSeconds(0.1f);
        // Closes this panel and the detail panel, then reopens the parent TankEquipPanel so it
        // shows the new slot contents.
        this.Close();
        ItemDetailPanel.GetInstance().Close();
        TankEquipPanel.GetInstance().ReOpen();
    }

    private void OnPressEnter()
    {
        ItemDetailPanel.GetInstance().Close();
        // Row 0 unequips, and the removed item is stored in this tank's own hold.
        if (cursorIndex == 0)
        {//卸下装备
            //顺手存入到装备仓
            if (itemType == ItemType.TankComputer)
            {
                if (tankStat.computer[equipIndex] != null)
                {
                    var item = tankStat.computer[equipIndex];
                    // The count is forced to 1 before storing. If the hold cannot take it, a
                    // message shows, the slot keeps its item, and focus returns when the message
                    // is closed.
                    item.num = 1;
                    if (ItemUtil.AddItemInstanceToTankId(item, tankStat.id, false) == false)
                    {
                        MenuPanel.GetInstance().activeUI = null;
                        AsidePanel.GetInstance().Open("货仓已满\n无法卸下装备", () =>
                        {
                        }, () =>
                        {
                            MenuPanel.GetInstance().activeUI = this.gameObject;
                            AsidePanel.GetInstance().Close();
                        }, true);
                        return;
                    }
                }
                // The slot is cleared only when the item was stored or the slot was already empty.
                tankStat.computer[equipIndex] = null;
            }
            else if (itemType == ItemType.TankEngine)
            {
                if (tankStat.engine[equipIndex] != null)
                {
                    var item = tankStat.engine[equipIndex];
                    item.num = 1;
                    if (ItemUtil.AddItemInstanceToTankId(item, tankStat.id, false) == false)
                    {
                        MenuPanel.GetInstance().activeUI = null;
                        AsidePanel.GetInstance().Open("货仓已满\n无法卸下装备", () =>
                        {
                        }, () =>
                        {
                            MenuPanel.GetInstance().activeUI = this.gameObject;
                            AsidePanel.GetInstance().Close();
                        }, true);
                        return;
                    }
                }
                tankStat.engine[equipIndex] = null;
            }
            StartCoroutine(OnFinishUI());
        }
        else
        {
            // A candidate row swaps the candidate into the slot.
            var pair = GetCurItemInstance();
            if (itemType == ItemType.TankComputer)
            {
                if (tankStat.computer[equipIndex] != null)
                {//当前车位有装备，将装备放到另外一个车里
                    var item = tankStat.computer[equipIndex];//当前装备
                    item.num = 1;
                    // The item that was in the slot goes into the hold of the tank the candidate
                    // came from (pair.Item2), so the two trade places.
                    ItemUtil.AddItemInstanceToTankId(item, pair.Item2, true);
                }

                var item2 = (pair).Item1;
                item2.num = 1;
                tankStat.computer[equipIndex] = item2;
                // The candidate is removed by reference from the items of the tank that held it.
                SaveManager.GetSavePlayer().GetTankStatById(pair.Item2).items.Remove(pair.Item1);
            }
            else if (itemType == ItemType.TankEngine)
            {
                if (tankStat.engine[equipIndex] != null)
                {
                    var item = tankStat.engine[equipIndex];//当前装备
                    item.num = 1;
                    ItemUtil.AddItemInstanceToTankId(item, pair.Item2, true);
                }

                var item2 = (pair).Item1;
                item2.num = 1;
                tankStat.engine[equipIndex] = item2;
                SaveManager.GetSavePlayer().GetTankStatById(pair.Item2).items.Remove(pair.Item1);
            }
            StartCoroutine(OnFinishUI());
        }
    }
    /// <summary>
    /// 获取当前物品
    /// </summary>
    /// <returns></returns>
    private (ItemInstance, string) GetCurItemInstance()
    {
        // Row 0 gives (null, null), which callers treat as "no item" with a value of 0.
        if (cursorIndex == 0)
        {
            return (null, null);
        }
        return list[cursorIndex - 1];
    }

    /// <summary>
    /// 刷新光标
    /// </summary>
    private void RefreshCursor()
    {
        // Only visible rows are visited; hidden rows already had their shadow turned off in
        // RefreshAll.
        for (int i = 0; i < this.curPageMaxCount; i++)
        {
            var trans = this.transform.Find("Center").Find("Equip" + (i + 1).ToString());
            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    trans.GetChild(0).gameObject.SetActive(true);
                    var itemInfo = GetCurItemInstance();
                    ItemData itemData = null;
                    float valueTo = 0f;
                    // For example, an equipped engine at 1.50 and a candidate at 2.00 shows
                    // "2.00t" in green.
                    if (itemInfo.Item1 != null)
                    {
                        itemData = DataUtil.itemDataDic[itemInfo.Item1.id];
                        valueTo = GetValue(itemData, itemInfo.Item1);
                        if (itemType == ItemType.TankComputer)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = valueTo.ToString();
                        }
                        else if (itemType == ItemType.TankEngine)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = valueTo.ToString("0.00") + "t";
                        }
                    }
                    else
                    {
                        // The unequip row shows 0, so it is red whenever the equipped item's value
                        // is above 0.
                        this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = "0";
                    }
                    if (valueTo > valueCur)
                    {
                        this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                    }
                    else if (valueTo < valueCur)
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
                    trans.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                trans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Computers are valued by def, and engines by GetEngineWeightMax for this tank's dipanId; any
    /// other type gives 0.
    /// </summary>
    private float GetValue(ItemData itemData, ItemInstance itemInstance)
    {
        float value = 0f;
        if (itemData.itemType == ItemType.TankComputer)
        {//以防御为主
            value += itemData.def;
        }
        else if (itemData.itemType == ItemType.TankEngine)
        {
            value += itemData.GetEngineWeightMax(tankStat.dipanId, itemInstance);
        }
        return value;
    }
}
