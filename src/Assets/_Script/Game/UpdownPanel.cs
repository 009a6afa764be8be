/*
 * Lets the player choose, for each of the first three living humans in team order, a tank to ride
 * or the "no" entry, plus whether to attach a towed tank, and passes the checked result to
 * GameManager. Open calls InitData, which builds each member's candidate list from the tank they
 * sit in or from GameManager.GetActorStepTank and sets defaults. A candidate missing from the
 * save's nameDic (other than ids starting with "taxi") sends control to HandleNewTank instead.
 * Update moves a cursor over four rows, with row 0 the mode/tow button and rows 1 to 3 the
 * members, and left/right changes choices through actorTankIndex. OnPressEnter validates the picks
 * and reports errors through AsidePanel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdownPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; GetInstance returns null until this panel's Awake has run.
    /// </summary>
    static UpdownPanel instance;

    /// <summary>
    /// Row under the cursor: 0 is the mode/tow button, and 1 to 3 are member rows that index
    /// actorTankIndex as cursorIndex - 1. It is compared with child object names in RefreshCursor
    /// and IsEmpty.
    /// </summary>
    private int cursorIndex = 0;

    /// <summary>
    /// Per member, the selected position in actorTank1, actorTank2 or actorTank3; position 0 is
    /// always the "no" entry once InitData has run.
    /// </summary>
    int[] actorTankIndex = new int[3];

    /// <summary>
    /// InitData sets AllUp when nobody is in a tank and AllDown otherwise, and any left/right press
    /// turns it into OK. OnPressEnter only checks it for AllUp.
    /// </summary>
    internal UpdownBtnType updownBtnType = UpdownBtnType.OK;
    /// <summary>
    /// Whether towing is requested; every place that sets it true first checks that
    /// tempQianyinTankRecordId is non-empty.
    /// </summary>
    internal bool hasQianyin = false;

    /// <summary>
    /// Candidate tank ids for the first, second and third living human. Each starts with "no", then
    /// holds either the member's current tank or the ids from GetActorStepTank; lists for absent
    /// members stay as just "no".
    /// </summary>
    List<string> actorTank1 = null;
    List<string> actorTank2 = null;
    List<string> actorTank3 = null;

    /// <summary>
    /// Copied from the save's qianyinTankRecordId when any candidate tank is in
    /// qianyinTankOriginIds, null otherwise. It decides whether tow controls are shown and is
    /// passed to HandleUpdownResult.
    /// </summary>
    string tempQianyinTankRecordId = null;

    public static UpdownPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;

        gameObject.SetActive(false);
    }

    internal void OnPressEnter(float waitTime = 0.5f)
    {
        // Standing on a tank wall blocks any choice. Like the error branches below, it clears
        // activeUI and refreshes the cursor while AsidePanel shows the message, and the close
        // callback hands focus back to this panel.
        if (GameManager.GetInstance().IsOnTankWall())
        {
            AsidePanel.GetInstance().Open("那儿不能坐车", () => { }, () =>
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            }, true);
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            return;
        }

        var actorAlive = SaveManager.GetSavePlayer().GetHumanAliveCount();

        List<ActorStat> list = SaveManager.GetSavePlayer().GetTeamOrderList();
        // rows maps the i-th living human to their position in the team order list, so
        // list[rows[i]] is that member and rows[i] is the index stored in each result.
        List<int> rows = HumanRows(list);

        // One entry per member: the chosen tank, the current tank with an empty id written as
        // "no", and the team order index. Example: a member without a tank who keeps "no" gives
        // ("no", "no", row) and leaves tankChanged false.
        List<(string newTankId, string oldTankId, int index)> result = new();
        bool tankChanged = false;
        int newTankId_count = 0;
        // Only the first three members are read, one branch per tank list; humans beyond the third
        // get no entry.
        for (var i = 0; i < actorAlive; i++)
        {
            if (i == 0)
            {
                var oldTankId = (string.IsNullOrEmpty(list[rows[i]].tankId) ? "no" : list[rows[i]].tankId);
                var newTankId = actorTank1[actorTankIndex[0]];
                if (CheckTankNewOld(newTankId, oldTankId))
                {
                    tankChanged = true;
                }
                result.Add((newTankId, oldTankId, rows[i]));
                if (!string.IsNullOrEmpty(newTankId) && !newTankId.Equals("no"))
                {
                    newTankId_count++;
                }
            }
            else if (i == 1)
            {
                var oldTankId = (string.IsNullOrEmpty(list[rows[i]].tankId) ? "no" : list[rows[i]].tankId);
                var newTankId = actorTank2[actorTankIndex[1]];
                if (CheckTankNewOld(newTankId, oldTankId))
                {
                    tankChanged = true;
                }
                result.Add((newTankId, oldTankId, rows[i]));
                if (!string.IsNullOrEmpty(newTankId) && !newTankId.Equals("no"))
                {
                    newTankId_count++;
                }
            }
            else if (i == 2)
            {
                var oldTankId = (string.IsNullOrEmpty(list[rows[i]].tankId) ? "no" : list[rows[i]].tankId);
                var newTankId = actorTank3[actorTankIndex[2]];
                if (CheckTankNewOld(newTankId, oldTankId))
                {
                    tankChanged = true;
                }
                result.Add((newTankId, oldTankId, rows[i]));
                if (!string.IsNullOrEmpty(newTankId) && !newTankId.Equals("no"))
                {
                    newTankId_count++;
                }
            }
        }
        // Towing needs at least one chosen tank; newTankId_count counts entries other than "no".
        if (hasQianyin && newTankId_count == 0)
        {
            AsidePanel.GetInstance().Open("至少乘坐一辆战车才能牵引", () => { }, () =>
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            }, true);
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            return;
        }

        // In AllUp mode at least one member must pick a tank; other modes go on to the duplicate
        // check even if everyone chose "no".
        if (updownBtnType == UpdownBtnType.AllUp)
        {
            bool valid = false;
            foreach (var item in result)
            {
                if (!item.newTankId.Equals("no"))
                {
                    valid = true;
                }
            }
            if (!valid)
            {
                AsidePanel.GetInstance().Open("那儿不能坐车", () => { }, () =>
                {
                    AsidePanel.GetInstance().Close();
                    MenuPanel.GetInstance().activeUI = gameObject;
                    RefreshCursor();
                }, true);
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                return;
            }
        }

        // Rejects two members choosing the same tank id; "no" entries are skipped so several
        // members can stay out.
        Dictionary<string, string> occupyDic = new Dictionary<string, string>();
        foreach (var item in result)
        {
            if (!item.newTankId.Equals("no"))
            {
                if (occupyDic.ContainsKey(item.newTankId))
                {
                    AsidePanel.GetInstance().Open("同一个战车只能乘坐一人", () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    }, true);
                    MenuPanel.GetInstance().activeUI = null;
                    RefreshCursor();
                    return;
                }
                else
                {
                    occupyDic.Add(item.newTankId, item.newTankId);
                }
            }
        }

        // Reached only after every check passes.
        GameManager.GetInstance().HandleUpdownResult(result, tankChanged, tempQianyinTankRecordId, waitTime);
    }

    /// <summary>
    /// Returns true when the ids differ; string.Equals compares ordinally and case-sensitively, and
    /// callers map an empty current id to "no" first.
    /// </summary>
    private bool CheckTankNewOld(string tankId, string tankIdOld)
    {
        if (tankId.Equals(tankIdOld))
        {
            return false;
        }

        return true;
    }

    // 队伍顺序里存活的人类的下标（狗/熊不坐车，可能排在人类之间）
    static List<int> HumanRows(List<ActorStat> list)
    {
        List<int> rows = new List<int>();
        for (var k = 0; k < list.Count; k++)
        {
            // A member counts only with hp above zero and a configured race of People; an id
            // missing from actorConfigDic throws KeyNotFoundException.
            if (list[k].hp > 0 && DataUtil.actorConfigDic[list[k].id].race == ActorRace.People) rows.Add(k);
        }
        return rows;
    }

    /// <summary>
    /// Rebuilds all selection state and returns the first candidate id with no nameDic entry that
    /// does not start with "taxi", or null. On that early return the tow record and defaults are
    /// left as they were, since Open then closes the panel.
    /// </summary>
    internal string InitData()
    {
        actorTankIndex = new int[3];
        actorTank1 = new List<string>();
        actorTank1.Add("no");
        actorTank2 = new List<string>();
        actorTank2.Add("no");
        actorTank3 = new List<string>();
        actorTank3.Add("no");

        var actorTankAll = new List<string>();

        var tankCount = 0;

        var actorAlive = SaveManager.GetSavePlayer().GetHumanAliveCount();
        List<ActorStat> list = SaveManager.GetSavePlayer().GetTeamOrderList();
        List<int> rows = HumanRows(list);
        for (var i = 0; i < actorAlive; i++)
        {
            var actorStat = list[rows[i]];
            // tankCount counts members already in a tank; it picks the default mode below.
            if (!string.IsNullOrEmpty(actorStat.tankId))
            {
                tankCount++;
            }

            if (i == 0)
            {
                // A member already in a tank gets only that tank besides "no"; otherwise the
                // choices come from GetActorStepTank for their team order index.
                if (!string.IsNullOrEmpty(actorStat.tankId))
                {
                    actorTank1.Add(actorStat.tankId);
                    actorTankAll.Add(actorStat.tankId);
                }
                else
                {
                    var list2 = GameManager.GetInstance().GetActorStepTank(rows[i]);
                    foreach (var item in list2)
                    {
                        actorTank1.Add(item);
                        actorTankAll.Add(item);
                    }
                }
            }
            else if (i == 1)
            {
                if (!string.IsNullOrEmpty(actorStat.tankId))
                {
                    actorTank2.Add(actorStat.tankId);
                    actorTankAll.Add(actorStat.tankId);
                }
                else
                {
                    var list2 = GameManager.GetInstance().GetActorStepTank(rows[i]);
                    foreach (var item in list2)
                    {
                        actorTank2.Add(item);
                        actorTankAll.Add(item);
                    }
                }
            }
            else if (i == 2)
            {
                if (!string.IsNullOrEmpty(actorStat.tankId))
                {
                    actorTank3.Add(actorStat.tankId);
                    actorTankAll.Add(actorStat.tankId);
                }
                else
                {
                    var list2 = GameManager.GetInstance().GetActorStepTank(rows[i]);
                    foreach (var item in list2)
                    {
                        actorTank3.Add(item);
                        actorTankAll.Add(item);
                    }
                }
            }
        }

        foreach (var item in actorTankAll)
        {
            if (!SaveManager.GetSavePlayer().nameDic.ContainsKey(item) && !item.StartsWith("taxi"))
            {
                return item;
            }
        }


        // Cleared before the search so a tow record from an earlier opening does not carry over.
        tempQianyinTankRecordId = null;
        if (SaveManager.GetSavePlayer().qianyinTankOriginIds.Count > 0)
        {
            foreach (var item in actorTankAll)
            {
                if (SaveManager.GetSavePlayer().qianyinTankOriginIds.Contains(item))
                {
                    tempQianyinTankRecordId = SaveManager.GetSavePlayer().qianyinTankRecordId;
                    break;
                }
            }
        }


        // Nobody aboard: default to boarding, each member preselecting their first candidate if
        // any. Example: actorTank1 = ["no", "t7", "t8"] gives index 1, "t7", while a list of just
        // ["no"] stays at 0.
        if (tankCount == 0)
        {
            if (!string.IsNullOrEmpty(tempQianyinTankRecordId))
            {
                hasQianyin = true;
            }
            else
            {
                hasQianyin = false;
            }

            updownBtnType = UpdownBtnType.AllUp;
            for (var i = 0; i < actorTankIndex.Length; i++)
            {
                if (i == 0 && actorTank1.Count > 1)
                {
                    actorTankIndex[i] = 1;
                }
                if (i == 1 && actorTank2.Count > 1)
                {
                    actorTankIndex[i] = 1;
                }
                if (i == 2 && actorTank3.Count > 1)
                {
                    actorTankIndex[i] = 1;
                }
            }
        }
        else
        {
            // Someone aboard: default to leaving, with every member set to "no" and towing off.
            hasQianyin = false;
            updownBtnType = UpdownBtnType.AllDown;
            for (var i = 0; i < actorTankIndex.Length; i++)
            {
                actorTankIndex[i] = 0;
            }
        }

        return null;
    }

    /// <summary>
    /// Input is ignored unless this panel is the enabled UI and active; one button is handled per
    /// frame.
    /// </summary>
    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            MenuPanel.GetInstance().ReOpen();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            // Up steps back through rows 3 to 0 with wraparound, skipping rows whose child object
            // is inactive. Example: from row 0 it tries 3, then 2 if 3 is inactive.
            var newCursorIndex = cursorIndex;
            do
            {
                newCursorIndex--;
                if (newCursorIndex < 0)
                {
                    newCursorIndex = 3;
                }
            } while (IsEmpty(newCursorIndex));
            OnMoveCursor(newCursorIndex);
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            var newCursorIndex = cursorIndex;
            do
            {
                newCursorIndex++;
                if (newCursorIndex >= 4)
                {
                    newCursorIndex = 0;
                }
            } while (IsEmpty(newCursorIndex));
            OnMoveCursor(newCursorIndex);
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressArrowLeftRight(-1);
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressArrowLeftRight(1);
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // The 0.5 second wait is passed on to HandleUpdownResult.
            OnPressEnter(0.5f);
        }
    }

    /// <summary>
    /// On row 0, v is ignored and the press works on towing; on member rows it steps that member's
    /// choice by v with wraparound. Every press ends in OK mode.
    /// </summary>
    private void OnPressArrowLeftRight(int v)
    {
        if (cursorIndex == 0)
        {
            // From AllDown with a tow record, the press drops towing and preselects first
            // candidates as the AllUp defaults do; without a record the choices stay as they are.
            if (updownBtnType == UpdownBtnType.AllDown)
            {
                if (!string.IsNullOrEmpty(tempQianyinTankRecordId))
                {
                    hasQianyin = false;

                    //恢复需要安装的车辆
                    for (var i = 0; i < actorTankIndex.Length; i++)
                    {
                        if (i == 0 && actorTank1.Count > 1)
                        {
                            actorTankIndex[i] = 1;
                        }
                        if (i == 1 && actorTank2.Count > 1)
                        {
                            actorTankIndex[i] = 1;
                        }
                        if (i == 2 && actorTank3.Count > 1)
                        {
                            actorTankIndex[i] = 1;
                        }
                    }
                }
            }
            else
            {
                // In AllUp or OK mode the press flips towing, which can only turn on when a tow
                // record exists.
                if (hasQianyin)
                {
                    hasQianyin = false;
                }
                else
                {
                    if (!string.IsNullOrEmpty(tempQianyinTankRecordId))
                    {
                        hasQianyin = true;
                    }
                }
            }
        }
        else
        {
            // Example: actorTank2 has 3 entries at index 2; v = 1 gives 3, which wraps to 0, and
            // from 0 v = -1 gives -1, which wraps to 2. A list of just "no" always stays at 0.
            var newCursorIndex = cursorIndex - 1;
            actorTankIndex[newCursorIndex] = actorTankIndex[newCursorIndex] + v;
            var max = GetListCount(newCursorIndex);
            if (actorTankIndex[newCursorIndex] < 0)
            {
                actorTankIndex[newCursorIndex] = max - 1;
            }
            else if (actorTankIndex[newCursorIndex] >= max)
            {
                actorTankIndex[newCursorIndex] = 0;
            }

        }

        updownBtnType = UpdownBtnType.OK;
        RefreshUI();
    }

    /// <summary>
    /// Any index other than 0 or 1 maps to actorTank3.
    /// </summary>
    private int GetListCount(int index)
    {
        if (index == 0)
        {
            return actorTank1.Count;
        }
        else if (index == 1)
        {
            return actorTank2.Count;
        }
        else
        {
            return actorTank3.Count;
        }
    }

    private void OnMoveCursor(int newCursorIndex)
    {
        AudioSEManager.GetInstance().OnCursorMove();

        cursorIndex = newCursorIndex;

        RefreshCursor();
    }

    /// <summary>
    /// Only the child named after cursorIndex can show its marker at child 0, and only while this
    /// panel is the enabled UI. Its children 3 and 5 show only when a tow record exists; every
    /// other row hides all three.
    /// </summary>
    private void RefreshCursor()
    {
        foreach (Transform child in transform)
        {
            if (child.name.Equals(cursorIndex.ToString()))
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    child.GetChild(0).gameObject.SetActive(true);
                    if (string.IsNullOrEmpty(tempQianyinTankRecordId))
                    {
                        child.GetChild(3).gameObject.SetActive(false);
                        child.GetChild(5).gameObject.SetActive(false);
                    }
                    else
                    {
                        child.GetChild(3).gameObject.SetActive(true);
                        child.GetChild(5).gameObject.SetActive(true);
                    }

                }
                else
                {
                    child.GetChild(0).gameObject.SetActive(false);
                    child.GetChild(3).gameObject.SetActive(false);
                    child.GetChild(5).gameObject.SetActive(false);
                }
            }
            else
            {
                child.GetChild(0).gameObject.SetActive(false);
                child.GetChild(3).gameObject.SetActive(false);
                child.GetChild(5).gameObject.SetActive(false);
            }
        }

    }

    private bool IsEmpty(int newCursorIndex)
    {
        // A row counts as empty when its child, found by name, is not active in the hierarchy.
        if (transform.Find(newCursorIndex.ToString()).gameObject.activeInHierarchy)
        {
            return false;
        }

        return true;
    }

    public void Open()
    {
        gameObject.SetActive(true);
        // activeUI is set before RefreshCursor runs so the cursor row is drawn as enabled.
        MenuPanel.GetInstance().activeUI = gameObject;

        cursorIndex = 0;
        var unknownTankId = InitData();

        if (string.IsNullOrEmpty(unknownTankId))
        {
            RefreshUI();
            RefreshCursor();
        }
        else
        {
            // A tank with no nameDic entry ends this menu: both panels close and GameManager
            // handles that tank instead.
            this.Close();
            MenuPanel.GetInstance().Close();
            GameManager.GetInstance().HandleNewTank(unknownTankId);
        }

    }

    /// <summary>
    /// Redraws labels from current state: row 0 shows the mode and, with a tow record, whether
    /// towing is on; rows 1 to 3 show each living human's name and choice.
    /// </summary>
    private void RefreshUI()
    {
        var savePlayer = SaveManager.GetSavePlayer();

        if (updownBtnType == UpdownBtnType.AllUp)
        {
            transform.GetChild(0).Find("ActorName").GetComponent<Text>().text = "全体上车";
        }
        else if (updownBtnType == UpdownBtnType.AllDown)
        {
            transform.GetChild(0).Find("ActorName").GetComponent<Text>().text = "全体下车";
        }
        else
        {
            transform.GetChild(0).Find("ActorName").GetComponent<Text>().text = "这样就OK";
        }
        if (string.IsNullOrEmpty(tempQianyinTankRecordId))
        {
            transform.GetChild(0).Find("TankName").gameObject.SetActive(false);
        }
        else
        {
            transform.GetChild(0).Find("TankName").gameObject.SetActive(true);

            transform.GetChild(0).Find("TankName").GetComponent<Text>().text = (hasQianyin ? "装上牵引" : "卸下牵引");
        }


        List<ActorStat> list = SaveManager.GetSavePlayer().GetTeamOrderList();
        int actorAlive = SaveManager.GetSavePlayer().GetHumanAliveCount();
        List<int> rows = HumanRows(list);
        for (var i = 0; i < 3; i++)
        {
            if (i < actorAlive)
            {
                var actorStat = list[rows[i]];
                transform.GetChild(i + 1).Find("ActorName").GetComponent<Text>().text = ActorNameLookup.Of(actorStat.id);
                if (i == 0)
                {
                    RefreshByTankId(i, actorTank1[actorTankIndex[0]]);
                }
                else if (i == 1)
                {
                    RefreshByTankId(i, actorTank2[actorTankIndex[1]]);
                }
                else if (i == 2)
                {
                    RefreshByTankId(i, actorTank3[actorTankIndex[2]]);
                }
            }
            else
            {
                // Rows past the living humans are blanked.
                transform.GetChild(i + 1).Find("ActorName").GetComponent<Text>().text = "";
                transform.GetChild(i + 1).Find("TankName").GetComponent<Text>().text = "";
                transform.GetChild(i + 1).Find("Icon").gameObject.SetActive(false);
            }
        }
    }

    private void RefreshByTankId(int i, string tankid)
    {
        // The "no" entry shows a fixed label and hides the icon; other ids show the name from
        // StringUtil.GetTankName.
        if (tankid.Equals("no"))
        {
            transform.GetChild(i + 1).Find("TankName").GetComponent<Text>().text = "不乘坐";
            transform.GetChild(i + 1).Find("Icon").gameObject.SetActive(false);
            return;
        }
        transform.GetChild(i + 1).Find("TankName").GetComponent<Text>().text = StringUtil.GetTankName(tankid);
        transform.GetChild(i + 1).Find("Icon").gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
