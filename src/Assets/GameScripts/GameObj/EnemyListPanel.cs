/*
 * Shows a paged list of enemies, up to eight rows per page, moves a cursor over it with the
 * joystick, and on confirm runs a lure attempt that may start a battle with an enemy group. Open
 * stores the page already fetched by the caller, makes this panel MenuPanel's active UI and
 * renders without fetching again. Later page turns call RefreshPage, which fetches from
 * AreaConfig.GetEnemyListPage, pulls the cursor back onto an existing row and redraws through
 * RefreshCursor. Update reads input only while the panel is active and MenuPanel reports it
 * enabled. OnPressEnter closes the menu stack and decides success or failure inside AsidePanel
 * callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnemyListPanel : MonoBehaviour
{

    /// <summary>
    /// Arrow animations played through Active() on each left or right page turn.
    /// </summary>
    public BtnAnim pageleft;
    public BtnAnim pageright;

    /// <summary>
    /// cursorIndex is a row within the current page (0..curPageMaxCount-1), and pageIndex is
    /// zero-based but shown one-based. curPageMaxCount is the number of rows on the current page,
    /// and pageMax is the total page count taken from the page result's second item.
    /// </summary>
    int cursorIndex = 0;
    int pageIndex = 0;
    int curPageMaxCount=0;
    int pageMax = 0;

    EnemyLsitOpenType openType;
    AreaConfig areaConfig;
    ActorStat actorStat;
    /// <summary>
    /// Rows of the current page. OnPressEnter indexes this list by cursorIndex, so it must be
    /// replaced whenever the page changes. pageRes holds the rows in Item1 and the page count in
    /// Item2; Item3 is not read here.
    /// </summary>
    List<EnemyListItem> lsit=new List<EnemyListItem>();
    (List<EnemyListItem>, int, int) pageRes = (null, 0, 0);

    private void Start()
    {
    }

    /// <summary>
    /// pageRes is already the page for pageIndex, so RefreshPage(false) renders it instead of
    /// fetching it again. activeUI is set before RefreshPage runs, because RefreshPage ends in
    /// RefreshCursor's IsUIEnable check.
    /// </summary>
    public void Open(EnemyLsitOpenType openType, (List<EnemyListItem>, int, int)pageRes, AreaConfig areaConfig, ActorStat actorStat, int cursorIndex = 0, int pageIndex = 0)
    {
        this.actorStat = actorStat;
        this.areaConfig = areaConfig;
        this.pageRes = pageRes;
        this.openType = openType;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = this.gameObject;
        this.gameObject.SetActive(true);
        RefreshPage(false);
        // In Youdi mode the skill list's side panel shows a prompt asking which monster to look
        // for. Close hides that prompt again.
        if (openType == EnemyLsitOpenType.Youdi)
        {
            SkillListPanel.GetInstance().skillAsidePanel.Open("要寻找哪一种怪物？", () => { }, () => { }, false);
        }
    }

    public void Close()
    {
        SkillListPanel.GetInstance().skillAsidePanel.Close();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// needRefresh false reuses the stored pageRes. Each of the slots "0".."7" under Main has its
    /// cursor marker (child 0) cleared, and is then filled if a row exists or hidden if not.
    /// Example: a page with 3 rows hides slots 3..7, and a cursor at 5 becomes 2.
    /// </summary>
    private void RefreshPage(bool needRefresh = true)
    {
        if (needRefresh)
        {
            pageRes = areaConfig.GetEnemyListPage(pageIndex, 8);
        }
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        for (int i = 0; i < 8; i++)
        {
            Transform t = transform.Find("Main").Find(i.ToString());
            t.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                t.gameObject.SetActive(true);
                RenderListItem(t, pageRes, i);
            }
            else
            {
                t.gameObject.SetActive(false);
            }
        }

        // With an empty page this sets the cursor to -1, and OnPressEnter's bounds check then
        // rejects the confirm.
        if (this.cursorIndex >= curPageMaxCount)
        {
            cursorIndex = (curPageMaxCount - 1);
        }
        // The label is one-based: pageIndex 0 with pageMax 3 shows 1/3.
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        RefreshCursor();
    }

    /// <summary>
    /// Child 1 holds the name text and child 3 the level text. The count check repeats the guard in
    /// RefreshPage.
    /// </summary>
    private void RenderListItem(Transform item, (List<EnemyListItem>, int, int) pageRes, int i)
    {
        if (i < pageRes.Item1.Count)
        {
            item.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].enemyName;
            item.GetChild(3).GetComponent<Text>().text = pageRes.Item1[i].enemyLevel.ToString();
        }
    }

    /// <summary>
    /// Every name is reset to white first, and then only the cursor row is marked. If MenuPanel
    /// reports the panel enabled, that row's marker (child 0) is shown. Otherwise its marker stays
    /// hidden and its name turns ConstantSet.selectedRed.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 8; i++)
        {
            Transform t = transform.Find("Main").Find(i.ToString());
            t.GetChild(1).GetComponent<Text>().color = UnityEngine.Color.white;
            if (this.cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    t.GetChild(0).gameObject.SetActive(true);
                    t.GetChild(1).GetComponent<Text>().color = UnityEngine.Color.white;
                }
                else
                {
                    t.GetChild(0).gameObject.SetActive(false);
                    t.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }


            }
            else
            {
                t.GetChild(0).gameObject.SetActive(false);
            }
        }

    }


    // Update is called once per frame.
    private void Update()
    {
        // Input is skipped while the panel is hidden or while MenuPanel does not report it
        // enabled.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }

        MyJoystickController joystick = InputManager.GetInstance().myJoystickController;
        // Only the first clicked button, in this order, is handled each frame.
        if (joystick.xBtn.IsClick())
        {

        }else if(joystick.aBtn.IsClick())
        {
            // Confirm acts only in Youdi mode. activeUI is cleared afterwards when luring is not
            // allowed or when the lure closed this panel, and RefreshCursor then redraws to match.
            if(openType == EnemyLsitOpenType.Youdi)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                OnPressEnter();
                if (!TeamRules.CanUseLure || !this.gameObject.activeSelf)
                    MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
            }
        }
        else if(joystick.bBtn.IsClick())
        {
            // Cancel goes back by closing this panel and reopening SkillListPanel.
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            SkillListPanel.GetInstance().ReOpen();
        }
        else if(joystick.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Up and down wrap within the current page: with 5 rows, up from 0 goes to 4 and down
            // from 4 goes to 0.
            cursorIndex -= 1;
            if(cursorIndex < 0)
            {
                cursorIndex = (curPageMaxCount - 1);
            }
            RefreshCursor();
        }
        else if(joystick.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex += 1;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
            RefreshCursor();
        }
        else if (joystick.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            // Left and right wrap across pages and fetch the new page: with pageMax 3, left from 0
            // goes to 2 and right from 2 goes to 0. The cursor row is kept unless the new page is
            // shorter.
            pageIndex -= 1;
            if(pageIndex < 0)
            {
                pageIndex = pageMax-1;
            }
            RefreshPage();
        }
        else if (joystick.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex += 1;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
    }

    /// <summary>
    /// If TeamRules.CanUseLure is false, this shows a notice that in a team only the leader can
    /// lure, and stops. Otherwise it takes the actor's skill with id hunter_0005 and reads the
    /// first value from its I_Number at the skill's level as a percent hit rate.
    /// </summary>
    private void OnPressEnter()
    {
        if (!TeamRules.CanUseLure)
        {
            AsidePanel.GetInstance().Open("组队时只有队长可以使用【诱敌】，队友请跟随队长行动。", () => { }, () => AsidePanel.GetInstance().Close(), true);
            return;
        }

        SkillInstance skillInstance = null;
        foreach (SkillInstance skillIns in actorStat.skills)
        {
            if (skillIns.id.Equals("hunter_0005"))
            {
                skillInstance = skillIns;
                break;
            }
        }
        SkillConfig skill = DataUtil.skillConfigDic[skillInstance.id];

        int hitRate = skill.gameObject.GetComponent<I_Number>().GetNumber(skillInstance.skillLevel)[0];
        // A positive BattleTuning.BountyHitRate replaces the skill's rate, clamped to 0..100 and
        // rounded: 150 becomes 100 and 37.6 becomes 38.
        if (BattleTuning.BountyHitRate > 0f)
            hitRate = Mathf.RoundToInt(Mathf.Clamp(BattleTuning.BountyHitRate, 0f, 100f));

        // If the cursor has no row, or no group prefab is found for the chosen enemy, the method
        // returns before closing anything, so the panel stays open.
        if (cursorIndex < 0 || cursorIndex >= lsit.Count)
            return;

        string groupId = areaConfig.ChooseLureGroupId(lsit[cursorIndex].enemyId);
        GameObject enemyGroup = string.IsNullOrEmpty(groupId) ? null : PrefabUtil.GetEnemyGroupObj(groupId);
        if (enemyGroup == null)
            return;

        // This panel and the menus behind it close before the searching message appears. The
        // outcome is decided only inside that message's callback.
        this.Close();
        SkillListPanel.GetInstance().Close();
        SkillPanel.GetInstance().Close();
        MenuPanel.GetInstance().Close();
        AsidePanel.GetInstance().Open("寻找中............", () => { }, ()=> {
            // 仍然扣技能使用次数（无论成功失败，只要发起了“寻找”动作）
            if (BattleTuning.BountyNoCost <= 0f)
            {
                skillInstance.useTimesLeft -= 1;
            }

            // Success needs a uniform draw in 0..1 to fall below hitRate/100: at 30 roughly 30% of
            // draws succeed, and at 0 none do. Success starts the battle with the group, and
            // failure unpauses the game.
            if (UnityEngine.Random.Range(0f, 1f) < (hitRate / 100f))
            {
                AsidePanel.GetInstance().Open("寻找成功！", ()=> { }, ()=> {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
                }, true);
            }
            else
            {
                AsidePanel.GetInstance().Open("寻找失败......", ()=> { }, ()=> {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            }


        }, true);



    }
}
