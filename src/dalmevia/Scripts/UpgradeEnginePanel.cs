/*
 * Lets the player swap an equipped engine for a later model in its upgrade chain and pick a new
 * engine level, then prices and applies the change. Open records the item as originItem and makes
 * a working copy, upgradeItem, then builds the chain list and draws it. Update moves the cursor
 * over models with up/down and steps the copy's level with left/right. Each redraw reads
 * cursorIndex, upgradeList and upgradeItem together. Confirming opens a ChoicePanel, and accepting
 * charges gold, writes the chosen id and level onto originItem, and reopens from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UpgradeEnginePanel : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so GetInstance returns null until this object has awoken.
    /// </summary>
    private static UpgradeEnginePanel instance;

    public BtnAnim pageleft;
    public BtnAnim pageright;

    private int cursorIndex;
    private int curPageMaxCount;
    private string engineId;
    private ItemInstance originItem;
    private ItemInstance upgradeItem;
    private int newEngineLevel;


    private Slider slider;

    private List<ItemData> upgradeList = new List<ItemData>();
    /// <summary>
    /// Town price multiplier, refreshed on each Open and applied as the last step of
    /// GetUpgradeMoney.
    /// </summary>
    private float consumeRate = 1f;

    public static UpgradeEnginePanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void ReOpen(int cursorIndex = 0)
    {
        // Reopens on the same originItem, so after a confirmed upgrade the chain is rebuilt from
        // the newly written id and earlier models no longer appear.
        Open(originItem, cursorIndex);
    }
    public void Open(ItemInstance itemInstance, int cursorIndex = 0)
    {
        consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();
        GameManager.GetInstance().isPause = true;
        slider = transform.Find("Center").GetChild(0).Find("Slider").GetComponent<Slider>();
        this.cursorIndex = cursorIndex;
        this.engineId = itemInstance.id;
        this.originItem = itemInstance;
        // Left/right edits go to this copy only; originItem keeps its id and level until the
        // upgrade is confirmed, so cost and defense compare old against new.
        this.upgradeItem = itemInstance.Copy();
        newEngineLevel = originItem.engineLevel;

        // Registering as activeUI is what lets Update accept input, since Update checks IsUIEnable
        // against it.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshMoney();
        gameObject.SetActive(true);

        // The list must exist before RefreshPage, which indexes it with cursorIndex.
        upgradeList = GetEngineItemList();
        curPageMaxCount = upgradeList.Count;
        RefreshPage();
        RefreshTalk();
    }

    void RefreshTalk(string text = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            text = "：想怎么改造？\n：上下选择型号\n：左右选择防御\n：A键确定";
        }
        transform.Find("Bottom").Find("Content").GetChild(0).GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Follows the upgradeEngineId links from the current engine, so index 0 is always the current
    /// model and each next entry is its successor, stopping at the first entry with an empty
    /// successor. Example: A→B→C with C empty gives [A, B, C]. An id missing from itemDataDic makes
    /// the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    internal List<ItemData> GetEngineItemList()
    {
        var res = new List<ItemData>();
        string curId = engineId;
        while (true)
        {
            var itemData = DataUtil.itemDataDic[curId];
            res.Add(itemData);
            if (string.IsNullOrEmpty(itemData.upgradeEngineId))
            {
                break;
            }
            curId = itemData.upgradeEngineId;
        }
        return res;
    }


    private void RefreshPage()
    {

        // The layout has five rows; rows past the chain length are hidden.
        for (int i = 0; i < 5; i++)
        {

            var item = transform.Find("Main").GetChild(i);
            // Child 0 is the cursor marker; it is cleared here and set again by RefreshCursor.
            item.GetChild(0).gameObject.SetActive(false);

            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                RenderListItem(item, i);
            }
            else
            {
                item.gameObject.SetActive(false);

            }

        }
        // Clamps a cursor passed to Open or ReOpen that points past the chain, e.g. index 3 on a
        // two-model chain becomes 1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        RefreshCursor();
        RefreshUpgradeInfo();
    }

    private void RefreshCursor()
    {
        RefreshTalk();
        for (int i = 0; i < 5; i++)
        {
            var item = transform.Find("Main").GetChild(i);
            item.GetChild(1).GetComponent<Text>().color = Color.white;
            // While another panel holds activeUI, the selected row shows no marker and red text,
            // marking where the choice was made.
            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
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

        // Cost, defense, slider and weights all depend on the selected model, so every cursor move
        // recomputes them.
        RefreshUpgradeMoney();
        RefreshUpgradeInfo();

    }

    void RefreshUpgradeInfo()
    {
        var centerPanel = transform.Find("Center").GetChild(0);
        centerPanel.Find("Value1").GetComponent<Text>().text = originItem.GetEngineDef() + "";
        centerPanel.Find("Value2").GetComponent<Text>().text = upgradeItem.GetEngineDef() + "";

        var maxUpgradeLevel = GetUpgradeLevelMax();
        // The fill shows the copy's level against the selected model's cap, e.g. level 3 of max 10
        // gives 0.3.
        slider.value = (float)upgradeItem.engineLevel / maxUpgradeLevel;

        var selectItem = upgradeList[cursorIndex];
        var rightPanel = transform.Find("Right");
        // Three columns: the selected model's value, the current item's weight, and the projected
        // weight from GetUpgradeWeight.
        rightPanel.GetChild(2).GetChild(1).GetComponent<Text>().text = selectItem.value.ToString("0.00") + "t";
        rightPanel.GetChild(4).GetChild(1).GetComponent<Text>().text = originItem.GetEngineWeight().ToString("0.00") + "t";
        rightPanel.GetChild(6).GetChild(1).GetComponent<Text>().text = GetUpgradeWeight().ToString("0.00") + "t";
    }

    private float GetUpgradeWeight()
    {
        // Weight grows 3% per level of the working copy: a 2.00t model at level 5 gives 2.00 ×
        // 1.15 = 2.30t.
        return upgradeList[cursorIndex].weight * (1 + 0.03f * upgradeItem.engineLevel);
    }

    private void RefreshUpgradeMoney()
    {
        var selectItem = upgradeList[cursorIndex];
        var money = GetUpgradeMoney(selectItem);
        transform.Find("Center").GetChild(1).GetChild(1).GetComponent<Text>().text = money + "G";
    }

    void OnPressEnter()
    {
        var itemData = upgradeList[cursorIndex];
        int gold = GetUpgradeMoney(itemData);
        // A cost of zero is treated as nothing to change; the prompt shows for one second and then
        // reverts to the default text.
        if (gold == 0)
        {
            RefreshTalk("要准备改什么？");
            StoryHelper.Wait(1f, () =>
            {
                RefreshTalk();
            });
            return;
        }

        if (SaveManager.GetSavePlayer().gold < gold)
        {
            RefreshTalk("钱不够...");
            StoryHelper.Wait(1f, () =>
            {
                RefreshTalk();
            });
            return;
        }
        // When the reporter is not ready, the press is dropped with no message.
        if (!TorsaVia.EquipmentOperationReporter.Ready(originItem))
        {
            return;
        }

        List<ChoiceItem> choice = new List<ChoiceItem>();
        choice.Add(new ChoiceItem("确定", () =>
        {
            // Begin may return null; the note is filled only when it did not, but Complete is
            // called either way with the charged gold.
            TorsaVia.EquipmentOperationReport netReport = TorsaVia.EquipmentOperationReporter.Begin("engine", originItem);
            // Gold is deducted only inside the confirm action, so choosing the second option never
            // charges.
            SaveManager.GetSavePlayer().gold -= gold;
            originItem.id = itemData.id;
            originItem.engineLevel = upgradeItem.engineLevel;
            if (netReport != null)
            {
                netReport.note = "engineLevel=" + originItem.engineLevel + ";itemId=" + originItem.id;
            }
            TorsaVia.EquipmentOperationReporter.Complete(netReport, originItem, gold, 0, null);
            AudioSEManager.GetInstance().OnRepair();
            SaveManager.GetSavePlayer().OnTujianItem(originItem);
            ChoicePanel.GetInstance().Close();
            // ReOpen restores activeUI and rebuilds the list from the updated originItem; the talk
            // text is set after it because Open resets it to the default.
            ReOpen();
            RefreshTalk("：改造成功\n还要改造吗？");
        }));
        choice.Add(new ChoiceItem("算了", () =>
        {
            ChoicePanel.GetInstance().Close();
            ReOpen();
            RefreshTalk("：哦豁！\n不买点什么吗？");
        }));
        ChoicePanel.GetInstance().Open(choice);
        // Clearing activeUI stops Update from reading input while the choice is open, and the
        // RefreshCursor that follows draws the selection in red.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        RefreshTalk(":确定要改造吗？");
    }

    /// <summary>
    /// Cost is the model price from MathUtil, comparing the selected model with the chain's first,
    /// plus the absolute gap between the defense prices of the old and chosen levels, scaled by
    /// consumeRate and rounded. Example: base 1000, level prices 200 and 500, rate 1.2 gives (1000
    /// + 300) × 1.2 = 1560G. Because of Abs, a level change costs the same in either direction for
    /// the same price gap.
    /// </summary>
    private int GetUpgradeMoney(ItemData itemData)
    {
        int baseMoney = MathUtil.GetUpgradeEngineBaseMoney(itemData, upgradeList[0]);
        int originDefMoney = MathUtil.GetUpgradeEngineDefMoney(originItem.engineLevel);
        int upgradeDefMoney = MathUtil.GetUpgradeEngineDefMoney(upgradeItem.engineLevel);
        int subWeight = System.Math.Abs(originDefMoney - upgradeDefMoney);
        var chargeGold = baseMoney + subWeight;
        return (int)System.Math.Round(chargeGold * consumeRate);
    }


    void Update()
    {

        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (MenuPanel.GetInstance().IsUIEnable(gameObject) == false)
        {
            return;
        }

        // All navigation is ignored on a frame where X is clicked.
        if (!InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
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
                // The level floors at 0, while the right arrow caps it at the selected model's
                // upgradeEngineMax. Moving the cursor to a model with a lower cap does not lower a
                // level already set.
                upgradeItem.engineLevel--;
                if (upgradeItem.engineLevel < 0)
                {
                    upgradeItem.engineLevel = 0;
                }
                RefreshCursor();
                RefreshUpgradeInfo();
            }
            else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
            {
                AudioSEManager.GetInstance().OnCursorMove();
                pageright.Active();
                var maxUpgradeLevel = GetUpgradeLevelMax();
                if (upgradeItem.engineLevel < maxUpgradeLevel)
                {
                    upgradeItem.engineLevel++;
                }
                RefreshCursor();
                RefreshUpgradeInfo();

            }

        }
    }


    /// <summary>
    /// The cap comes from the model under the cursor, not from the current engine.
    /// </summary>
    private int GetUpgradeLevelMax()
    {
        return upgradeList[cursorIndex].upgradeEngineMax;
    }

    void RenderListItem(Transform item, int i)
    {
        var itemData = upgradeList[i];
        item.GetChild(1).GetComponent<Text>().text = StringUtil.GetNameById(itemData.id);
        // The row price shows only the base model price, without the level difference or
        // consumeRate.
        item.GetChild(2).GetComponent<Text>().text = MathUtil.GetUpgradeEngineBaseMoney(itemData, upgradeList[0]) + "G";
    }

    private void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold + "";
    }

    /// <summary>
    /// Hands control back to the equipment list panel through its ReOpen; the pause flag is left as
    /// it was.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        TankEquipListPanel.GetInstance().ReOpen();
    }



}
