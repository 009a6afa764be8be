/*
 * Shows one party member's level, HP, experience, combat values, equipment and status. L/R cycle
 * through the save's actor list, A hands focus to CallListPanel, and B closes and reopens
 * StatPanel. Open finds the actor's position in the party and its config, then RefreshAll fills
 * both halves from actorStat and actorConfig, which RefreshActorStat reloads on each cycle.
 */
using UnityEngine;
using UnityEngine.UI;


/*
人员  属性界面
*/
public class HumanStatPanel : MonoBehaviour
{
    // 外部数据

    static HumanStatPanel instance;

    /// <summary>
    /// Visible while this panel has focus; hidden when A passes control to CallListPanel.
    /// </summary>
    public GameObject callCursor;

    /// <summary>
    /// The actor being shown; it is replaced on each L/R cycle.
    /// </summary>
    private ActorStat actorStat;

    /// <summary>
    /// Config entry for actorStat's id; it must be refreshed whenever actorStat changes.
    /// </summary>
    private ActorConfig actorConfig;

    // 队伍人数
    int teamCount;

    // 当前序号
    int curActorIndex;

    // Use this for initialization
    void Awake()
    {
        instance = this;

        gameObject.SetActive(false);
    }

    public static HumanStatPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Re-runs Open for the actor currently shown, which re-shows callCursor, takes focus and
    /// redraws everything.
    /// </summary>
    internal void ReOpen()
    {
        this.Open(actorStat);
    }

    // 打开界面
    public void Open(ActorStat actorStat)
    {
        callCursor.SetActive(true);

        this.actorStat = actorStat;

        actorConfig = DataUtil.actorConfigDic[actorStat.id];

        MenuPanel.GetInstance().activeUI = gameObject;

        // The party size is read once here, so the L/R wrap uses the count from when the panel
        // opened.
        teamCount = SaveManager.GetSavePlayer().actors.Count;

        for (int i = 0; i < teamCount; i++)
        {
            // Matches the actor by == against the party list. If no entry matches, curActorIndex
            // keeps its previous value.
            if (actorStat == SaveManager.GetSavePlayer().actors[i])
            {
                curActorIndex = i;
                break;
            }
        }

        RefreshAll();

        gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // 开启选择界面
            MenuPanel.GetInstance().activeUI = null;
            callCursor.SetActive(false);
            CallListPanel.GetInstance().Open(actorStat);
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // 关闭界面
            Close();
            StatPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // 上一个
            curActorIndex--;
            if (curActorIndex < 0)
            {
                curActorIndex = teamCount - 1;
            }
            this.RefreshActorStat();
            this.RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // 下一个 
            curActorIndex++;
            // Wraps forwards from the last member back to 0.
            if (curActorIndex >= teamCount)
            {
                curActorIndex = 0;
            }
            this.RefreshActorStat();
            this.RefreshAll();
        }
    }

    /// <summary>
    /// Reloads the actor and its config from the party at curActorIndex. It must run before
    /// RefreshAll.
    /// </summary>
    private void RefreshActorStat()
    {
        actorStat = SaveManager.GetSavePlayer().actors[curActorIndex];
        actorConfig = DataUtil.actorConfigDic[actorStat.id];
    }

    private void RefreshAll()
    {
        RefreshLeftPanel();
        RefreshRightPanel();
    }

    /// <summary>
    /// Each numbered child row of RightPanel shows one value: level, HP as current/max, exp, exp
    /// needed, skill points, battle and tank levels, weapon icons, attack, defence, strength,
    /// stamina and speed.
    /// </summary>
    private void RefreshRightPanel()
    {
        Transform rightParentTrans = transform.Find("Main").Find("RightPanel");

        rightParentTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = string.Format("LV {0}", actorStat.level);
        rightParentTrans.GetChild(1).GetChild(1).GetComponent<Text>().text = string.Format("{0}/{1}", actorStat.hp, actorStat.GetHpMax());
        rightParentTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.exp);
        // At or above the cap, and only when the cap is enabled, the exp-needed row shows a
        // max-level label instead of a number.
        bool atCap = RuntimeTuning.MaxLevelEnabled && actorStat.level >= RuntimeTuning.MaxLevel;
        rightParentTrans.GetChild(3).GetChild(1).GetComponent<Text>().text = atCap ? "已满级" : string.Format("{0}", actorStat.GetExpNeed());
        rightParentTrans.GetChild(4).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.skillPoint);

        rightParentTrans.GetChild(5).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.GetBattleLevel());

        rightParentTrans.GetChild(6).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.GetTankLevel());

        // Equipment slots 0 to 2 are the three weapon slots; each gets an attribute icon.
        HandleCommon(rightParentTrans.GetChild(7).GetChild(2), actorStat.equiped[0]);
        HandleCommon(rightParentTrans.GetChild(7).GetChild(3), actorStat.equiped[1]);
        HandleCommon(rightParentTrans.GetChild(7).GetChild(4), actorStat.equiped[2]);

        // Attack for the three weapon slots, shown as "a/b/c".
        rightParentTrans.GetChild(8).GetChild(0).GetComponent<Text>().text = string.Format("{0}/{1}/{2}", actorStat.GetAtkByIndex(0), actorStat.GetAtkByIndex(1), actorStat.GetAtkByIndex(2));

        rightParentTrans.GetChild(9).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.GetDef());

        // 力量
        rightParentTrans.GetChild(10).GetChild(1).GetComponent<Text>().text = string.Format("{0:0.#}", ActorStrengthRules.Value(actorStat));
        rightParentTrans.GetChild(11).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.GetStamina());
        rightParentTrans.GetChild(12).GetChild(1).GetComponent<Text>().text = string.Format("{0}", actorStat.GetSpeed());
    }


    /// <summary>
    /// Hides the icon for an empty slot; otherwise it shows the white attribute sprite for the
    /// item's attackProperty.
    /// </summary>
    void HandleCommon(Transform child, ItemInstance itemInstance)
    {
        if (itemInstance == null)
        {
            child.gameObject.SetActive(false);
            return;
        }

        child.gameObject.SetActive(true);
        Sprite sprite = SpriteUtil.GetShuxingSpriteWhite(DataUtil.itemDataDic[itemInstance.id].attackProperty);
        child.GetComponent<Image>().sprite = sprite;
    }

    /// <summary>
    /// The left half shows name, profession and title (empty when call is null or empty), followed
    /// by which equipment slots are filled.
    /// </summary>
    private void RefreshLeftPanel()
    {
        Transform leftParentTrans = transform.Find("Main").Find("LeftPanel");

        // 名字
        leftParentTrans.Find("ActorName").GetComponent<Text>().text = ActorNameLookup.Of(actorStat.id);

        // 职业
        leftParentTrans.Find("ActorProp").GetComponent<Text>().text = StringUtil.GetPropName(actorConfig.prof);

        // 军衔
        leftParentTrans.Find("ActorCall").GetComponent<Text>().text = string.IsNullOrEmpty(actorStat.call) ? "" : StringUtil.GetNameById(actorStat.call);

        // Six icons for equipment slots 3 to 8; each is shown only when that slot holds an item.
        Transform picTrans = leftParentTrans.Find("FangjuIcons");
        for (int i = 0; i < 6; i++)
        {
            picTrans.GetChild(i).gameObject.SetActive(actorStat.equiped[i + 3] != null);
        }

        // Three icons for slots 0 to 2, the weapon slots.
        Transform weaponTrans = leftParentTrans.Find("WeaponIcons");
        for (int i = 0; i < 3; i++)
        {
            weaponTrans.GetChild(i).gameObject.SetActive(actorStat.equiped[i] != null);
        }

        RefreshBuff(leftParentTrans.Find("Buff"));

    }


    /// <summary>
    /// Hides every status icon, then shows "zhongsuan" when that counter is above 0, or "good"
    /// otherwise, so exactly one of the two is visible.
    /// </summary>
    void RefreshBuff(Transform parentTrans)
    {
        foreach (Transform child in parentTrans)
        {
            child.gameObject.SetActive(false);
        }

        bool isGood = true;

        if (actorStat.zhongsuan > 0)
        {
            isGood = false;
            parentTrans.Find("zhongsuan").gameObject.SetActive(true);
        }

        if (isGood)
        {
            parentTrans.Find("good").gameObject.SetActive(true);
        }
    }

    // 关闭界面
    public void Close()
    {
        // Only hides the panel; focus is handed back by whatever the caller opens next.
        gameObject.SetActive(false);
    }
}
