/*
 * Runs a tank equipment screen that is driven by a controller. Open loads one tank's saved stats
 * and config, RefreshAll rebuilds the header tabs, the 3D preview with its armor and weight
 * totals, and up to eight slot rows, and RefreshCursor paints the selected row. While MenuPanel
 * reports this panel as the active UI, Update polls the joystick each frame to move the row cursor
 * and the stat column, switch tanks, or hand off to detail, choice, aside and sub-equipment
 * panels. Those hand-offs clear MenuPanel.activeUI so input stops here. Their callbacks then
 * either restore it or call ReOpen, which rebuilds the screen from the stored tank id, row and
 * column.
 */
using System;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TankEquipPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until this component has awoken once; the nested
    /// callbacks reach the panel through it.
    /// </summary>
    private static TankEquipPanel instance;
    public Transform TankLookRoot;
    /// <summary>
    /// Selected row. Row 0 is the chassis, and row n (n ≥ 1) maps to itemInstances[n - 1]; it wraps
    /// within 0..curMaxCount-1 on up/down.
    /// </summary>
    private int cursorIndex;

    /// <summary>
    /// Rebuilt by RefreshBottom in row order, holding every computer, engine and non-None weapon
    /// slot, empty ones included. This keeps the row index and the list index exactly one apart.
    /// </summary>
    private List<(ItemInstance itemInstance, int itemIndex, ItemType itemType)> itemInstances =
        new List<(ItemInstance itemInstance, int itemIndex, ItemType itemType)>();

    /// <summary>
    /// Selected stat column, cycled 0..2 by left/right; it picks which values RefreshBottom writes
    /// and which tab RefreshTop highlights.
    /// </summary>
    private int arrowIndex;
    /// <summary>
    /// The two horizontal offsets for a row's Value2 text; each column and slot kind in
    /// RefreshBottom picks index 0 or 1.
    /// </summary>
    private float[] widthArr = { -112, -72 };
    private string tankId;
    private string dipanId;
    private TankStat tankStat;
    private TankConfig tankConfig;
    
    /// <summary>
    /// Row count written at the end of RefreshBottom (chassis plus every slot row); the up/down
    /// wrap depends on it, so RefreshBottom must run before the cursor moves.
    /// </summary>
    private int curMaxCount;
    public BtnAnim leftbtn;
    public BtnAnim rightbtn;
    
    public static TankEquipPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // The panel registers itself and then hides, so it starts closed and only appears through
        // Open.
        instance = this;
        gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Rebuilds from the stored tank, row and column; the sub-panel and choice callbacks use it
        // to return here with the cursor where it was.
        Open(this.tankId, this.cursorIndex, this.arrowIndex);
    }

    public void Open(string tankId, int cursorIndex = 0, int arrowIndex = 0)
    {
        // All four fields are loaded before RefreshAll, which reads them. The config lookup uses
        // the chassis id derived from the tank id, not the tank id itself.
        this.tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        this.dipanId = tankStat.dipanId;
        this.tankConfig = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(tankId)];
        this.tankId = tankId;
        // cursorIndex is taken as given and is not clamped against the new row count.
        this.cursorIndex = cursorIndex;
        this.arrowIndex = arrowIndex;
        // Marking this panel as the active UI is what lets Update process input; the later
        // hand-offs clear it again.
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        EquipmentWideLayout.Apply(this);
        RefreshAll();
        RefreshCursor();
    }

    private void Update()
    {
        // Input is ignored while the panel is hidden or while another UI holds MenuPanel's active
        // slot, such as an open submenu or choice list.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }

        // X opens the detail view: the whole tank for the chassis row, the equipped item for a
        // filled slot, and nothing for an empty slot.
        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            if (cursorIndex == 0)
            {
                ItemDetailPanel.GetInstance().Open(tankStat, ItemDetailPanelOpenType.TankEquip);
                return;
            }

            (ItemInstance itemInstance, int itemIndex, ItemType itemType) temp = GetCurItemInstance();
            if (temp.itemInstance != null)
            {
                ItemDetailPanel.GetInstance().Open(temp.itemInstance, ItemDetailPanelOpenType.TankEquip);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // Clearing the active UI stops this Update from handling input while a submenu is
            // open. RefreshCursor runs afterwards so the row styling matches the new IsUIEnable
            // state.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            ItemDetailPanel.GetInstance().Close();
            // The chassis row opens a three-entry item menu; the callback receives the chosen
            // entry's index in the label array passed as the last argument.
            if (cursorIndex == 0)
            {
                ItemMenuPanel.GetInstance().Open(ItemMenuPanelOpenType.TankEquipPanel, delegate(int index)
                {
                    //拆装甲
                    if (index == 0)
                    {
                        ChaiZhuangjiaPanel.GetInstance().Open(tankStat);
                    }

                    //贴装甲
                    else if (index == 1)
                    {
                        //背包里有装甲
                        List<(ItemInstance itemInstance, string itemPage)> pagList = GetPags();
                        // Applying armor passes three guards in order: at least one armor pack,
                        // armor below its maximum, and armorCD below 1. Each refusal shows a
                        // message whose close callback gives input back to this panel.
                        if (pagList.Count == 0)
                        {
                            AsidePanel.GetInstance().Open("还未携带任何装甲包",
                                delegate { },
                                delegate
                                {
                                    AsidePanel.GetInstance().Close();
                                    MenuPanel.GetInstance().activeUI = gameObject;
                                    RefreshCursor();
                                });
                            return;
                        }
                        //装甲是否是满的
                        if (tankStat.sp >= tankStat.GetSpMax())
                        {
                            AsidePanel.GetInstance().Open("没有贴装甲的必要",
                                delegate { },
                                delegate
                                {
                                    AsidePanel.GetInstance().Close();
                                    MenuPanel.GetInstance().activeUI = gameObject;
                                    RefreshCursor();
                                });
                            return;
                        }
                        
                        //贴装甲冷却
                        if (tankStat.armorCD >= 1)
                        {
                            AsidePanel.GetInstance().Open("暂时不能贴装甲！",
                                delegate { },
                                delegate
                                {
                                    AsidePanel.GetInstance().Close();
                                    MenuPanel.GetInstance().activeUI = gameObject;
                                    RefreshCursor();
                                });
                            return;
                        }

                        // Each pack becomes one choice. For example, with sp 10 and a pack value
                        // of 5, choosing it sets sp to 15 and armorCD from 0 to 1, so the cooldown
                        // guard refuses the next attempt while armorCD stays at 1 or more.
                        String tip = "要使用哪个装甲包？";
                        List<ChoiceItem> choiceItems = new List<ChoiceItem>();
                        foreach ((ItemInstance itemInstance, string itemPage) pag in pagList)
                        {
                            choiceItems.Add(new ChoiceItem(StringUtil.GetNameById(pag.itemInstance.id),
                                delegate
                                {
                                    ItemData itemData = DataUtil.itemDataDic[pag.itemInstance.id];
                                    tankStat.sp += itemData.value;
                                    tankStat.armorCD += 1;
                                    String s = String.Format("使用了 {0}，\n对 {1} 贴上了 {2} 枚装甲片！",
                                        StringUtil.GetNameById(pag.itemInstance.id),
                                        StringUtil.GetTankName(tankStat.id), itemData.value);
                                    AsidePanel.GetInstance().Open(s, () => { },
                                        delegate
                                        {
                                            // The pack is removed from the item list of the tank
                                            // named by itemPage, which can differ from the tank
                                            // being armored. The removal only happens when the
                                            // result message closes, after sp and armorCD have
                                            // already changed.
                                            SaveManager.GetSavePlayer().GetTankStatById(pag.itemPage).items
                                                .Remove(pag.itemInstance);
                                            AsidePanel.GetInstance().Close();
                                            ChoicePanel.GetInstance().Close();
                                            //刷新界面
                                            GetInstance().ReOpen();
                                        });
                                }));
                        }

                        // The cancel choice is added last and closes both panels before rebuilding
                        // the screen, so nothing is applied.
                        choiceItems.Add(new ChoiceItem("算了", delegate
                        {
                            AsidePanel.GetInstance().Close();
                            ChoicePanel.GetInstance().Close();
                            //刷新界面
                            GetInstance().ReOpen();
                        }));
                        // The choice list opens with its first entry selected, and the prompt text
                        // appears beside it.
                        ChoicePanel.GetInstance().Open(choiceItems, 0);
                        AsidePanel.GetInstance().Open(tip, delegate { }, delegate { }, false);
                    }

                    //仔细看
                    else if (index == 2)
                    {
                        // The detail view here opens alongside this panel, so the active UI and
                        // the cursor styling are restored straight away.
                        ItemDetailPanel.GetInstance().Open(tankStat, ItemDetailPanelOpenType.TankEquip);
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    }
                }, new[] { "拆装甲", "贴装甲", "仔细看" });
                return;
            }

            // Rented tanks cannot change their slots; pressing A on a slot row only gives input
            // back to this panel.
            if (!tankStat.isRent)
            {
                (ItemInstance itemInstance, int itemIndex, ItemType itemType) temp = GetCurItemInstance();
                // Cannon items get an extra menu that offers the equipment screen, a skin screen
                // and a way back. The captured temp supplies the slot type and index to whichever
                // branch is chosen.
                if (WorldBossSkinItemMenu.IsCannon(temp.itemInstance))
                {
                    MenuPanel.GetInstance().activeUI = null;
                    ChoicePanel choice = ChoicePanel.GetInstance();
                    List<ChoiceItem> list = new List<ChoiceItem>();
                    list.Add(new ChoiceItem("更换装备", delegate
                    {
                        ChoicePanel.GetInstance().Close();
                        TankEquipWeaponPanel.GetInstance().Open(tankStat, temp.itemType, temp.itemIndex);
                    }));
                    list.Add(new ChoiceItem("皮肤", delegate
                    {
                        ChoicePanel.GetInstance().Close();
                        // ReOpen is passed as the skin menu's return callback so this screen is
                        // rebuilt when it closes.
                        WorldBossSkinItemMenu.Open(temp.itemInstance, ReOpen);
                    }));
                    list.Add(new ChoiceItem("返回", delegate
                    {
                        ChoicePanel.GetInstance().Close();
                        ReOpen();
                    }));
                    choice.Open(list, 0);
                    return;
                }

                // Computer and engine slots go to their own panel; every other slot type, weapons
                // included, goes to the weapon panel.
                if (temp.itemType == ItemType.TankComputer || temp.itemType == ItemType.TankEngine)
                {
                    TankEquipCEPanel.GetInstance().Open(tankStat, temp.itemType, temp.itemIndex);
                    return;
                }
                TankEquipWeaponPanel.GetInstance().Open(tankStat, temp.itemType, temp.itemIndex);
            }
            else
            {
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            }
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // B does nothing while the detail view is visible; only when it is hidden does B close
            // this panel and go back to the general equipment screen.
            if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
            {
                return;
            }

            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            ItemDetailPanel.GetInstance().Close();
            EquipPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Moving up from row 0 wraps to the last row; for example, with curMaxCount 5, cursor
            // 0 becomes 4.
            cursorIndex -= 1;
            if (cursorIndex < 0)
            {
                cursorIndex = this.curMaxCount - 1;
            }

            RefreshCursor();
            // If the detail view is showing, it follows the cursor to the newly selected row.
            RefreshItemDetailPanel();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex += 1;
            if (cursorIndex >= this.curMaxCount)
            {
                cursorIndex = 0;
            }

            RefreshCursor();
            RefreshItemDetailPanel();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            leftbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            // The column wraps 0 → 2 on left and 2 → 0 on right. RefreshAll is needed because
            // every row's Value1 and Value2 depend on the column.
            arrowIndex -= 1;
            if (arrowIndex < 0)
            {
                arrowIndex = 2;
            }

            RefreshAll();
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            rightbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            arrowIndex += 1;
            if (arrowIndex >= 3)
            {
                arrowIndex = 0;
            }

            RefreshAll();
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            // L and R step to the previous or next tank through GetNextTankId with a direction of
            // -1 or +1, resetting to the chassis row and the first column.
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId, -1), 0, 0);
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId, 1), 0, 0);
        }
    }

    //返回装甲包
    private List<(ItemInstance, string)> GetPags()
    {
        // Each entry pairs an armor pack with the id of the tank whose items hold it; the
        // apply-armor flow uses that id to remove the pack.
        return SaveManager.GetSavePlayer().GetTankArmorPags(tankStat.id);
    }

    private void RefreshItemDetailPanel()
    {
        // Only updates a detail view that is already open. An empty slot row closes it rather than
        // showing nothing.
        if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
        {
            if (cursorIndex == 0)
            {
                ItemDetailPanel.GetInstance().Open(tankStat, ItemDetailPanelOpenType.TankEquip);
                return;
            }

            (ItemInstance itemInstance, int itemIndex, ItemType itemType) temp = GetCurItemInstance();
            if (temp.itemInstance != null)
            {
                ItemDetailPanel.GetInstance().Open(temp.itemInstance, ItemDetailPanelOpenType.TankEquip);
            }
            else
            {
                ItemDetailPanel.GetInstance().Close();
            }
        }
    }

    private (ItemInstance itemInstance, int itemIndex, ItemType itemType) GetCurItemInstance()
    {
        // Row 0 returns a sentinel with no item, index 0 and TankMain type; callers check for row
        // 0 or a null item before using it.
        if (cursorIndex == 0) return (null, 0, ItemType.TankMain);
        // Subtracting one skips the chassis row, which has no entry in itemInstances.
        return itemInstances[cursorIndex - 1];
    }

    //关闭UI
    private void Close()
    {
        gameObject.SetActive(false);
    }

    private void RefreshCursor()
    {
        // The Bottom layout has a fixed eight rows. In each row, child 0 is the highlight and
        // child 2 is the text whose colour marks the selection.
        for (int i = 0; i < 8; i++)
        {
            Transform child = transform.Find("Main").Find("Bottom").GetChild(i);
            if (cursorIndex == i)
            {
                // The selected row shows a white highlight while this panel has input, and red
                // text without the highlight while another UI is active. Other rows only lose the
                // highlight.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    child.GetChild(0).gameObject.SetActive(true);
                    child.GetChild(2).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    child.GetChild(0).gameObject.SetActive(false);
                    child.GetChild(2).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                child.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    private void RefreshAll()
    {
        // The header runs first, then the preview, then the rows; RefreshBottom must finish before
        // the cursor is redrawn, because it sets curMaxCount and itemInstances.
        RefreshTop();
        RefreshCenter();
        RefreshBottom();
    }

    private void RefreshBottom()
    {
        Transform bottom = transform.Find("Main").Find("Bottom");
        for (int i = 0; i < 8; i++)
        {
            // All eight rows are hidden first, and only the rows this tank needs are switched back
            // on.
            bottom.GetChild(i).gameObject.SetActive(false);
        }

        int index = 0;

        // A fresh list replaces the old one, so an earlier tank's slots never leak into the row
        // mapping.
        itemInstances = new List<(ItemInstance itemInstance, int itemIndex, ItemType itemType)>();

        bottom.GetChild(index).gameObject.SetActive(true);
        // Row 0 is always the chassis and adds no entry to itemInstances; its stats come from
        // tankStat rather than from item data.
        bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite = SpriteUtil.GetTankDipanIcon();
        bottom.GetChild(index).Find("Title").GetComponent<Text>().text = StringUtil.GetNameById(dipanId);
        //防御
        if (arrowIndex == 0)
        {
            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = tankStat.GetDipanDef().ToString();
            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                new Vector2(widthArr[0], 0);
        }
        //载重
        else if (arrowIndex == 1)
        {
            // The weight column fills Value1 as well and moves Value2 to the second offset; the
            // other two columns leave Value1 blank.
            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = $"{StringUtil.GetSiduationWithColor(tankStat.tankSituation)}";
            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = tankStat.GetDipanWeight().ToString("0.00") + "t";
            
            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                new Vector2(widthArr[1], 0);
        }
        //弹仓孔
        else if (arrowIndex == 2)
        {
            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =$"弹 {tankStat.ammoMax}  仓 {tankStat.itemMax}";
            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                new Vector2(widthArr[0], 0);
        }

        index++;


        //车载电脑
        (int computerNum, int engineNum) temp = (1, 1);
        if (tankStat.tankCEType == TankCEType.CCE)
        {
            temp = (2, 1);
        }
        else if (tankStat.tankCEType == TankCEType.CEE)
        {
            temp = (1, 2);
        }

        for (int i = 0; i < temp.computerNum; i++)
        {
            // A filled slot shows its item's icon, name and column values. An empty slot still
            // takes a row, with a null entry and the generic icon, so the cursor can select it and
            // equip something.
            if (DataUtil.IsNotNull(tankStat.computer[i]))
            {
                itemInstances.Add((tankStat.computer[i], i, ItemType.TankComputer));
                bottom.GetChild(index).gameObject.SetActive(true);
                var itemData = DataUtil.itemDataDic[tankStat.computer[i].id];
                bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                    SpriteUtil.GetTankEquipIcon(tankStat.computer[i].itemType);
                bottom.GetChild(index).Find("Title").GetComponent<Text>().text = tankStat.computer[i].GetShowName();
                //防御
                if (arrowIndex == 0)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = itemData.def.ToString();
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[0], 0);
                }
                //载重
                else if (arrowIndex == 1)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = $"{StringUtil.GetSiduationWithColor(tankStat.computer[i].tankSituation)}";
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =
                        $"{itemData.weight.ToString("0.00")}t";
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[1], 0);
                }
                //命中 闪避
                else if (arrowIndex == 2)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                    // The third column shows hit and evasion percentages from the item data.
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =
                        $"命 {itemData.hit}%  闪 {itemData.miss}%";
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[1], 0);
                }
            }
            else
            {
                itemInstances.Add((null, i, ItemType.TankComputer));
                bottom.GetChild(index).gameObject.SetActive(true);
                bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                    SpriteUtil.GetTankEquipIcon(ItemType.TankComputer);
                bottom.GetChild(index).Find("Title").GetComponent<Text>().text = "";
                bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = "";
            }

            index++;
        }

        //发动机
        for (int i = 0; i < temp.engineNum; i++)
        {
            if (DataUtil.IsNotNull(tankStat.engine[i]))
            {
                itemInstances.Add((tankStat.engine[i], i, ItemType.TankEngine));
                bottom.GetChild(index).gameObject.SetActive(true);
                var itemData = DataUtil.itemDataDic[tankStat.engine[i].id];
                bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                    SpriteUtil.GetTankEquipIcon(tankStat.engine[i].itemType);
                bottom.GetChild(index).Find("Title").GetComponent<Text>().text = tankStat.engine[i].GetShowName();
                //防御
                if (arrowIndex == 0)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                    // Engine defense and weight come from methods on the engine instance, while
                    // the load-capacity column reads the raw item-data value.
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = tankStat.engine[i].GetEngineDef().ToString();
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[0], 0);
                }
                //载重
                else if (arrowIndex == 1)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = $"{StringUtil.GetSiduationWithColor(tankStat.engine[i].tankSituation)}";
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =
                        $"{(tankStat.engine[i].GetEngineWeight()).ToString("0.00")}t";
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[1], 0);
                }
                //承载
                else if (arrowIndex == 2)
                {
                    bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                    bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =
                        $"承载 {itemData.value.ToString("0.00")}t";
                    bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(widthArr[1], 0);
                }
            }
            else
            {
                itemInstances.Add((null, i, ItemType.TankEngine));
                bottom.GetChild(index).gameObject.SetActive(true);
                bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                    SpriteUtil.GetTankEquipIcon(ItemType.TankEngine);
                bottom.GetChild(index).Find("Title").GetComponent<Text>().text = "";
                bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = "";
            }

            index++;
        }

        //武器
        {
            // Only as many holes as both arrays cover are listed, and a missing array counts as
            // zero, so a null array yields no weapon rows.
            int holeTypeCount = Mathf.Min(tankStat.holeTypes?.Length ?? 0, tankStat.holes?.Length ?? 0);
            for (int i = 0; i < holeTypeCount; i++)
            {
                var holeType = tankStat.holeTypes[i];
                // None holes get no row and no list entry, so index and itemInstances stay
                // aligned; a tank with four holes, one of them None, adds three rows.
                if (holeType != TankWeaponType.None)
                {
                    // The hole type, not the equipped item, decides the slot's ItemType, and that
                    // type is later passed to the weapon panel.
                    ItemType itemType = GetItemTypeByTankWeaponType(holeType);
                    if (DataUtil.IsNotNull(tankStat.holes[i]))
                    {
                        itemInstances.Add((tankStat.holes[i], i, itemType));
                        bottom.GetChild(index).gameObject.SetActive(true);
                        var itemData = DataUtil.itemDataDic[tankStat.holes[i].id];
                        bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                            SpriteUtil.GetTankEquipIcon(tankStat.holes[i].itemType);
                        bottom.GetChild(index).Find("Title").GetComponent<Text>().text =
                            tankStat.holes[i].GetEquipmentRowName();
                        //威力 射速
                        if (arrowIndex == 0)
                        {
                            // For weapons the first column fills both Value1 and Value2 from the
                            // item data's value and def fields.
                            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = itemData.value.ToString();
                            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = itemData.def.ToString();
                            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                                new Vector2(widthArr[0], 0);
                        }
                        //载重
                        else if (arrowIndex == 1)
                        {
                            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = $"{StringUtil.GetSiduationWithColor(tankStat.holes[i].tankSituation)}";
                            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text =
                                $"{itemData.weight.ToString("0.00")}t";
                            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                                new Vector2(widthArr[1], 0);
                        }
                        //弹药数量
                        else if (arrowIndex == 2)
                        {
                            bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                            string s = null;
                            // A negative ammoNum in the item data means unlimited ammo and shows
                            // ∞; otherwise the row shows current ammo over the capacity from
                            // GetAmmoCapacity.
                            if (itemData.ammoNum < 0)
                            {
                                s = "∞";
                            }
                            else
                            {
                                s = $"{tankStat.holes[i].ammoNum}/{tankStat.holes[i].GetAmmoCapacity(itemData)}";
                            }

                            bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = s;
                            bottom.GetChild(index).Find("Value2").GetComponent<RectTransform>().anchoredPosition =
                                new Vector2(widthArr[0], 0);
                        }
                    }
                    else
                    {
                        // An empty hole stores the hole's own value, which IsNotNull judged empty,
                        // and shows only the icon for the hole type.
                        itemInstances.Add((tankStat.holes[i], i, itemType));
                        bottom.GetChild(index).gameObject.SetActive(true);
                        bottom.GetChild(index).Find("Icon").GetComponent<Image>().sprite =
                            SpriteUtil.GetTankEquipIcon(itemType);
                        bottom.GetChild(index).Find("Title").GetComponent<Text>().text = "";
                        bottom.GetChild(index).Find("Value1").GetComponent<Text>().text = "";
                        bottom.GetChild(index).Find("Value2").GetComponent<Text>().text = "";
                    }

                    index++;
                }
            }
        }

        if (EquipmentDevourPresentation.Active)
        {
            // Entry i sits on row i + 1, again because row 0 is the chassis.
            for (int i = 0; i < itemInstances.Count; i++)
            {
                EquipmentDevourPresentation.Row(bottom.GetChild(i + 1).Find("Title").GetComponent<Text>(),
                    itemInstances[i].itemInstance);
            }
        }

        // For example, a CCE tank with three non-None holes gives 1 + 2 + 1 + 3 = 7 rows.
        this.curMaxCount = index;
    }


    private ItemType GetItemTypeByTankWeaponType(TankWeaponType ht)
    {
        // Maps a hole's weapon category to its item type; any other value falls back to TankMain.
        switch (ht)
        {
            case TankWeaponType.Main:
                return ItemType.TankMain;
            case TankWeaponType.Second:
                return ItemType.TankSecond;
            case TankWeaponType.Special:
                return ItemType.TankSpecial;
            default:
                return ItemType.TankMain;
        }
    }

    private void RefreshCenter()
    {
        transform.Find("Main").Find("Center").Find("TankName").GetComponent<Text>().text =
            StringUtil.GetTankName(this.tankId);
        // Child 1 of the preview root is treated as the previous tank model. It is hidden before
        // Destroy because Destroy only takes effect at the end of the frame, and the new model is
        // added in the same frame.
        if (TankLookRoot.GetChild(1) != null)
        {
            TankLookRoot.GetChild(1).gameObject.SetActive(false);
            Destroy(TankLookRoot.GetChild(1).gameObject);
        }

        // A new preview is built from the chassis config prefab, placed at the root's origin,
        // dressed with this tank's equipment and then scaled to fit the preview.
        GameObject go = Instantiate(this.tankConfig.gameObject);
        go.transform.SetParent(TankLookRoot);
        go.transform.localPosition = Vector3.zero;
        TransformUtil.SetTankInstance(go, this.tankStat);
        DiamondTankPresentation.FitPreview(go, TankLookRoot);

        float tankWeight = tankStat.GetWeightNow(true);
        float tankWeightMax = tankStat.GetWeightMax();
        // Free capacity is the maximum minus the current weight; for example, 20.00t - 17.50t
        // shows 2.50t, and the value goes negative when the current weight exceeds the maximum.
        float free = tankWeightMax - tankWeight;
        for (int i = 0; i < 4; i++)
        {
            Transform child = transform.Find("Main").Find("Center").Find("TankStat").GetChild(i);
            // The four stat rows are armor as current/max, current weight, maximum weight and free
            // capacity, in that order.
            if (i == 0) child.GetChild(1).GetComponent<Text>().text = $"{tankStat.sp}/{tankStat.GetSpMax()}";
            else if (i == 1) child.GetChild(1).GetComponent<Text>().text = $"{tankWeight.ToString("0.00")}t";
            else if (i == 2) child.GetChild(1).GetComponent<Text>().text = $"{tankWeightMax.ToString("0.00")}t";
            else if (i == 3) child.GetChild(1).GetComponent<Text>().text = $"{free.ToString("0.00")}t";
        }
    }

    private void RefreshTop()
    {
        // Top holds three tab markers at children 0–2 and their labels at children 3–5. The
        // selected column's marker is shown and its label turns red, while the others are hidden
        // and turned black.
        for (int i = 0; i < 3; i++)
        {
            if (arrowIndex == i)
            {
                transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(true);
                transform.Find("Main").Find("Top").GetChild(i + 3).GetComponent<Text>().color = ConstantSet.selectedRed;
            }
            else
            {
                transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(false);
                transform.Find("Main").Find("Top").GetChild(i + 3).GetComponent<Text>().color = Color.black;
            }
        }
    }
}
