/*
 * Shows one page of up to six battle commands of a chosen kind for a battler and turns the
 * confirmed choice into a target selection. Open resets the page, restores the cursor remembered
 * for that kind and calls RefreshPage. RefreshPage fetches the page from the battler, or from the
 * arena-filtered list in GetItemPage, and draws the rows in reverse child order. Update moves the
 * cursor, changes pages, cancels after a short delay or calls OnPressEnter. A first-level command
 * with a second menu reopens the panel with itself as originBC, and the second-level pick is
 * merged into it before BattleTargetPanel opens; Other commands are submitted directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;

public class BattleCommandPanel : MonoBehaviour
{
    private static BattleCommandPanel instance;
    private BattleCommandPanelType openType;
    public BtnAnim pageleft;
    public BtnAnim pageright;
    public static BattleCommandPanel GetInstance()
    {
        return instance;
    }
    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Index on the current page, with 0 as the first command. RefreshPage resets it to 0 when it
    /// is past the page's count.
    /// </summary>
    private int cursorIndex = 0;
    List<BattleCommand> list = new List<BattleCommand>();
    int pageIndex = 0;
    /// <summary>
    /// Number of commands on the shown page; up and down wrap within it.
    /// </summary>
    int curPageMaxCount = 0;
    /// <summary>
    /// Page count returned by the source; left and right wrap between 0 and pageMax - 1.
    /// </summary>
    int pageMax = 0;
    Battler battler;
    /// <summary>
    /// Set when a second-level list is opened from a first-level command. The choice made there is
    /// written into this command rather than used on its own.
    /// </summary>
    BattleCommand originBC;
    /// <summary>
    /// Last confirmed cursor index for each panel type, restored by Open so that a reopened list
    /// lands on the previous choice.
    /// </summary>
    Dictionary<BattleCommandPanelType, int> recordIndexDic = new Dictionary<BattleCommandPanelType, int>();


    public void Open(BattleCommandPanelType openType, Battler battler, BattleCommand originBC = null)
    {
        this.originBC = originBC;
        // 默认关闭默认坦克攻击
        pageIndex = 0;
        if (recordIndexDic.ContainsKey(openType))
        {
            cursorIndex = recordIndexDic[openType];
        }
        else
        {
            cursorIndex = 0;
        }
        this.battler = battler;
        this.openType = openType;
        // Set before RefreshPage so that its cursor pass runs with this panel as the battle menu's
        // active UI.
        BattleMenuPanel.GetInstance().activeUI = gameObject;
        // The default attack box is hidden on every Open; RefreshDefaultAtk shows it separately.
        transform.Find("DefaultAtk").gameObject.SetActive(false);
        // Other uses its own fixed layout and cannot be paged; every other type uses the six-row
        // List.
        if (openType == BattleCommandPanelType.Other)
        {
            transform.Find("List").gameObject.SetActive(false);
            transform.Find("Others").gameObject.SetActive(true);
            RefreshPage();
        }
        else
        {
            transform.Find("List").gameObject.SetActive(true);
            transform.Find("Others").gameObject.SetActive(false);
            RefreshPage();
        }
    }

    private void RefreshPage()
    {
        // 判空
        (List<BattleCommand>, int) pageRes = (null, 0);
        // pageRes stays (null, 0) for a type that has no branch below.
        string typeName = "";
        if (openType == BattleCommandPanelType.Atk)
        {
            // Each source is asked for page pageIndex at six per page and returns that page's
            // commands plus the total page count.
            pageRes = battler.GetBattleCommandPageAtk(pageIndex, 6);
            typeName = "攻击";
        }
        else if (openType == BattleCommandPanelType.SecondTankWeapon)
        {
            pageRes = battler.GetBattleCommandPageTankWeapon(pageIndex, 6);
            typeName = "坦克武器";
        }
        else if (openType == BattleCommandPanelType.SecondBattleItem)
        {
            pageRes = GetItemPage(true);
            typeName = "战斗道具";
        }
        else if (openType == BattleCommandPanelType.Item)
        {
            pageRes = GetItemPage(false);
            typeName = "道具";
        }
        else if (openType == BattleCommandPanelType.Other)
        {
            pageRes = battler.GetBattleCommandPageOthers(pageIndex, 6);
            typeName = "其他";
        }
        else if (openType == BattleCommandPanelType.Ammo)
        {
            pageRes = battler.GetBattleCommandPageAmmo(pageIndex, 6);
            typeName = "炮弹";
        }
        else if (openType == BattleCommandPanelType.Skill)
        {
            pageRes = battler.GetBattleCommandPageSkill(pageIndex, 6);
            typeName = "特技";
        }
        // 抽提出来判空Close打开文本
        if (pageRes.Item1.Count == 0)
        {
            // An empty page clears the active UI, hides the lists and shows a message built from
            // typeName. Dismissing the message reactivates the battle menu.
            BattleMenuPanel.GetInstance().activeUI = null;
            Close();
            BattleMsgPanel.GetInstance().Open("没有" + typeName, true, delegate
                {
                    BattleMsgPanel.GetInstance().Close();
                    BattleMenuPanel.GetInstance().ReActive();
                });
            return;
        }
        list = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        // 是否激活
        // 最大6个
        for (int i = 0; i < 6; i++)
        {
            // Rows are filled in reverse, with command i going to child 5 - i, so command 0 sits
            // in the sixth child.
            Transform child = transform.Find("List").Find("Main").GetChild(5 - i);
            // Every cursor is hidden here, and the RefreshCursor call at the end shows the one for
            // cursorIndex.
            child.Find("Cursor").gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                child.gameObject.SetActive(true);
                RenderListItem(child, pageRes, i);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        // Keeps a remembered index valid on a shorter page; for example, index 4 on a page of 3
        // becomes 0.
        if(cursorIndex >= curPageMaxCount)
        {
            cursorIndex = 0;
        }

        // Atk shows no page indicator. Other types show a 1-based page, so pageIndex 1 of 3 reads
        // "2/3".
        if(openType == BattleCommandPanelType.Atk)
        {
            transform.Find("List").Find("Main").Find("Page").gameObject.SetActive(false);
        }
        else
        {
            transform.Find("List").Find("Main").Find("Page").gameObject.SetActive(true);
            transform.Find("List").Find("Main").Find("Page").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        }
        // 朝向选中
        RefreshCursor();
    }

    // 联机赛道具：只列出可用数量大于0的道具。单机分页原样。
    private (List<BattleCommand>, int) GetItemPage(bool throwing)
    {
        // In an online arena match with controls enabled, all items are fetched as one page,
        // filtered to those with a positive arena count and paged here. Example: 8 usable items on
        // pageIndex 1 give GetRange(6, 2) and a page count of ceil(8/6) = 2. No usable items give
        // an empty list and 0 pages, so RefreshPage shows its empty message.
        if (HunterArenaPreview.InOnlineMatch && HunterArenaPreview.ControlsEnabled)
        {
            List<BattleCommand> all = throwing
                ? battler.GetBattleCommandPageBattleItem(0, int.MaxValue).Item1
                : battler.GetBattleCommandPageItem(0, int.MaxValue).Item1;
            BattleManager battle = BattleManager.GetInstance();
            List<BattleCommand> usable = all.FindAll(
                command => battle.AvailableArenaItemCount(command.itemInstance) > 0);
            return (usable.GetRange(Mathf.Min(usable.Count, pageIndex * 6),
                Mathf.Clamp(usable.Count - pageIndex * 6, 0, 6)),
                Mathf.CeilToInt(usable.Count / 6f));
        }
        // Outside that case, paging is left to the battler's own methods.
        if (!throwing)
        {
            return battler.GetBattleCommandPageItem(pageIndex, 6);
        }
        return battler.GetBattleCommandPageBattleItem(pageIndex, 6);
    }

    private void RefreshCursor()
    {
        // The Other layout checks two rows, with cursor i mapping to child curPageMaxCount - 1 -
        // i, reversed like the list.
        if (openType == BattleCommandPanelType.Other)
        {
            for (int i = 0; i < 2; i++)
            {
                Transform child = transform.Find("Others").Find("Main").GetChild(curPageMaxCount - 1 - i);
                if (cursorIndex == i)
                {
                    if (BattleMenuPanel.GetInstance().IsUIEnable(gameObject))
                    {
                        child.Find("Cursor").gameObject.SetActive(true);
                    }
                    else
                    {
                        child.Find("Cursor").gameObject.SetActive(false);
                    }
                }
                else
                {
                    child.Find("Cursor").gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Row i is child 5 - i, matching RefreshPage. Only the row at cursorIndex shows a
            // cursor, and only while the battle menu reports this panel enabled.
            for (int i = 0; i < 6; i++)
            {
                Transform child = transform.Find("List").Find("Main").GetChild(5 - i);
                if (cursorIndex == i)
                {
                    if (BattleMenuPanel.GetInstance().IsUIEnable(gameObject))
                    {
                        child.Find("Cursor").gameObject.SetActive(true);
                    }
                    else
                    {
                        child.Find("Cursor").gameObject.SetActive(false);
                    }
                }
                else
                {
                    child.Find("Cursor").gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Original colours of graphics greyed for the world boss, keyed by graphic, so that a reused
    /// row can be restored before it is redrawn.
    /// </summary>
    readonly Dictionary<Graphic, Color> worldBossTints = new Dictionary<Graphic, Color>();

    /// <summary>
    /// The order matters: restore any earlier grey, render the command, then dim for the world boss
    /// and add the unusable tag last, so that rendering does not overwrite either mark.
    /// </summary>
    private void RenderListItem(Transform child, (List<BattleCommand>, int) pageRes, int i)
    {
        BattleCommand bc = pageRes.Item1[i];
        Image image = child.GetChild(0).GetComponent<Image>();
        Text text1 = child.GetChild(1).GetComponent<Text>();
        Text text2 = child.GetChild(2).GetComponent<Text>();
        RestoreWorldBossTint(image, text1, text2);
        TransformUtil.RenderBattleCommand(bc, image, text1, text2);
        DimWorldBossSlot(bc, image, text1, text2);
        MarkUnusable(text1, text2, bc);
    }

    // 恢复之前记录的原色并从表中移除，让各自重算自己的灰显状态。
    private void RestoreWorldBossTint(params Graphic[] graphics)
    {
        foreach (Graphic graphic in graphics)
        {
            if (graphic != null && worldBossTints.TryGetValue(graphic, out Color original))
            {
                graphic.color = original;
                worldBossTints.Remove(graphic);
            }
        }
    }

    // 世界Boss战中被禁用的武器：记下原色，整格灰显。
    private void DimWorldBossSlot(BattleCommand command, params Graphic[] graphics)
    {
        if (!WorldBossBattle.IsWeaponDisabled(command))
        {
            return;
        }
        foreach (Graphic graphic in graphics)
        {
            if (graphic != null)
            {
                // Records the rendered colour before greying; RestoreWorldBossTint puts it back on
                // the next render of the same graphic.
                worldBossTints[graphic] = graphic.color;
                graphic.color = Color.gray;
            }
        }
    }

    // 不可用项：名字后面加上不可用标签，并灰显。
    private static void MarkUnusable(Text text1, Text text2, BattleCommand bc)
    {
        // With no tag the command stays as rendered. A tag is appended to the name and both texts
        // take a fixed grey, applied after world boss dimming.
        string tag = BattleCommand.UnusableTagOf(bc);
        if (string.IsNullOrEmpty(tag))
        {
            return;
        }
        Color gray = new Color(0.55f, 0.55f, 0.55f, 1f);
        if (text1 != null)
        {
            text1.text = text1.text + tag;
            text1.color = gray;
        }
        if (text2 != null)
        {
            text2.color = gray;
        }
    }

    public void RefreshDefaultAtk(BattleCommand battleCommand)
    {
        // A null command hides the default attack box, and the panel object is activated in either
        // case.
        bool valid = battleCommand != null;

        gameObject.SetActive(true);
        transform.Find("DefaultAtk").gameObject.SetActive(valid);
        if (valid)
        {
            Image image = transform.Find("DefaultAtk").Find("Item").GetChild(0).GetComponent<Image>();
            Text text1 = transform.Find("DefaultAtk").Find("Item").GetChild(1).GetComponent<Text>();
            Text text2 = transform.Find("DefaultAtk").Find("Item").GetChild(2).GetComponent<Text>();
            RestoreWorldBossTint(image, text1, text2);
            TransformUtil.RenderBattleCommand(battleCommand, image, text1, text2);
            DimWorldBossSlot(battleCommand, image, text1, text2);
            MarkUnusable(text1, text2, battleCommand);
        }
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy) // 隐藏且不再Update
            return;

        if (!BattleMenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.aBtn.IsBattleClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // Cleared before RefreshCursor so that the cursor pass runs with no active battle UI,
            // and before OnPressEnter, which may give it to another panel.
            BattleMenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsBattleClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            StartCoroutine(OnCancelCoroutine());
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Up lowers the index, which matches the visual order because rows are reversed. Up
            // wraps from 0 to the last command, and down wraps back to 0.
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
            // Paging is ignored for Other. Left from page 0 goes to pageMax - 1 and right past the
            // last page goes to 0; RefreshPage then refetches and keeps cursorIndex where it fits.
            if (openType != BattleCommandPanelType.Other)
            {
                AudioSEManager.GetInstance().OnCursorMove();
                pageleft.Active();
                pageIndex--;
                if (pageIndex < 0)
                {
                    pageIndex = pageMax - 1;
                }
                RefreshPage();
            }
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            if (openType != BattleCommandPanelType.Other)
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

    IEnumerator OnCancelCoroutine()
    {
        // Waits 0.1 seconds before closing and returning control to the battle menu.
        yield return new WaitForSeconds(0.1f);
        Close();
        BattleMenuPanel.GetInstance().ReActive();
    }

    private void Close()
    {
        transform.Find("List").gameObject.SetActive(false);
        transform.Find("DefaultAtk").gameObject.SetActive(false);
        transform.Find("Others").gameObject.SetActive(false);
    }

    private void OnPressEnter()
    {
        // Only the child lists are hidden, so the panel object stays active and a second-level
        // Open can redraw on it.
        Close();
        // 记录
        if (recordIndexDic.ContainsKey(openType))
        {
            recordIndexDic[openType] = cursorIndex;
        }
        else
        {
            recordIndexDic.Add(openType, cursorIndex);
        }
        if (openType == BattleCommandPanelType.Other)
        {
            StartCoroutine(OnPressOtherCoroutine());
            return;
        }
        // 其它
        BattleCommand bc = list[cursorIndex];
        // 判断是否可以使用
        if (!bc.CheckCanUse(true))
        {
            // A command that fails CheckCanUse ends here, with the lists hidden and activeUI left
            // null.
            return;
        }


        BattleCommand originBC = this.originBC;

        // At the first level, a command with a second menu reopens this panel on the tank weapon
        // or battle item list and passes itself as originBC. Any other command is recorded as the
        // last attack and goes straight to target selection with its own range.
        if (originBC == null)
        {
            if (bc.secondMenuType == BattleCommandSecondMenuType.TankWeapon)
            {
                Open(BattleCommandPanelType.SecondTankWeapon, bc.user, bc);
            }
            else if (bc.secondMenuType == BattleCommandSecondMenuType.BattleItem)
            {
                Open(BattleCommandPanelType.SecondBattleItem, bc.user, bc);
            }
            else
            {
                // 记录上一次攻击
                bc.user.RecordLastAtkBC(bc);
                List<Battler> targetChoices = BattleManager.GetInstance().GetCommandTargetChoices(bc.user, bc.originRange);
                BattleTargetPanel.GetInstance().Open(targetChoices, bc);
            }
        }
        else
        {
            // At the second level, the chosen item is merged into originBC according to its skill
            // id, and targets are then picked with originBC's user and range.
            string skillInstanceId = originBC != null && originBC.skillInstance != null ? originBC.skillInstance.id : null;
            ItemData itemData = null;
            if (bc != null && bc.itemInstance != null)
            {
                // itemData stays null when the item id is missing from itemDataDic, and that case
                // skips both hunter branches.
                DataUtil.itemDataDic.TryGetValue(bc.itemInstance.id, out itemData);
            }
            // 道具实例存在却查不到配置：留警告，本条特技按原样执行。
            if (itemData == null && bc != null && bc.itemInstance != null)
            {
                Debug.LogWarning("[BattleCommandPanel] 二级菜单选中的道具 " + bc.itemInstance.id + " 没有配置（两端版本不一致/热更缺失）→ 本条特技按原样执行");
            }
            if ("hunter_0002".Equals(skillInstanceId) && itemData != null)
            {
                // hunter_0002: originBC takes the item's weapon data, and originTimes and
                // originTimesMod both equal the item's attack times.
                originBC.itemInstance = bc.itemInstance;
                originBC.originTimes = itemData.GetAttackTimes(bc.itemInstance, out originBC.doubleAffixTriggered);
                originBC.originTimesMod = originBC.originTimes;
                originBC.originRange = itemData.attackRange;
                originBC.originType = BattleCommanType.TankWeapon;
                originBC.originId = itemData.id;
                originBC.holeIndex = bc.holeIndex;
            }
            else if ("hunter_0003".Equals(skillInstanceId) && itemData != null)
            {
                // hunter_0003: the attack times are multiplied by the skill value. Example: attack
                // times 2 and a value of 3 give originTimes 6 and originTimesMod 2.
                originBC.itemInstance = bc.itemInstance;
                int playerPropertyValue = DataUtil.hunter_0003(originBC.skillInstance);
                int perAtk = itemData.GetAttackTimes(bc.itemInstance, out originBC.doubleAffixTriggered);
                originBC.originTimes = perAtk * playerPropertyValue;
                originBC.originTimesMod = perAtk;
                originBC.originRange = itemData.attackRange;
                originBC.originType = BattleCommanType.TankWeapon;
                originBC.originId = itemData.id;
                originBC.holeIndex = bc.holeIndex;
            }
            else if ("soldier_0003".Equals(skillInstanceId))
            {
                // soldier_0003: only the item and a skill-derived originTimes are set, and range
                // and type stay as they were. Any other skill id leaves originBC unchanged.
                int perBattleCmdTimes = DataUtil.soldier_0003(originBC.skillInstance);
                originBC.originTimes = perBattleCmdTimes;
                originBC.itemInstance = bc.itemInstance;
            }
            // The second-level command, not originBC, is recorded as the last attack.
            bc.user.RecordLastAtkBC(bc); // 记录上一次攻击
            List<Battler> targetChoices = BattleManager.GetInstance().GetCommandTargetChoices(originBC.user, originBC.originRange);
            BattleTargetPanel.GetInstance().Open(targetChoices, originBC);
        }
    }

    IEnumerator OnPressOtherCoroutine()
    {
        // Waits one fixed update, then submits the chosen Other command with a null target and no
        // target selection.
        yield return new WaitForFixedUpdate();

        BattleCommand bc = list[cursorIndex];

        BattleManager.GetInstance().OnNewBattleCommand(bc.user, bc);
        BattleMenuPanel.GetInstance().OnCommandGetTarget(bc, null);
    }
}
