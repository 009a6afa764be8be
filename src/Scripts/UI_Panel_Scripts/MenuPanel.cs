/*
 * Runs the pause menu. Open pauses the game, shows the panel and paints the gold and location bar,
 * four party slots and the cursor. Update moves the cursor over a 2-by-4 grid whose LeftPanel
 * children are named by their column and row digits, and OnEnter hands control to one of eight
 * sub-panels chosen by that position. Input is taken only while the singleton's activeUI is this
 * panel. While the panel is enabled it listens for economy changes and repaints the gold.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuPanel : MonoBehaviour, I_Close
{
    private static MenuPanel instance;
    private Vector2Int cursorPos = new Vector2Int(0, 3);
    /// <summary>
    /// Grid bounds for the wrap-around in Update: x runs 0–1 and y runs 0–3.
    /// </summary>
    private Vector2Int mapSize = new Vector2Int(2, 4);
    /// <summary>
    /// Input gate shared with IsUIEnable. Update reacts, and the selected entry shows its marker,
    /// only while this equals the menu's own GameObject.
    /// </summary>
    public GameObject activeUI;
    /// <summary>
    /// Holds the original anchoredPosition of each tank icon, captured the first time that icon is
    /// rendered. RenderMainActor applies its offset to this home position, so the offset never
    /// accumulates across refreshes.
    /// </summary>
    private readonly Dictionary<RectTransform, Vector2> tankIconHomes = new Dictionary<RectTransform, Vector2>();
    /// <summary>
    /// Holds the original localScale of each icon, cached once so the 0.9 factor never compounds.
    /// </summary>
    private readonly Dictionary<RectTransform, Vector3> tankIconScales = new Dictionary<RectTransform, Vector3>();


    public static MenuPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
        // Each sub-panel's own active flag is switched on while the menu itself is off, so the
        // sub-panels show whenever the menu becomes active in the hierarchy.
        transform.Find("BaoguoPanel").gameObject.SetActive(true);
        transform.Find("UpdownPanel").gameObject.SetActive(true);
        transform.Find("EquipPanel").gameObject.SetActive(true);
        transform.Find("SkillPanel").gameObject.SetActive(true);
        transform.Find("StatPanel").gameObject.SetActive(true);
        transform.Find("AmmoPanel").gameObject.SetActive(true);
        transform.Find("SettingPanel").gameObject.SetActive(true);


    }

    private void OnEnable()
    {
        // Subscribed on enable and removed on disable, so the gold is repainted only while the
        // menu is shown.
        TorsaVia.EconomyAuthorityClient.Changed += RefreshAuthorityMoney;
    }

    private void OnDisable()
    {
        TorsaVia.EconomyAuthorityClient.Changed -= RefreshAuthorityMoney;
    }

    private void RefreshAuthorityMoney()
    {
        // Ignores events that arrive while the panel is hidden or before a save exists, because
        // RefreshTop reads the save player.
        if (!gameObject.activeInHierarchy || SaveManager.GetSavePlayer() == null) return;
        RefreshTop();
    }

    void Start()
    {
        
    }

    public void Open(Vector2Int pos)
    {
        if (StoryHelper.GetInstance().isStorying)
            return;
        // The query goes out before the panel is shown. When Changed fires, RefreshAuthorityMoney
        // repaints the gold.
        TorsaVia.EconomyAuthorityClient.RequestQuery();

        cursorPos = pos;
        GameManager.GetInstance().isPause = true;

        // Activating the panel runs OnEnable first, so the Changed subscription exists before
        // RefreshTop paints the current gold.
        gameObject.SetActive(true);
        RefreshTop();
        RefreshMain();
        // activeUI is set before RefreshCursor so that the chosen entry is drawn with its marker
        // rather than in the inactive red style.
        activeUI = gameObject;
        RefreshCursor();

    }

    private void Test()
    {
        ItemUtil.AddItem("tc_0009");

    }

    private void OnEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        // Builds a two-digit key from the grid position; for example, (1,1) gives 11. This works
        // because mapSize keeps both coordinates to single digits.
        String cursor = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("00".Equals(cursor))
        {
            TaskPanel.GetInstance().Open(0, 0);
        }
        else if ("01".Equals(cursor))
        {
            StatPanel.GetInstance().Open(new Vector2Int(0, 3));
        }
        else if ("02".Equals(cursor))
        {
            EquipPanel.GetInstance().Open(new Vector2Int(0, 3));
        }
        else if ("03".Equals(cursor))
        {
            BaoguoPanel.GetInstance().Open(new Vector2Int(0, 3));
        }
        else if ("10".Equals(cursor))
        {
            SettingPanel.GetInstance().Open(new Vector2Int(0, 3));
        }
        else if ("11".Equals(cursor))
        {
            // The ammo entry opens AmmoPanel at the row of the first party member who has a tank.
            // The member at list index i maps to row 3 - i, so index 1 opens at (0,2).
            bool find = false;
            int i = 0;
            Vector2Int findCursor = new Vector2Int(0, 0);
            foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
            {
                if (!String.IsNullOrEmpty(actor.tankId))
                {
                    find = true;
                    findCursor = new Vector2Int(0, 3 - i);
                    break;
                }
                i++;
            }
            // If no member has a tank but qianyinTankId is set, AmmoPanel opens at (0,0). A tank
            // found in the loop takes priority.
            if (!String.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
            {
                if (!find)
                {
                    find = true;
                    findCursor = new Vector2Int(0, 0);
                }
            }

            if (find)
            {
                AmmoPanel.GetInstance().Open(findCursor);
            }
            else
            {
                // Clearing activeUI blocks this panel's input while the message is up. The second
                // callback closes the message, restores activeUI and repaints the cursor.
                GetInstance().activeUI = null;
                AsidePanel.GetInstance().Open("没有战车", () =>
                {
                    return;
                }, () =>
                {
                    AsidePanel.GetInstance().Close();
                    GetInstance().activeUI = gameObject;
                    RefreshCursor();
                }, true);

            }
        }
        else if ("12".Equals(cursor))
        {
            SkillPanel.GetInstance().Open(new Vector2Int(0, 3));
        }
        else if ("13".Equals(cursor))
        {
            UpdownPanel.GetInstance().Open();
        }

        // Repaints after a sub-panel has opened. If that sub-panel took over activeUI, the
        // selected entry now shows in red without its marker.
        RefreshCursor();

    }

    public void OnDirectlyToUI(Vector2Int pos)
    {
        this.cursorPos = pos;
        OnEnter();
    }


    void Update()
    {
        if (!IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy) return;

        // B closes the menu and clears the pause flag that Open set. Close itself leaves isPause
        // untouched.
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            GameManager.GetInstance().isPause = false;
            this.Close();
            return;
        }

        // Each direction moves one step and returns, so only one input is handled per frame. Edges
        // wrap: Up from row 3 goes to row 0, and Left from column 0 goes to column 1.
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.y++;
            if (newpos.y >= mapSize.y)
            {
                newpos.y = 0;
            }
            OnMoveCursor(newpos);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.y--;
            if (newpos.y < 0)
            {
                newpos.y = mapSize.y - 1;
            }
            OnMoveCursor(newpos);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.x--;
            if (newpos.x < 0)
            {
                newpos.x = mapSize.x - 1;
            }
            OnMoveCursor(newpos);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.x++;
            if (newpos.x >= mapSize.x)
            {
                newpos.x = 0;
            }
            OnMoveCursor(newpos);
            return;
        }


        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnEnter();
        }

    }

    public bool IsUIEnable(GameObject uiobj)
    {
        if (uiobj == GetInstance().activeUI)
        {
            return true;
        }

        return false;
    }

    private void OnMoveCursor(Vector2Int newpos)
    {
        AudioSEManager.GetInstance().OnCursorMove();
        this.cursorPos = newpos;
        RefreshCursor();
    }

    public void RefreshCursor()
    {
        // Each LeftPanel child is named by its column and row digits. Child 0 holds the label Text
        // and child 1 holds the selection marker.
        foreach (Transform child in transform.Find("Main").Find("LeftPanel"))
        {
            if (child.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString()))
            {
                // The selected entry shows its marker in black while the menu has input. It turns
                // red without the marker while another UI holds input.
                if (IsUIEnable(gameObject))
                {
                    child.GetChild(1).gameObject.SetActive(true);
                    child.GetChild(0).GetComponent<Text>().color = Color.black;
                }
                else
                {
                    child.GetChild(1).gameObject.SetActive(false);
                    child.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                child.GetChild(1).gameObject.SetActive(false);
                child.GetChild(0).GetComponent<Text>().color = Color.black;
            }
        }
    }

    private void RefreshMain()
    {
        Transform rightPanel = transform.Find("Main").Find("RightPanel");
        for (int i = 0; i < 4; i++)
        {
            RenderMainActor(i, rightPanel);
        }
    }

    private void RenderMainActor(int i, Transform parentTrans)
    {
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        if (i < savePlayer.actors.Count)
        {
            parentTrans.GetChild(i).gameObject.SetActive(true);
            ActorStat actorStat = savePlayer.actors[i];
            RenderActorStatIcon(actorStat, parentTrans.GetChild(i).Find("Image"));
            ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
            parentTrans.GetChild(i).Find("Image").GetComponent<Image>().sprite = actorConfig.GetHeadSprite();

            if (!String.IsNullOrEmpty(actorStat.tankId))
            {
                TankStat tankStat = savePlayer.GetTankStatById(actorStat.tankId);
                parentTrans.GetChild(i).Find("SliderSp").gameObject.SetActive(true);
                parentTrans.GetChild(i).Find("SliderSp").GetComponent<HpSlider>().Refresh(tankStat.sp, tankStat.GetSpMax());
                parentTrans.GetChild(i).Find("Tank").gameObject.SetActive(true);
                Sprite tankHead = DiamondTankPresentation.Portrait(DataUtil.tankConfigDic[tankStat.dipanId]);
                var icon = parentTrans.GetChild(i).Find("Tank").GetComponent<Image>();
                icon.sprite = tankHead;
                icon.preserveAspect = DiamondTankPresentation.IsDiamond(tankStat.dipanId) || tankStat.dipanId == "no6";
                var r = icon.rectTransform;
                if (!tankIconHomes.TryGetValue(r, out var ih)) { ih = r.anchoredPosition; tankIconHomes[r] = ih; }
                if (!tankIconScales.TryGetValue(r, out var is0)) { is0 = r.localScale; tankIconScales[r] = is0; }
                // For these two chassis ids the icon shrinks to 90% and shifts to keep its centre.
                // With pivot.x 0, width 100 and a cached scale of 1, off.x is -(0-0.5)*100*0.1*1 =
                // 5, which is half of the 10 units lost; a centred pivot gives a shift of 0.
                bool jump = tankStat.dipanId == "tank_smzz" || tankStat.dipanId == "tank_ltcj";
                r.localScale = is0 * (jump ? 0.9f : 1f);
                var off = new Vector2(-(r.pivot.x - 0.5f) * r.rect.width * 0.1f * is0.x, 0f);
                // Every other chassis gets the cached home position and scale back, which undoes
                // an earlier shift when a slot changes tank.
                r.anchoredPosition = ih + (jump ? off : Vector2.zero);
            }
            else
            {
                parentTrans.GetChild(i).Find("Tank").gameObject.SetActive(false);
                parentTrans.GetChild(i).Find("SliderSp").gameObject.SetActive(false);
            }

            parentTrans.GetChild(i).Find("SliderHp").GetComponent<HpSlider>().Refresh(actorStat.hp, actorStat.GetHpMax());
        }
        else
        {
            parentTrans.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void RenderActorStatIcon(ActorStat actorStat, Transform parentTrans)
    {
        // The transform returned by TransformUtil.Clear is cloned as the template for each icon. A
        // dead member with zhongsuan above 0 gets both icons, with the dead icon first.
        var template = TransformUtil.Clear(parentTrans);
        if (actorStat.hp <= 0)
        {
            var go = Instantiate(template.gameObject);
            go.transform.SetParent(parentTrans);
            go.GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("stat_dead");
            go.SetActive(true);
        }
        if (actorStat.zhongsuan > 0)
        {
            var go = Instantiate(template.gameObject);
            go.transform.SetParent(parentTrans);
            go.GetComponent<Image>().sprite = SpriteUtil.GetBattleIcon("buff_zhongsuan");
            go.SetActive(true);
        }
    }

    private void RefreshTop()
    {
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        transform.Find("Top").Find("Address").GetChild(0).GetComponent<Text>().text = GameManager.GetInstance().GetMenuAddress();
        transform.Find("Top").Find("Money").GetChild(0).GetComponent<Text>().text = savePlayer.gold.ToString();
    }



    /// <summary>
    /// Hiding the panel also removes the Changed handler through OnDisable. GameManager is then
    /// asked to update the tank move limit.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        GameManager.GetInstance().UpdateTankMoveLimit();
    }

    internal void ReOpen()
    {
        Open(cursorPos);
    }
}
