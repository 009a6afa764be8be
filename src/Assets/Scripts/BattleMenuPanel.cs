/*
 * Runs the battle command menu for one of the local player's units at a time. A top bar of six
 * slots is moved with left and right and confirmed with A, and up to eight bottom rows show the
 * player's own units. Init fills two parallel eight-slot arrays from the battle manager. Active is
 * then called for each unit that must choose a command: it moves the blinking turn flag, picks a
 * default attack and redraws the bar. Update reads input only while this panel is activeUI, and
 * opening any sub-panel clears activeUI so the menu stays idle until a callback hands control
 * back. Once a command is registered, OnCommandGetTarget expands multi-shot commands into several
 * registrations. FlowNextCommand then hands the next unit to AI, a teammate or this menu, or ends
 * the command phase when no unit is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleMenuPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns the component that woke most recently and null before
    /// any has woken.
    /// </summary>
    private static BattleMenuPanel instance;

    /// <summary>
    /// Input gate. It equals this gameObject while the menu accepts input and is null while a
    /// sub-panel or message owns input. It is internal so other panels can hand control back by
    /// setting it again.
    /// </summary>
    internal GameObject activeUI;
    /// <summary>
    /// The unit whose command is being chosen. Active sets it and ReActive reuses it.
    /// </summary>
    Battler battler;
    /// <summary>
    /// Default attack for slot 0, recomputed by RefreshDefaultAtk. Null means the unit has no
    /// attack command at all, and confirming slot 0 then shows the no-weapon message.
    /// </summary>
    BattleCommand battleCommand;

    /// <summary>
    /// -1 means no slot is selected (before the first Active and after the phase ends). Values 0 to
    /// 5 map in OnPressEnter to attack, mount/dismount, skill, ammo or item, other, and escape.
    /// </summary>
    int cursorIndex = -1;
    /// <summary>
    /// Wrap bound for left/right movement. It matches the six Top rows that RefreshTop and
    /// RefreshCursor walk.
    /// </summary>
    int curPageMaxCount = 6;

    /// <summary>
    /// The Stat object in the active unit's bottom row. Update toggles it to make it blink.
    /// </summary>
    GameObject currentFlag;

    /// <summary>
    /// Seconds since the last blink toggle. It is reset to zero at each toggle.
    /// </summary>
    float timer = 0;

    public static BattleMenuPanel GetInstance()
    {
        return instance;
    }

	void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        // Must run before RefreshBottom so that rows 4 to 7 exist when more than four own units
        // will be listed.
        EnsureBottomRows();

        // Both arrays are cleared so no unit from an earlier call stays listed.
        for (int i = 0; i < 8; i++)
        {
            actorStatArr[i] = null;
            battlerArr[i] = null;
        }
        int ii = 0;
        // Only Player-team units owned by this client are taken, in battle-manager order. The
        // array index becomes the bottom row index, and both arrays stay in step.
        foreach (var battler in BattleManager.GetInstance().battlers)
        {
            // 终端只列出「本机/本队」的己方角色：不是我的（别人中继上来的）不进菜单。
            if (battler.battlerTeam == BattlerTeam.Player && TeamBattleClient.IsMyUnit(battler))
            {
                battlerArr[ii] = battler;
                actorStatArr[ii] = battler.actorStat;
                ii++;
                // The arrays and rows hold at most eight units, so any further own units are not
                // listed.
                if (ii >= 8) break;
            }
        }

        RefreshTop();
        RefreshBottom();
    }

    /// <summary>
    /// 战斗面板的底部行数不够时（己方角色超过 4 个），调整网格并把所有行缩小一半，
    /// 再复制第一行补到 8 行。只在人数 &gt;4 时才动。
    /// </summary>
    void EnsureBottomRows()
    {
        // Without a Bottom child there is nothing to resize.
        Transform bottomRoot = transform.Find("Bottom");
        if (bottomRoot == null) return;

        int count = 0;
        BattleManager manager = BattleManager.GetInstance();
        if (manager != null)
        {
            // Counts with the same filter Init uses, plus a null check, so the row count matches
            // the number of units Init will list.
            foreach (Battler b in manager.battlers)
            {
                if (b != null && b.battlerTeam == BattlerTeam.Player
                    && TeamBattleClient.IsMyUnit(b))
                {
                    count++;
                }
            }
        }
        Debug.Log("[TeamBattle] EnsureBottomRows playerCount=" + count + " rows=" + bottomRoot.childCount);
        // With four or fewer units the prefab layout is left untouched. Example: six units on a
        // four-row prefab enable the grid, halve every row and clone Row4 to Row7.
        if (count <= 4) return;

        GridLayoutGroup grid = bottomRoot.GetComponent<GridLayoutGroup>();
        if (grid != null)
        {
            grid.enabled = true;
            grid.cellSize = new Vector2(150f, 270f);
            grid.spacing = new Vector2(3f, 0f);
        }
        // 每行整体等比缩成一半，放得下更多行。
        foreach (Transform row in bottomRoot) row.localScale = new Vector3(0.5f, 0.5f, 1f);

        // Extra rows are only added up to eight, since the arrays never hold more.
        if (bottomRoot.childCount >= 8) return;
        // Rows are cloned after the scaling, so each copy of row 0 carries its halved local scale.
        Transform template = bottomRoot.GetChild(0);
        for (int i = bottomRoot.childCount; i < 8; i++)
        {
            GameObject newRow = Instantiate(template.gameObject, bottomRoot);
            newRow.name = "Row" + i;
        }
    }

    /// <summary>战斗显示名：优先用 battlerName，没有时按角色卡取。</summary>
    internal string BattleNameOf(Battler b)
    {
        // Order of preference: the battler's own name, then the name from its actor card, then an
        // empty string when nothing is available.
        if (b != null && !string.IsNullOrEmpty(b.battlerName)) return b.battlerName;
        if (b != null && b.actorStat != null) return DisplayNameOf(b.actorStat);
        return "";
    }

    /// <summary>按角色卡取战斗显示名。</summary>
    internal string BattleNameOf(ActorStat actorStat)
    {
        return DisplayNameOf(actorStat);
    }

    /// <summary>
    /// 这张角色卡的显示名：存档里有这个角色的名字就用它，没有才退回 id。
    /// </summary>
    internal string DisplayNameOf(ActorStat actorStat)
    {
        // The save's nameDic only decides whether ActorNameLookup is used. When the save, the
        // dictionary or the key is missing, the raw id is returned.
        if (actorStat == null) return "";
        SavePlayer save = SaveManager.GetSavePlayer();
        if (save != null && save.nameDic != null && save.nameDic.ContainsKey(actorStat.id))
        {
            return ActorNameLookup.Of(actorStat.id);
        }
        return actorStat.id;
    }

    /// <summary>
    /// Reopens the menu for the same unit. It is used after a mount change so the bar and the
    /// default attack reflect the new tank state.
    /// </summary>
    internal void ReActive()
    {
        Active(battler);
    }

    internal void Active(Battler battler)
    {
        Active(battler, false);
    }

    /// <summary>
    /// In viewer mode the menu opens only when serverDriven is true. The two-argument Active above
    /// always passes false.
    /// </summary>
    internal void Active(Battler battler, bool serverDriven)
    {
        // 观众终端：指令由服务端喊话，除非是服务端点名，本机一律不开菜单。
        if (BattleManager.ViewerMode && !serverDriven)
        {
            Debug.Log("[MB-MENU] 观众模式：本机不开菜单（等服务端 TurnStart 点名）单位=" + (battler != null ? battler.battlerName : "null"));
            return;
        }

        // The battler must be set first because RefreshCurrentBattler compares each unit against
        // it.
        this.battler = battler;
        RefreshCurrentBattler();

        // The cursor is reset to slot 0 before RefreshDefaultAtk, which only computes a default
        // while the cursor is on slot 0.
        cursorIndex = 0;

        // activeUI is set before RefreshTop so the selected slot is drawn live, with the cursor
        // shown and black text, rather than red.
        activeUI = gameObject;
        RefreshTop();

        RefreshDefaultAtk();
        GetInstance().RefershMenu();
    }

    /// <summary>
    /// Hides the flag of every living own unit, then records the active unit's flag as currentFlag
    /// so Update blinks only that one. The flag reads "S" when the unit is in a tank and "H" on
    /// foot. Flags come from RefreshBottom, so units without a row are skipped.
    /// </summary>
    private void RefreshCurrentBattler()
    {
        // 回合登记只认「我操作的那台（本机/本队）己方」：别人中继上来的再是己方也不能闪瓣光标、不能弹登记
        foreach (var battler in BattleManager.GetInstance().battlers)
        {
            if (battler.battlerTeam == BattlerTeam.Player && battler.GetHp() > 0
                && TeamBattleClient.IsMyUnit(battler) && battler.currentFlag != null)
            {
                battler.currentFlag.SetActive(false);
                if (battler == this.battler)
                {
                    currentFlag = battler.currentFlag;
                    battler.currentFlag.GetComponent<Text>().text = battler.tankStat != null ? "S" : "H";
                }
            }
        }
    }

    private BattleCommand GetDefatulBattleCommond()
    {
        // Requests page 0 with a page size of 1 from the attack list. Item2 is read as the count,
        // and a count of zero means no attack exists.
        var pair = battler.GetBattleCommandPageAtk(0, 1);
        if (pair.Item2 == 0)
        {
            return null;
        }
        else
        {
            return pair.Item1[0];
        }
    }

    private void RefreshDefaultAtk()
    {
        // Off slot 0, the preview on BattleCommandPanel is cleared instead.
        if (cursorIndex == 0)
        {
            BattleCommand lastBC = battler.GetLastAtkBattleCommand();

            if (lastBC == null)
            {
                battleCommand = GetDefatulBattleCommond();
            }
            else
            {
                // 我需要车上类型的直攻，人类上没法选
                if (battler.tankStat != null && (lastBC.originType == BattleCommanType.TankWeapon || lastBC.originType == BattleCommanType.TankComputer || lastBC.originType == BattleCommanType.TankFeature))
                {
                    battleCommand = lastBC;
                }
                else
                {
                    if (battler.tankStat != null)
                    {
                        battleCommand = GetDefatulBattleCommond();
                    }
                    else
                    {
                        if (lastBC.originType == BattleCommanType.HumanWeapon || lastBC.originType == BattleCommanType.HumanItem || lastBC.originType == BattleCommanType.HumanSkill)
                        {
                            battleCommand = lastBC;
                        }
                        else
                        {
                            battleCommand = GetDefatulBattleCommond();
                        }
                    }
                }
            }

            // 默认攻击不可用（弹药耗尽/装备破坏）时顺延到第一个可用的攻击指令
            if (battleCommand != null && !battleCommand.CheckCanUse())
            {
                BattleCommand fallback = BattleCommand.PickFirstUsableCommand(battler.GetBattleCommandPageAtk(0, 99).Item1);
                if (fallback != null)
                {
                    Debug.Log("[TeamBattle] 默认攻击格不可用" + BattleCommand.UnusableTagOf(battleCommand) + " → 顺延到 " + fallback.originType);
                    battleCommand = fallback;
                }
            }
            BattleCommandPanel.GetInstance().RefreshDefaultAtk(battleCommand);
        }
        else
        {
            BattleCommandPanel.GetInstance().RefreshDefaultAtk(null);
        }
    }

    public void RefreshBottom()
    {
        // Fills each row from three cases: a living battler gets full stats and becomes the row's
        // flag owner; a card-only or dead unit gets its name with "SI" and 0; an empty slot stays
        // visible with every field hidden.
        Transform trans_row_all = transform.Find("Bottom");

        // 先全部设置现实为false,再修改现实为需要的。有不需要的就不现实了
        foreach (Transform trans_row in trans_row_all)
        {
            // All rows are hidden first, so rows beyond the slots handled below stay hidden.
            trans_row.gameObject.SetActive(false);
        }

        // The minimum guards the case where EnsureBottomRows added no rows (four or fewer units).
        // Slots past the child count are not drawn.
        int rowCount = Mathf.Min(8, trans_row_all.childCount);
        for (int i = 0; i < rowCount; i++)
        {
            if (battlerArr[i] != null && battlerArr[i].GetHp() > 0)
            {
                Transform trans_row = trans_row_all.GetChild(i);

                trans_row.Find("BattleStat").GetComponent<BattleStatPanel>().Refresh(battlerArr[i]);

                trans_row.gameObject.SetActive(true);
                Battler c = battlerArr[i];
                // The row's Stat object becomes this battler's flag, which RefreshCurrentBattler
                // and Update use.
                c.currentFlag = trans_row.Find("Stat").gameObject;
                c.currentFlag.SetActive(false);

                trans_row.Find("Name").gameObject.SetActive(true);
                trans_row.Find("Name").GetComponent<Text>().text = BattleNameOf(c);

                // In a tank, the first label/value pair shows the "SP" label and GetSp, and the
                // second pair shows "HP" and GetHp. On foot only the second pair is visible,
                // labelled "HP".
                if (c.tankStat != null)
                {
                    trans_row.Find("TitleHP").gameObject.SetActive(true);
                    trans_row.Find("ValueHP").gameObject.SetActive(true);
                    trans_row.Find("TitleSP").gameObject.SetActive(true);
                    trans_row.Find("ValueSP").gameObject.SetActive(true);

                    trans_row.Find("TitleHP").GetComponent<Text>().text = "SP";
                    trans_row.Find("ValueHP").GetComponent<Text>().text = c.GetSp().ToString();
                    trans_row.Find("TitleSP").GetComponent<Text>().text = "HP";
                    trans_row.Find("ValueSP").GetComponent<Text>().text = c.GetHp().ToString();
                }
                else
                {
                    trans_row.Find("TitleHP").gameObject.SetActive(false);
                    trans_row.Find("ValueHP").gameObject.SetActive(false);
                    trans_row.Find("TitleSP").GetComponent<Text>().text = "HP";
                    trans_row.Find("ValueSP").GetComponent<Text>().text = c.GetHp().ToString();
                }
            }
            else if (actorStatArr[i] != null)
            {
                Transform trans_row = trans_row_all.GetChild(i);
                trans_row.gameObject.SetActive(true);
                ActorStat c = actorStatArr[i];
                // The Stat object is hidden directly here; the unit's flag is not reassigned.
                trans_row.Find("Stat").gameObject.SetActive(false);
                trans_row.Find("Name").GetComponent<Text>().text = BattleNameOf(c);

                trans_row.Find("TitleHP").gameObject.SetActive(false);
                trans_row.Find("ValueHP").gameObject.SetActive(false);

                trans_row.Find("TitleSP").GetComponent<Text>().text = "SI";
                trans_row.Find("ValueSP").GetComponent<Text>().text = "0";
            }
            else
            {
                Transform trans_row = trans_row_all.GetChild(i);
                trans_row.gameObject.SetActive(true);
                trans_row.Find("Stat").gameObject.SetActive(false);
                trans_row.Find("Name").gameObject.SetActive(false);
                trans_row.Find("TitleHP").gameObject.SetActive(false);
                trans_row.Find("ValueHP").gameObject.SetActive(false);
                trans_row.Find("TitleSP").gameObject.SetActive(false);
                trans_row.Find("ValueSP").gameObject.SetActive(false);
            }
        }
    }

    public bool IsUIEnable(GameObject uiobj)
    {
        // True only for the object currently holding input.
        if (uiobj == activeUI)
        {
            return true;
        }
        return false;
    }

    private void RefreshTop()
    {
        // In each slot, child 0 is the label and child 1 is the cursor marker. While a sub-panel
        // holds input, the selected slot hides its cursor and turns its label red, marking the
        // choice in progress.
        for (int i = 0; i < 6; i++)
        {
            Transform row = transform.Find("Top").GetChild(i);
            row.GetChild(0).GetComponent<Text>().color = Color.black;
            if (cursorIndex == i)
            {
                if (GetInstance().IsUIEnable(gameObject))
                {
                    row.GetChild(1).gameObject.SetActive(true);
                    row.GetChild(0).GetComponent<Text>().color = Color.black;
                }
                else
                {
                    row.GetChild(1).gameObject.SetActive(false);
                    row.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                row.GetChild(1).gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // Blinking runs before the input checks below, so the flag keeps blinking while a
        // sub-panel holds input. A toggle every 0.5 s gives one full blink per second.
        if (currentFlag != null)
        {
            timer += Time.deltaTime;
            if (!currentFlag.activeInHierarchy)
            {
                if (timer >= 0.5f)
                {
                    timer = 0;
                    currentFlag.SetActive(true);
                }
            }
            else
            {
                if (timer >= 0.5f)
                {
                    timer = 0;
                    currentFlag.SetActive(false);
                }
            }
        }

        // Input is read only while the panel is visible and holds activeUI.
        if (false == gameObject.activeInHierarchy)
        {
            return;
        }

        if (false == GetInstance().IsUIEnable(gameObject))
        {
            return;
        }

        // Only one input is handled per frame, in this order: B, A, left, right, up.
        if (InputManager.GetInstance().myJoystickController.bBtn.IsBattleClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            OnPressCancel();
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsBattleClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Wraps around: left from slot 0 goes to slot 5, and right from slot 5 goes to slot 0.
            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshTop();

            // Recomputes the default so the attack preview appears on slot 0 and clears elsewhere.
            RefreshDefaultAtk();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
            RefreshTop();

            RefreshDefaultAtk();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            // Up on slot 0 opens the full attack list instead of confirming the default. A null
            // battleCommand stands for having no attack at all.
            if (cursorIndex == 0)
            {
                AudioSEManager.GetInstance().OnCursorMove();

                if (battleCommand != null)
                {
                    GetInstance().activeUI = null;
                    RefreshCursor();

                    BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Atk, battler, null);
                }
                else
                {
                    // 因为没有装备武器所以不能OPEN攻击窗口
                    GetInstance().activeUI = null;
                    RefreshCursor();
                    // The message callback closes itself and returns input to this menu.
                    BattleMsgPanel.GetInstance().Open("没有装备武器", true, () =>
                    {
                        BattleMsgPanel.GetInstance().Close();
                        GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    }, true);
                }
            }
        }
    }

    void OnPressCancel()
    {
        // Asks the manager to undo the most recent player command. Nothing happens when there was
        // none to undo; otherwise the menu reopens for whichever unit NextCommandBattler now
        // returns.
        BattleCommand last = BattleManager.GetInstance().CancelLastPlayerCommond();
        if (last == null)
        {
            return;
        }
        else
        {
            Battler nb = BattleManager.GetInstance().NextCommandBattler();
            GetInstance().Active(nb);
        }
    }

    /// <summary>
    /// Same drawing as RefreshTop, but it finds the label and cursor by the names "Text" and
    /// "Cursor" instead of by child index.
    /// </summary>
    void RefreshCursor()
    {
        for (int i = 0; i < 6; i++)
        {
            Transform row = transform.Find("Top").GetChild(i);
            row.Find("Text").GetComponent<Text>().color = Color.black;
            if (cursorIndex == i)
            {
                if (GetInstance().IsUIEnable(gameObject))
                {
                    row.Find("Cursor").gameObject.SetActive(true);
                    row.Find("Text").GetComponent<Text>().color = Color.black;
                }
                else
                {
                    row.Find("Cursor").gameObject.SetActive(false);
                    row.Find("Text").GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                row.Find("Cursor").gameObject.SetActive(false);
            }
        }
    }

    void OnPressEnter()
    {
        if (cursorIndex == 0)
        {
            if (battleCommand != null)
            {
                // The preview is cleared and input is given up before any panel opens.
                BattleCommandPanel.GetInstance().RefreshDefaultAtk(null);

                GetInstance().activeUI = null;
                RefreshCursor();

                // Usability is checked again at confirm time. The fallback search uses the
                // command's user and does not look at battler.
                if (!battleCommand.CheckCanUse())
                {
                    // 默认武器此刻不可用 → 自动顺延到下一个可用指令；
                    // 完全没有可用武器才落到「辅助」指令
                    BattleCommand fallback = battleCommand.user != null
                        ? BattleCommand.PickFirstUsableCommand(battleCommand.user.GetBattleCommandPageAtk(0, 99).Item1) : null;
                    if (fallback != null)
                    {
                        battleCommand = fallback;
                        BattleCommandPanel.GetInstance().RefreshDefaultAtk(battleCommand);
                        Debug.Log("[TeamBattle] 默认攻击不可用 → 自动顺延到可用指令 " + fallback.originType + " b=" + (battler != null ? battler.battlerName : "?"));
                    }
                    else
                    {
                        Debug.LogWarning("[TeamBattle] 没有可用武器（弹药耗尽/装备破坏）→ 自动落到「辅助」（防御/掩护） b=" + (battler != null ? battler.battlerName : "?"));
                        var noiseMsg = BattleMsgPanel.GetInstance();
                        if (noiseMsg != null)
                            noiseMsg.Open("没有可用武器：弹药耗尽，已切到「辅助」（防御/掩护）", false, () => {
                            }, false);
                        // Slot 4 is selected so that the red highlight marks the "Other" slot
                        // whose panel is opened next.
                        cursorIndex = 4;
                        GetInstance().activeUI = null;
                        RefreshCursor();
                        BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Other, battler, null);
                        return;
                    }
                }

                // Choices are limited by the command's range before the target panel opens, and
                // that panel continues the flow.
                List<Battler> targets = BattleManager.GetInstance().GetCommandTargetChoices(battleCommand.user, battleCommand.originRange);
                BattleTargetPanel.GetInstance().Open(targets, battleCommand);
            }
            else
            {
                // 因为没有装备武器所以不能OPEN攻击窗口
                GetInstance().activeUI = null;
                RefreshCursor();
                BattleMsgPanel.GetInstance().Open("没有装备武器", true, () =>
                {
                    BattleMsgPanel.GetInstance().Close();
                    GetInstance().activeUI = gameObject;
                    RefreshCursor();
                }, true);
            }
        }
        else if (cursorIndex == 1)
        {
            // 「乘降」：车上 ↔ 车内。
            // 竞技场：只切换登记的乘车状态，不经 OnChangeUpdown。
            if (HunterArenaPreview.InOnlineMatch)
            {
                // In an online arena match, mounting only flips the registered ride state.
                // Mounting (want true when the unit is on foot) also needs CanMountArenaTank,
                // while dismounting has no such check.
                if (!HunterArenaPreview.ControlsEnabled)
                {
                    BattleMsgPanel.GetInstance().OpenAuto("竞技场按登记阵容出战", true, () => { }, 1.5f);
                    return;
                }
                bool want = battler.tankStat == null;
                if (want && !battler.CanMountArenaTank)
                {
                    BattleMsgPanel.GetInstance().OpenAuto("没有可乘坐的登记战车", true, () => { }, 1.5f);
                    return;
                }
                battler.SetArenaMounted(want);
                AudioSEManager.GetInstance().OnUpdownTank();
                // ReActive redraws the bar and the default attack for the new state, and
                // RefreshBottom redraws the row labels.
                ReActive();
                RefreshBottom();
                return;
            }

            // The report to the battle server sits in try/catch, so a failure is logged and the
            // local mount change still runs.
            try { MirrorBattleProduct.SubmitTankChange(battler); }
            catch (System.Exception e) { Debug.LogWarning("[Battle] 乘降上报战斗服失败（本机照旧）：" + e.Message); }

            GetInstance().activeUI = null;
            RefreshCursor();
            // Input stays with no panel until the mount change calls back. The callback then
            // reopens the menu and redraws the rows and the tank animation.
            battler.OnChangeUpdown(() =>
            {
                ReActive();
                GetInstance().RefreshBottom();
                battler.RefreshTankMaoyanAnim();
            });
        }
        else if (cursorIndex == 2)
        {
            AudioSEManager.GetInstance().OnCursorOK();
            GetInstance().activeUI = null;
            RefreshCursor();
            BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Skill, battler, null);
        }
        else if (cursorIndex == 3)
        {
            // 弹药和道具是一样的，只不过名字被我改了下。
            if (battler.tankStat != null)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                GetInstance().activeUI = null;
                RefreshCursor();
                BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Ammo, battler, null);
            }
            else
            {
                AudioSEManager.GetInstance().OnCursorOK();
                GetInstance().activeUI = null;
                RefreshCursor();
                BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Item, battler, null);
            }
        }
        else if (cursorIndex == 4)
        {
            AudioSEManager.GetInstance().OnCursorOK();
            GetInstance().activeUI = null;
            RefreshCursor();
            BattleCommandPanel.GetInstance().Open(BattleCommandPanelType.Other, battler, null);
        }
        else
        {
            AudioSEManager.GetInstance().OnCursorOK();
            GetInstance().activeUI = null;
            RefreshCursor();
            // Only slot 5 reaches this branch, because the cursor wraps within 0 to 5.
            StartCoroutine(OnPressEscapeCoroutine());
        }
    }

    public void RefershMenu()
    {
        // Relabels slot 3 to match the panel type OnPressEnter opens for it.
        if (battler != null && battler.tankStat != null)
        {
            // 坦克显示弹药
            transform.Find("Top").GetChild(3).GetChild(0).GetComponent<Text>().text = "炮弹";
        }
        else
        {
            // 人类显示道具
            transform.Find("Top").GetChild(3).GetChild(0).GetComponent<Text>().text = "工具";
        }
    }

    private IEnumerator OnPressEscapeCoroutine()
    {
        // Waits one fixed-update step before acting. If Forfeit returns true, no escape command is
        // registered.
        yield return new WaitForFixedUpdate();
        if (HunterArenaPreview.Forfeit(BattleManager.GetInstance())) yield break;
        BattleCommand bc = BattleCommand.NewForEscape(battler);
        // The escape command is registered and then passed on so that the flow advances to the
        // next unit.
        BattleManager.GetInstance().OnNewBattleCommand(bc.user, bc);
        GetInstance().OnCommandGetTarget(bc);
    }

    internal void OnCommandGetTarget(BattleCommand lastBC, Battler targetDefault = null)
    {
        // A remote-sync client that is not the host does not advance the command flow from here.
        if (TeamBattleClient.RemoteSyncMode && !TeamBattleClient.IsHostMode)
        {
            return;
        }

        // 「二门齐射」（affix_ermenqishe）：按炮位顺序给每门可用武器各登记一发。
        if (lastBC.originType == BattleCommanType.TankComputer && "affix_ermenqishe".Equals(lastBC.originId))
        {
            // The unit's registered commands are cleared, and the chosen command is replaced by
            // one registration per weapon shot.
            BattleManager.GetInstance().ClearBattlerCommand(lastBC.user);

            BattleCommand firstBC = null;
            if ("affix_ermenqishe".Equals(lastBC.originId))
            {
                int dualShots = 0;
                // Example: originTimes 2 with holes [null, A, B, C, null]. Hole 0 is skipped, A
                // and B use up the two shots, and C is never tried. A hole counts toward the quota
                // even when its shot cannot be used and is not registered.
                int targetShots = lastBC.originTimes > 0 ? lastBC.originTimes : 1;
                ItemInstance[] holes = lastBC.user != null && lastBC.user.tankStat != null ? lastBC.user.tankStat.holes : null;
                for (int hi = 0; holes != null && hi < 5 && dualShots < targetShots; hi++)
                {
                    ItemInstance iHole = holes[hi];
                    if (iHole == null) continue;
                    dualShots++;
                    BattleCommand bc = BattleCommand.NewForTankWeapon(lastBC.user, iHole, hi);
                    if (bc.CheckCanUse())
                    {
                        firstBC = bc;
                        // In a local arena, every shot aims at targetDefault when it is among the
                        // choices, otherwise at the first choice, or at nothing when no choice
                        // exists. Outside the arena, targets are drawn at random through the
                        // callback.
                        if (BattleRules.LocalArena)
                        {
                            // 竞技场：每发都瞄准选中的对象，没选中时取第一个可选目标
                            List<Battler> choices = BattleManager.GetInstance().GetCommandTargetChoices(bc.user, bc.originRange);
                            bc.arenaAim = (targetDefault != null && choices.Contains(targetDefault))
                                ? targetDefault
                                : (choices.Count > 0 ? choices[0] : null);
                            bc.targets = bc.arenaAim != null ? new List<Battler> { bc.arenaAim } : new List<Battler>();
                        }
                        else ActionUtil.GetRandomTargetsForBC(bc, (rlist) => { bc.targets = rlist; }, targetDefault);
                        BattleManager.GetInstance().OnNewBattleCommand(bc.user, bc);
                    }
                }
            }
            // When no shot was usable, an idle command is registered instead, and the recursive
            // call is what moves the flow on.
            if (firstBC == null)
            {
                // 没有一门可用武器（弹药耗尽/装备破坏）：本回合发呆，保证流程继续往下走
                Debug.LogWarning("[TeamBattle] 二门齐射：5 个穴里**没有一门可用武器**（弹药耗尽/破坏）→ 本回合发呆 b=" + (lastBC.user != null ? lastBC.user.battlerName : "?"));
                var noisedChalk = BattleMsgPanel.GetInstance();
                if (noisedChalk != null)
                    noisedChalk.Open("二门齐射：没有可用武器，本回合发呆", false, () => { }, false);
                BattleCommand idel = BattleCommand.NewForIdel(lastBC.user, "在发呆");
                BattleManager.GetInstance().OnNewBattleCommand(idel.user, idel);
                OnCommandGetTarget(idel);
            }
            else OnCommandGetTarget(firstBC);
        }
        // 「乱投」（技能 soldier_0003）：把道具按次数连续投出，目标沿用已选的。
        else if (lastBC.originType == BattleCommanType.HumanSkill && lastBC.skillInstance != null &&
                 "soldier_0003".Equals(lastBC.skillInstance.id))
        {
            // In an online arena with controls enabled, the expansion is skipped and the
            // registered skill command stands as it is.
            if (HunterArenaPreview.InOnlineMatch && HunterArenaPreview.ControlsEnabled)
            {
                FlowNextCommand();
                return;
            }
            BattleManager.GetInstance().ClearBattlerCommand(lastBC.user);

            BattleCommand firstBC = null;
            ItemInstance throwItem = lastBC.itemInstance;
            // Example: originTimes 3 registers three item commands that share the same targets
            // list. The loop stops early if NewForHumanItem returns null.
            int throwTimes = lastBC.originTimes > 0 ? lastBC.originTimes : 1;
            for (int t = 0; t < throwTimes && throwItem != null; t++)
            {
                BattleCommand bc = BattleCommand.NewForHumanItem(lastBC.user, throwItem);
                if (bc == null) break;
                bc.targets = lastBC.targets; // 目标已经挑过一回，直接沿用
                firstBC = bc;
                BattleManager.GetInstance().OnNewBattleCommand(bc.user, bc);
            }
            if (firstBC == null)
            {
                // 造不出投掷指令 → 改发呆，保证流程继续往下走
                Debug.LogWarning("[TeamBattle] 乱投：造不出投掷指令（道具实例为空/投掷次数为 0）→ 本回合发呆 b=" + (lastBC.user != null ? lastBC.user.battlerName : "?"));
                BattleCommand idel = BattleCommand.NewForIdel(lastBC.user, "在发呆");
                BattleManager.GetInstance().OnNewBattleCommand(idel.user, idel);
                OnCommandGetTarget(idel);
            }
            else
            {
                // firstBC holds the last throw created, and that throw carries the skill as
                // originSkillForUseTime.
                firstBC.originSkillForUseTime = lastBC.skillInstance;
                OnCommandGetTarget(firstBC);
            }
        }
        else FlowNextCommand();
    }

    /// <summary>
    /// Decides who commands next: AI auto-confirm, a remote teammate (host only) or this menu. When
    /// no unit remains, it closes the command phase.
    /// </summary>
    internal void FlowNextCommand()
    {
        // 观众终端：没有「下一个人登记指令」的环节
        if (BattleManager.ViewerMode) return;

        Battler battlerNext = BattleManager.GetInstance().NextCommandBattler();
        if (battlerNext != null)
        {
            // The "rest to AI" choice applies only to units not controlled remotely.
            if (BattleManager.GetInstance().AutoRestOfPhase && !TeamBattleClient.IsRemoteControlled(battlerNext))
            {
                // 已选「其余交由 AI」：剩余的本机角色自动出招
                BattleManager.GetInstance().AutoConfirm(battlerNext);
            }
            // 队友掌控的角色只走等待队友操作提示
            else if (TeamBattleClient.IsRemoteControlled(battlerNext) && TeamBattleClient.IsHostMode)
            {
                // Units of an offline teammate are confirmed at once instead of waiting on the
                // idle timer.
                if (TeamBattleClient.IsMateOffline(TeamBattleClient.OwnerOf(battlerNext)))
                {
                    // 队友已确认掉线：直接托管出招
                    Debug.Log("[TeamBattle] 队友已确认掉线 → 直接托管出招（跳过 20 秒窗口）" + TeamBattleClient.WhoOf(battlerNext));
                    BattleManager.GetInstance().AutoConfirm(battlerNext);
                    return;
                }

                if (BattleManager.GetInstance().AutoRestRemotePhase)
                {
                    // 队友已超时 → 后续远程阶段直接替队友出招
                    Debug.Log("[TeamBattle] 队友已超时 → 替队友自动出招（整队）" + TeamBattleClient.WhoOf(battlerNext));
                    BattleManager.GetInstance().AutoConfirm(battlerNext);
                }
                else
                {
                    // The turn notice is broadcast only outside the lockstep window; the idle
                    // timer starts either way.
                    if (!BattleManager.GetInstance().LockstepWindow)
                        TeamBattleClient.BroadcastAct(battlerNext, "yourTurn");
                    BattleManager.GetInstance().StartIdleTimer(battlerNext);
                }
            }
            else
            {
                // ハンターを操作できないときは自動で戦うモードに入る
                if (BattleManager.GetInstance().IsAiTakeover(battlerNext))
                {
                    BattleManager.GetInstance().AutoConfirm(battlerNext);
                    return;
                }

                // 不可操作的角色（canOperate==false）按状态自动出招
                ActorConfig autoActorConfig = DataUtil.GetActorConfigForBattle(battlerNext.actorStat.id);
                BattleCommand autoBC = null;
                if (autoActorConfig != null && autoActorConfig.canOperate == false) 
                {
                    if(battlerNext.GetBuffNum(BuffID.saniao) != null)
                    {
                        if (Random.Range(0f, 1f) < 0.1f)
                        {
                            autoBC = BattleCommand.NewForIdel(battlerNext, "正在撒尿！");
                        }
                    }

                    if(battlerNext.GetBuffNum(BuffID.anshichiyao) != null)
                    {
                        autoBC = battlerNext.GetAnshichuyaoBC();
                    }
                }

                if (autoBC != null)
                {
                    // 没有目标时先随机选目标再登记
                    if (autoBC.targets == null || autoBC.targets.Count == 0)
                    {
                        // Registration happens inside the callback, so it runs only after targets
                        // have been chosen.
                        ActionUtil.GetRandomTargetsForBC(autoBC, (rlist) => { autoBC.targets = rlist; BattleManager.GetInstance().OnNewBattleCommand(autoBC.user, autoBC); OnCommandGetTarget(autoBC); }, null);
                    }
                    else
                    {
                        BattleManager.GetInstance().OnNewBattleCommand(autoBC.user, autoBC);
                        OnCommandGetTarget(autoBC);
                    }
                }
                else
                {
                    // The idle timer starts after the menu opens, so an unanswered turn is
                    // confirmed automatically.
                    GetInstance().Active(battlerNext);
                    // 超时后自动替本机玩家出招
                    BattleManager.GetInstance().StartIdleTimer(battlerNext);
                }
            }
        }
        else
        {
            // No unit is left: the slot highlight and the blinking flag are cleared, the idle
            // timer is stopped, the phase is ended, and the manager is told that all commands are
            // in.
            cursorIndex = -1;
            RefreshCursor();

            if (currentFlag != null)
            {
                currentFlag.gameObject.SetActive(false);
            }
            currentFlag = null;

            BattleManager.GetInstance().StopIdleTimer();
            BattleManager.GetInstance().EndCommandPhase();

            BattleManager.GetInstance().OnPlayerOkAllCommand();
            return;
        }
    }

    /// <summary>
    /// index must lie from 0 to 7. Only battlerArr is updated, and the rows are redrawn right away.
    /// </summary>
    internal void OnAddBattlerPlayer(Battler battler, int index)
    {
        battlerArr[index] = battler;
        RefreshBottom();
    }
    /// <summary>
    /// Parallel arrays indexed by bottom row. Eight entries match the row cap in EnsureBottomRows
    /// and RefreshBottom.
    /// </summary>
    ActorStat[] actorStatArr = new ActorStat[8];
    Battler[] battlerArr = new Battler[8];
}
