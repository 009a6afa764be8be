/*
 * Lets the player pick the target of a battle command by moving a cursor over candidate battlers.
 * Open clones a template child into one cursor per candidate, places each cursor at its battler's
 * screen position, stores it on the battler, and makes the panel the battle menu's active UI.
 * While the panel is that active UI, Update moves between cursors with the arrows, cancels with B,
 * and on A builds the target list from the command's range and passes the command to BattleManager
 * and the menu. For line, sector and circle ranges, the highlighted target opens a range preview
 * whose callback stores the battlers it covers. For all-enemy and all-friend ranges the highlight
 * cycles on its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleTargetPanel : MonoBehaviour
{
    private static BattleTargetPanel instance;
    /// <summary>
    /// Index into list of the highlighted battler; Update resets it to 0 if it falls outside the
    /// list.
    /// </summary>
    private int cursorIndex = 0;
    private List<Battler> list;
    /// <summary>
    /// Battlers covered by the latest line, sector or circle preview, written by the preview
    /// callbacks in RefreshCursor; when null, a range command falls back to the highlighted
    /// battler.
    /// </summary>
    private List<Battler> rangeSelectList;

    private BattleCommand battleCommand;
    /// <summary>
    /// Collects frame time for the 0.05-second cursor cycling used by all-target commands.
    /// </summary>
    float timer = 0;

    /// <summary>
    /// 初始化战斗目标选择面板
    /// </summary>
    /// <param name="list"></param>
    /// <param name="battleCommand"></param>
    public void Open(List<Battler> list, BattleCommand battleCommand)
    {
        this.battleCommand = battleCommand;
        this.list = list;
        cursorIndex = 0;
        // The transform returned by TransformUtil.Clear serves as the template that is cloned for
        // each cursor.
        var cursor = TransformUtil.Clear(transform);
        BattleMenuPanel.GetInstance().activeUI = this.gameObject;
        gameObject.SetActive(true);
        foreach (var item in list)
        {
            var aim = Instantiate(cursor.gameObject);
            aim.transform.SetParent(transform);
            aim.transform.localScale = Vector3.one;
            aim.SetActive(false);
            // Screen-pixel coordinates from the main camera are written straight into the cursor's
            // anchoredPosition.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(item.GetDefAnimPos(false));
            aim.GetComponent<RectTransform>().anchoredPosition = screenPos;
            // Each battler keeps its own cursor, which RefreshCursor and SelectNextTarget read
            // back through the battler.
            item.targetCursor = aim;
        }
        RefreshCursor();
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);

    }

    public static BattleTargetPanel GetInstance()
    {
        return instance;
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        // Input is ignored while the battle menu reports this panel as not enabled, so only the
        // enabled UI reacts.
        if (!BattleMenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        // An empty list closes the range previews and the target name, hides the panel and
        // reactivates the menu, just as a cancel does.
        if (list == null || list.Count == 0)
        {
            RangeSelectSector.GetInstance().Close();
            RangeSelectLine.GetInstance().Close();
            RangeSelectCircle.GetInstance().Close();
            BattleCanvasManager.GetInstance().ShowTargetName(null, null, null);
            Close();
            BattleMenuPanel.GetInstance().ReActive();
            return;
        }
        if (cursorIndex >= list.Count || cursorIndex < 0)
        {
            cursorIndex = 0;
        }


        // All-target commands step the highlight through every cursor each 0.05 seconds, e.g. with
        // three targets the visible cursor goes 0, 1, 2, 0. This path does not call RefreshCursor,
        // so the target name shown stays as it was.
        if (battleCommand.originRange == AttackRange.AllEnemy || battleCommand.originRange == AttackRange.AllFriend)
        {
            timer += Time.deltaTime;
            if (timer >= 0.05f)
            {
                timer = 0;
                list[cursorIndex].targetCursor.gameObject.SetActive(false);
                cursorIndex += 1;
                if (cursorIndex >= list.Count)
                {
                    cursorIndex = 0;
                }
                list[cursorIndex].targetCursor.gameObject.SetActive(true);
            }
        }


        // At most one input is handled per frame: the arrows are checked first, then B, then A.
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            SelectNextTarget(Vector3.up);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            SelectNextTarget(Vector3.down);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            SelectNextTarget(Vector3.left);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            SelectNextTarget(Vector3.right);
        }

        else if (InputManager.GetInstance().myJoystickController.bBtn.IsBattleClick())
        {
            RangeSelectSector.GetInstance().Close();
            RangeSelectLine.GetInstance().Close();
            RangeSelectCircle.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorCancel();
            BattleCanvasManager.GetInstance().ShowTargetName(null, null, null);
            Close();
            BattleMenuPanel.GetInstance().ReActive();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsBattleClick())
        {
            RangeSelectSector.GetInstance().Close();
            RangeSelectLine.GetInstance().Close();
            RangeSelectCircle.GetInstance().Close();
            BattleMenuPanel.GetInstance().activeUI = null;
            AudioSEManager.GetInstance().OnCursorOK();
            BattleCanvasManager.GetInstance().ShowTargetName(null, null, null);
            Close();
            // Single and self ranges target the highlighted battler, all-target ranges target the
            // whole list, and line, circle and sector ranges target the preview's battlers. Any
            // other range leaves the list empty.
            List<Battler> battlerList = new List<Battler>();
            if (battleCommand.originRange == AttackRange.SingleEnemy || battleCommand.originRange == AttackRange.SingleFriend)
            {
                battlerList.Add(list[cursorIndex]);
            }
            else if (battleCommand.originRange == AttackRange.AllEnemy || battleCommand.originRange == AttackRange.AllFriend)
            {
                battlerList.AddRange(list);
            }
            else if (battleCommand.originRange == AttackRange.Self)
            {
                battlerList.Add(list[cursorIndex]);
            }
            else if (battleCommand.originRange == AttackRange.ThroughEnemy || battleCommand.originRange == AttackRange.CircleEnemy || battleCommand.originRange == AttackRange.SectorEnemy)
            {
                if (rangeSelectList != null)
                {
                    battlerList.AddRange(rangeSelectList);
                }
                else
                {
                    battlerList.Add(list[cursorIndex]);
                }
            }
            // arenaAim is always the highlighted battler, whatever the range.
            battleCommand.arenaAim = list[cursorIndex];
            battleCommand.targets = battlerList;
            // The command goes to BattleManager first, and then the menu is told which battler was
            // picked.
            BattleManager.GetInstance().OnNewBattleCommand(battleCommand.user, battleCommand);
            BattleMenuPanel.GetInstance().OnCommandGetTarget(battleCommand, list[cursorIndex]);
            return;
        }
    }

    /// <summary>
    /// Moves the cursor in three passes over cursor positions. It first takes the nearest target
    /// with a positive dot product against the pressed direction, so diagonals count for both of
    /// their axes. Failing that, it takes the farthest target lying exactly along the opposite
    /// axis. Failing that, it takes the farthest target anywhere on the opposite side. If all three
    /// passes find nothing, the cursor stays where it is.
    /// </summary>
    private void SelectNextTarget(Vector3 direction)
    {
        if (list.Count == 0) return;

        var currentPos = list[cursorIndex].targetCursor.gameObject.transform.position;
        int closestIndex = cursorIndex;
        float closestDist = float.MaxValue;
        bool found = false;

        // 1. 尝试在严格方向上寻找目标
        for (int i = 0; i < list.Count; i++)
        {
            if (i == cursorIndex) continue;

            Vector3 toTarget = list[i].targetCursor.gameObject.transform.position - currentPos;
            // 点积大于0表示在方向的一侧（前方或侧方）
            if (Vector3.Dot(toTarget.normalized, direction) > 0)
            {
                float dist = Vector3.Distance(currentPos, list[i].targetCursor.gameObject.transform.position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestIndex = i;
                    found = true;
                }
            }
        }

        // 2. 如果当前方向无目标，尝试反方向循环（选择反方向上最远的敌人）
        if (!found)
        {
            // 重置查找
            closestIndex = cursorIndex;
            // Reset to 0 because this pass keeps the farthest match instead of the nearest.
            closestDist = 0;

            Vector3 opposite = GetOtherDirection(direction);

            for (int i = 0; i < list.Count; i++)
            {
                if (i == cursorIndex) continue;

                Vector3 toTarget = list[i].targetCursor.gameObject.transform.position - currentPos;
                // 必须严格处于反方向
                if (toTarget.normalized == opposite)
                {
                    float dist = Vector3.Distance(currentPos, list[i].targetCursor.gameObject.transform.position);
                    if (dist > closestDist)
                    {
                        closestDist = dist;
                        closestIndex = i;
                        found = true;
                    }
                }
            }
        }

        // 3. 最后兜底：如果反方向也没有，且 found 仍为 false
        // 说明只有之前被我们排除的“侧反方向”或者“反侧方向”有目标
        if (!found)
        {
            closestIndex = cursorIndex;
            closestDist = 0;

            // 这次我们放宽限制，查找“反方向”的邻居（即方向向量点积 < 0）
            Vector3 opposite = GetOtherDirection(direction);
            for (int i = 0; i < list.Count; i++)
            {
                if (i == cursorIndex) continue;

                Vector3 toTarget = list[i].targetCursor.gameObject.transform.position - currentPos;
                // 只要是背对着当前方向的就行
                if (Vector3.Dot(toTarget.normalized, opposite) > 0)
                {
                    float dist = Vector3.Distance(currentPos, list[i].targetCursor.gameObject.transform.position);
                    if (dist > closestDist)
                    {
                        closestDist = dist;
                        closestIndex = i;
                    }
                }
            }
        }

        cursorIndex = closestIndex;
        RefreshCursor();
    }

    /// <summary>
    /// Maps each of the four axis vectors to its opposite; any other input gives up.
    /// </summary>
    private Vector3 GetOtherDirection(Vector3 direction)
    {
        if (direction == Vector3.up) return Vector3.down;
        if (direction == Vector3.down) return Vector3.up;
        if (direction == Vector3.left) return Vector3.right;
        if (direction == Vector3.right) return Vector3.left;
        return Vector3.up; // 默认
    }

    private void RefreshCursor()
    {
        // Shows only the highlighted cursor and updates the target name. For line and sector
        // ranges it reopens the matching preview from the user's position to the target's aim
        // point, and all-enemy commands show a fixed group label instead of a name.
        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            if (cursorIndex == i)
            {
                item.targetCursor.gameObject.SetActive(true);

                if (battleCommand.originRange == AttackRange.AllEnemy)
                {
                    BattleCanvasManager.GetInstance().ShowTargetName("全体", null, null);
                }
                else if (battleCommand.originRange == AttackRange.ThroughEnemy)
                {
                    BattleCanvasManager.GetInstance().ShowTargetName(item.GetBattlerName(), battleCommand.user, item);
                    // The preview reports the battlers it covers through this callback, which
                    // overwrites rangeSelectList for use when A is pressed.
                    RangeSelectLine.GetInstance().Open(list, battleCommand.user.transform.position, item.GetRangeAimPos(), true, (List<Battler> rsl) =>
                    {
                        this.rangeSelectList = rsl;
                    });
                }
                else if (battleCommand.originRange == AttackRange.SectorEnemy)
                {
                    BattleCanvasManager.GetInstance().ShowTargetName(item.GetBattlerName(), battleCommand.user, item);
                    RangeSelectSector.GetInstance().Open(list, battleCommand.user.transform.position, item.GetRangeAimPos(), true, (List<Battler> rsl) =>
                    {
                        this.rangeSelectList = rsl;
                    });
                }
                else if (battleCommand.originRange == AttackRange.CircleEnemy)
                {
                    BattleCanvasManager.GetInstance().ShowTargetName(item.GetBattlerName(), battleCommand.user, item);
                    // Circle previews are centred on the target's aim point alone, without the
                    // user's position.
                    RangeSelectCircle.GetInstance().Open(list, item.GetRangeAimPos(), true, (List<Battler> rsl) =>
                    {
                        this.rangeSelectList = rsl;
                    });
                }
                else
                {
                    BattleCanvasManager.GetInstance().ShowTargetName(item.GetBattlerName(), battleCommand.user, item);
                }
            }
            else
            {
                item.targetCursor.gameObject.SetActive(false);
            }
        }


    }

    /// <summary>
    /// 关闭目标面板
    /// </summary>
    public void Close()
    {
        // Only hides the panel; the callers in Update close the range previews and the target name
        // themselves.
        gameObject.SetActive(false);
    }


}
