/*
 * Drives a paged encyclopedia screen with three categories (enemies, items and affixes), switched
 * with the shoulder buttons and browsed as pages of up to 11 rows. RefreshAll rebuilds the tab
 * header and asks the save player for the current page of (id, label) entries, the page count and
 * a completion figure. RefreshCursor then highlights the selected row and renders the detail pane
 * for that row's id. Every input handler changes arrowIndex, pageIndex or cursorIndex first and
 * calls RefreshAll before RefreshCursor, because the cursor and content code read the list and
 * count that RefreshPage loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameTujianPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; GetInstance returns null until this component's Awake has run.
    /// </summary>
    private static GameTujianPanel instance;
    public BtnAnim leftbtn;
    public BtnAnim rightbtn;
    public BtnAnim pageLeftbtn;
    public BtnAnim pageRightbtn;
    /// <summary>
    /// Selected category: 0 enemies, 1 items, 2 affixes; it also picks the Top tab and the Content
    /// child to show.
    /// </summary>
    private int arrowIndex = 0;
    /// <summary>
    /// Selected row within the current page, normally 0 to curPageMaxCount - 1; it can reach -1
    /// when the page is empty.
    /// </summary>
    private int cursorIndex = 0;
    private int pageIndex = 0;
    /// <summary>
    /// Number of entries on the current page (at most 11); it bounds the cursor wrap and the rows
    /// that are shown.
    /// </summary>
    private int curPageMaxCount = 0;
    private int pageMax = 0;
    (List<(string, string)>, int, int) pageRes;
    private int tujianMax = 0;
    /// <summary>
    /// Entries of the current page; Item1 is the id passed to the render methods and Item2 is the
    /// row label.
    /// </summary>
    List<(string, string)> lsit = new List<(string, string)>(); 


    public static GameTujianPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Hides the panel straight away, so Update does nothing until Open activates it.
    /// </summary>
    void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Registers this panel as the active UI before refreshing, so the IsUIEnable check in Update
    /// lets its input through. The current indices are kept, so reopening returns to the last
    /// category and page.
    /// </summary>
    public void Open()
    {
        MenuPanel.GetInstance().activeUI = this.gameObject;
        this.gameObject.SetActive(true);
        RefreshAll();
        RefreshCursor();
    }

    /// <summary>
    /// Handles at most one button per frame through the else-if chain, checked in this order: B,
    /// up, down, left, right, L, R.
    /// </summary>
    void Update()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // Closing only deactivates this object; SettingPanel is reopened here so control
            // passes back to it.
            Close();
            SettingPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Wraps from the top row to the last row. On an empty page this sets -1, which
                // RenderContent's range check turns into an empty pane.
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
            // Left and right change the page and wrap at both ends, e.g. with pageMax 3, page 0
            // goes left to page 2. The cursor goes back to row 0 because the new page may hold
            // fewer rows.
            pageLeftbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex--;
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            cursorIndex = 0;
            RefreshAll();
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            pageRightbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            cursorIndex = 0;
            RefreshAll();
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            leftbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            // L and R cycle through the three categories (0 wraps to 2 and 2 wraps to 0), and
            // reset page and cursor because each category has its own list.
            arrowIndex--;
            if (arrowIndex < 0)
            {
                arrowIndex = 2;
            }
            pageIndex = 0;
            cursorIndex = 0;
            RefreshAll();
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            rightbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            arrowIndex++;
            if (arrowIndex >= 3)
            {
                arrowIndex = 0;
            }
            pageIndex = 0;
            cursorIndex = 0;
            RefreshAll();
            RefreshCursor();
        }
    }

    /// <summary>
    /// Walks all 11 list rows; child 0 of each row is the highlight marker and only the cursor's
    /// row keeps it. The detail pane is redrawn on every cursor move.
    /// </summary>
    void RefreshCursor()
    {
        for (int i = 0; i < 11; i++)
        {
            Transform child = transform.Find("Main").Find("List").GetChild(i);
            if (cursorIndex == i)
            {
                child.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                child.GetChild(0).gameObject.SetActive(false);
            }
        }

        RenderContent();
    }

    void RenderContent()
    {
        // The local name shadows the component's transform, so the method uses base.transform to
        // reach the panel root.
        Transform transform = base.transform.Find("Main").Find("Content");
        //界面只能显示一种
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(false);
        }
        // Returns with every content child hidden when the cursor lies outside the loaded list, as
        // happens for an empty page.
        if (cursorIndex < 0 || cursorIndex >= lsit.Count)
        {
            return;
        }
        transform.GetChild(arrowIndex).gameObject.SetActive(true);
        var id = lsit[cursorIndex].Item1;
        if (arrowIndex == 0)//怪物情报
        {
            RenderContentEnemy(id);
        }
        else if (arrowIndex == 1)//道具情报
        {
            RenderContentItem(id);
        }
        else if (arrowIndex == 2)
        {
            RenderContentAffix(id);
        }
    }

    /// <summary>
    /// The affix name and description go to Content child 2. When the engine-load affix lookup
    /// returns null, the description falls back to the name lookup of the id with "_des" appended.
    /// </summary>
    void RenderContentAffix(string id)
    {
        Transform trans = base.transform.Find("Main").Find("Content").GetChild(2);
        trans.GetChild(0).GetComponent<Text>().text = ("名称：" + StringUtil.GetNameById(id));
        string description = StringUtil.GetEngineLoadAffixDescription(id) ?? StringUtil.GetNameById(id + "_des");
        trans.GetChild(1).GetComponent<Text>().text = "描述：" + description;
    }

    /// <summary>
    /// Renders an item into Content child 1, whose rows 0 to 9 are name, type, up to seven stat
    /// lines and the description. The layout is chosen by item kind: tank weapon, C device, engine,
    /// human weapon, human armor, or anything else.
    /// </summary>
    void RenderContentItem(string id)
    {
        var trans = base.transform.Find("Main").Find("Content").GetChild(1);
        var itemData = DataUtil.itemDataDic[id];
        // All ten rows are re-enabled first because the branches below hide the rows they do not
        // use; without this, a row hidden for an earlier item would stay hidden.
        for (int i = 0; i < 10; i++)
        {
            trans.GetChild(i).gameObject.SetActive(true);
        }
        if (DataUtil.IsTankEquip(itemData.itemType))
        {
            trans.GetChild(0).GetComponent<Text>().text = "名称：" + StringUtil.GetQualityColorText(
                StringUtil.GetNameById(itemData.id), 0);
            if (DataUtil.IsTankWeapon(itemData.itemType))
            {
                trans.GetChild(1).GetComponent<Text>().text = string.Format("{0}（{1}）",
                    StringUtil.GetItemTypeText(itemData.itemType),
                    StringUtil.GetDistanceTypeText(itemData.weaponDistanceType));
                trans.GetChild(2).GetComponent<Text>().text = (string.Format("攻击：{0}", itemData.value));
                trans.GetChild(3).GetComponent<Text>().text = (string.Format("守备：{0}", itemData.def));
                trans.GetChild(4).GetComponent<Text>().text = string.Format("范围：{0}",
                    StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes));
                trans.GetChild(5).GetComponent<Text>().text = (string.Format("重量：{0}",
                    itemData.weight.ToString("0.00") + "t"));
                trans.GetChild(6).GetComponent<Text>().text = (string.Format("属性：{0}",
                    StringUtil.GetAttackProperty(itemData.attackProperty)));
                string weaponAmmo = null;
                // A negative ammoNum is shown as an infinite magazine; zero and positive counts
                // are printed as they are.
                if (itemData.ammoNum < 0)
                {
                    weaponAmmo = ("弹仓：∞");
                }
                else
                {
                    weaponAmmo = string.Format("弹仓：{0}", itemData.ammoNum);
                }
                trans.GetChild(7).GetComponent<Text>().text = weaponAmmo;
                trans.GetChild(8).GetComponent<Text>().text =
                    "传说掉落等级：" + itemData.GetLegendDropLevelText();
            }
            else if (itemData.itemType == ItemType.TankComputer)//C装置
            {
                trans.GetChild(1).GetComponent<Text>().text = "C装置";
                trans.GetChild(2).GetComponent<Text>().text = (string.Format("命中：{0}", itemData.hit));
                trans.GetChild(3).GetComponent<Text>().text = (string.Format("守备：{0}", itemData.def));
                trans.GetChild(4).GetComponent<Text>().text = (string.Format("回避：{0}", itemData.miss));
                trans.GetChild(5).GetComponent<Text>().text = (string.Format("重量：{0}",
                    itemData.weight.ToString("0.00") + "t"));
                trans.GetChild(6).GetComponent<Text>().text = "传说掉落等级：" + itemData.GetLegendDropLevelText();
                trans.GetChild(7).gameObject.SetActive(false);
                trans.GetChild(8).gameObject.SetActive(false);
            }
            else if (itemData.itemType == ItemType.TankEngine)//E装置
            {
                trans.GetChild(1).GetComponent<Text>().text = "引擎";
                trans.GetChild(2).GetComponent<Text>().text = (string.Format("承载：{0}", itemData.value.ToString("0.00")+"t"));
                trans.GetChild(3).GetComponent<Text>().text = (string.Format("守备：{0}", itemData.def));
                trans.GetChild(4).GetComponent<Text>().text = (string.Format("重量：{0}",
                    itemData.weight.ToString("0.00") + "t"));
                trans.GetChild(5).GetComponent<Text>().text = "传说掉落等级：" + itemData.GetLegendDropLevelText();
                trans.GetChild(6).gameObject.SetActive(false);
                trans.GetChild(7).gameObject.SetActive(false);
                trans.GetChild(8).gameObject.SetActive(false);
            }
            // Every tank equipment branch shares this description row.
            trans.GetChild(9).GetComponent<Text>().text = ("描述：" + itemData.description);
        }
        else if (DataUtil.IsHumanWeapon(itemData.itemType))
        {
            trans.GetChild(0).GetComponent<Text>().text = "名称：" + StringUtil.GetQualityColorText(
                StringUtil.GetNameById(itemData.id), 0);
            trans.GetChild(1).GetComponent<Text>().text = string.Format("{0}（{1}）", "人类用武器",
                    StringUtil.GetDistanceTypeText(itemData.weaponDistanceType));
            trans.GetChild(2).GetComponent<Text>().text = (string.Format("攻击：{0}", itemData.value));
            trans.GetChild(3).GetComponent<Text>().text = string.Format("范围：{0}",
                    StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes));
            trans.GetChild(4).GetComponent<Text>().text = (string.Format("属性：{0}",
                    StringUtil.GetAttackProperty(itemData.attackProperty)));
            trans.GetChild(5).GetComponent<Text>().text = (string.Format("职业：{0}", 
                    StringUtil.GetCanEquipProp(itemData.canEquipProp)));
            trans.GetChild(6).GetComponent<Text>().text = "传说掉落等级：" + itemData.GetLegendDropLevelText();
            trans.GetChild(7).gameObject.SetActive(false);
            trans.GetChild(8).gameObject.SetActive(false);
            trans.GetChild(9).GetComponent<Text>().text = ("描述：" + itemData.description);
        }
        else if (DataUtil.IsHumanFangju(itemData.itemType))
        {
            trans.GetChild(0).GetComponent<Text>().text = "名称：" + StringUtil.GetQualityColorText(
                StringUtil.GetNameById(itemData.id), 0);
            trans.GetChild(1).GetComponent<Text>().text = (StringUtil.GetItemTypeText(itemData.itemType));
            trans.GetChild(2).GetComponent<Text>().text = (string.Format("防御：{0}", itemData.value));
            trans.GetChild(3).GetComponent<Text>().text = (string.Format("速度：{0}", itemData.speed));
            trans.GetChild(4).GetComponent<Text>().text = ("抗性：");
            trans.GetChild(5).GetComponent<Text>().text = (string.Format("{0} {1}   {2} {3}", 
                StringUtil.GetAttackProperty(AttackProperty.Fire), itemData.defFire,
                StringUtil.GetAttackProperty(AttackProperty.Ice), itemData.defIce));
            trans.GetChild(6).GetComponent<Text>().text = (string.Format("{0} {1}   {2} {3}",
                StringUtil.GetAttackProperty(AttackProperty.Electricity), itemData.defElectricity,
                StringUtil.GetAttackProperty(AttackProperty.Sound), itemData.defSound));
            trans.GetChild(7).GetComponent<Text>().text = (string.Format("{0} {1}   {2} {3}",
                StringUtil.GetAttackProperty(AttackProperty.Gas), itemData.defGas, 
                StringUtil.GetAttackProperty(AttackProperty.Laser), itemData.defLaser));
            trans.GetChild(8).GetComponent<Text>().text = "传说掉落等级：" + itemData.GetLegendDropLevelText();
            trans.GetChild(9).GetComponent<Text>().text = ("描述：" + itemData.description);
        }
        else
        {
            trans.GetChild(0).GetComponent<Text>().text = "名称：" + StringUtil.GetQualityColorText(
                StringUtil.GetNameById(itemData.id), 0);
            trans.GetChild(1).gameObject.SetActive(false);
            trans.GetChild(2).gameObject.SetActive(false);
            trans.GetChild(3).gameObject.SetActive(false);
            trans.GetChild(4).gameObject.SetActive(false);
            trans.GetChild(5).gameObject.SetActive(false);
            trans.GetChild(6).gameObject.SetActive(false);
            trans.GetChild(7).gameObject.SetActive(false);
            trans.GetChild(8).gameObject.SetActive(false);
            trans.GetChild(9).GetComponent<Text>().text = ("描述：" + itemData.description);
        }
    }

    /// <summary>
    /// Renders an enemy into Content child 0. It shows name, level and type, the sprite scaled to
    /// fit, the six elemental resistance markers, the stats scaled by playthrough, the rewards and
    /// up to three drop lines. An id missing from enemyConfigDic, or mapped to null, hides the
    /// whole pane.
    /// </summary>
    void RenderContentEnemy(string id)
    {
        var trans = base.transform.Find("Main").Find("Content").GetChild(0);

        EnemyConfig enemyConfig;
        var result = DataUtil.enemyConfigDic.TryGetValue(id, out enemyConfig);
        if (!result || enemyConfig == null)
        {
            trans.gameObject.SetActive(false);
            return;
        }

        trans.GetChild(0).GetComponent<Text>().text = StringUtil.GetNameById(id);
        trans.GetChild(1).GetComponent<Text>().text = ("LV" + enemyConfig.level);
        trans.GetChild(2).GetComponent<Text>().text = StringUtil.GetEnemyBattlerType(enemyConfig.battlerType);

        Sprite sprite = enemyConfig.gameObject.GetComponent<SpriteRenderer>().sprite;
        Transform imageTrans = trans.GetChild(3).GetChild(0);
        RectTransform imageRect = imageTrans.GetComponent<RectTransform>();
        RectTransform parentRect = imageTrans.parent.GetComponent<RectTransform>();
        // The image is fitted into its parent rect with a 4-unit margin, or into 160x120 when the
        // parent has no RectTransform. Each dimension is kept at least 1 so the division below
        // stays valid.
        Vector2 areaSize = parentRect != null ? parentRect.rect.size : new Vector2(160f, 120f);
        areaSize.x = Mathf.Max(1f, areaSize.x - 4f);
        areaSize.y = Mathf.Max(1f, areaSize.y - 4f);
        // The sprite is drawn at five times its pixel size, then shrunk to fit but never enlarged
        // past that. For example, an area of 204x124 becomes 200x120; a 32x32 sprite becomes
        // 160x160; scale = min(1, 200/160, 120/160) = 0.75, so the final size is 120x120.
        Vector2 spriteSize = sprite.rect.size * 5f;
        float scale = Mathf.Min(1f, Mathf.Min(areaSize.x / Mathf.Max(1f, spriteSize.x),
            areaSize.y / Mathf.Max(1f, spriteSize.y)));
        imageRect.localScale = Vector3.one;
        imageRect.sizeDelta = spriteSize * scale;
        Image image = imageTrans.GetComponent<Image>();
        image.sprite = sprite;
        image.preserveAspect = true;
        image.raycastTarget = false;

        // Resistance rows are matched by GameObject name rather than sibling order: "0" fire, "1"
        // ice, "2" electricity, "3" sound, "4" gas, "5" laser.
        foreach (Transform child in trans.GetChild(4))
        {
            if (child.gameObject.name.Equals("0"))
            {
                InitUserAndTarget(child, enemyConfig.defFire);
            }
            else if (child.gameObject.name.Equals("1"))
            {
                InitUserAndTarget(child, enemyConfig.defIce);
            }
            else if (child.gameObject.name.Equals("2"))
            {
                InitUserAndTarget(child, enemyConfig.defElectricity);
            }
            else if (child.gameObject.name.Equals("3"))
            {
                InitUserAndTarget(child, enemyConfig.defSound);
            }
            else if (child.gameObject.name.Equals("4"))
            {
                InitUserAndTarget(child, enemyConfig.defGas);
            }
            else if (child.gameObject.name.Equals("5"))
            {
                InitUserAndTarget(child, enemyConfig.defLaser);
            }
        }

        // HP and attack are multiplied by the playthrough power from the save; defense, exp and
        // gold are shown unscaled.
        int zhoumuPower = DataUtil.GetZhoumuPower(SaveManager.GetSavePlayer().gameZhoumu);
        foreach (Transform child in trans.GetChild(5))
        {
            if (child.gameObject.name.Equals("0"))
            {
                child.GetChild(1).GetComponent<Text>().text = (enemyConfig.hpMax * zhoumuPower).ToString() ?? "";
            }
            else if (child.gameObject.name.Equals("1"))
            {
                child.GetChild(1).GetComponent<Text>().text = (enemyConfig.atk * zhoumuPower).ToString() ?? "";
            }
            else if (child.gameObject.name.Equals("2"))
            {
                child.GetChild(1).GetComponent<Text>().text = enemyConfig.def.ToString() ?? "";
            }
        }

        foreach (Transform child in trans.GetChild(6))
        {
            if (child.gameObject.name.Equals("0"))
            {
                child.GetChild(1).GetComponent<Text>().text = enemyConfig.exp.ToString() ?? "";
            }
            else if (child.gameObject.name.Equals("1"))
            {
                child.GetChild(1).GetComponent<Text>().text = enemyConfig.gold.ToString() ?? "";
            }
        }

        // When GetBookDropRows returns a list, its entries 0 to 2 fill drop rows "1" to "3", so a
        // non-null result needs at least three entries. Otherwise the names come from the enemy's
        // own getItemList by position.
        string[] dropRows = SoluChapterContent.GetBookDropRows(enemyConfig.id);
        foreach (Transform child in trans.GetChild(7))
        {
            if (child.gameObject.name.Equals("1"))
            {
                child.GetChild(0).GetComponent<Text>().text =
                    dropRows == null ? GetDropItemName(enemyConfig.getItemList, 0) : dropRows[0];
            }
            else if (child.gameObject.name.Equals("2"))
            {
                child.GetChild(0).GetComponent<Text>().text =
                    dropRows == null ? GetDropItemName(enemyConfig.getItemList, 1) : dropRows[1];
            }
            else if (child.gameObject.name.Equals("3"))
            {
                child.GetChild(0).GetComponent<Text>().text =
                    dropRows == null ? GetDropItemName(enemyConfig.getItemList, 2) : dropRows[2];
            }
        }
    }

    /// <summary>
    /// Returns the display name of the drop at the given position, or an empty string when the list
    /// is null or empty, or shorter than index + 1.
    /// </summary>
    string GetDropItemName(List<EnemyGetItem> getItemList, int index)
    {
        if (getItemList == null || getItemList.Count == 0)
        {
            return "";
        }
        if (index < getItemList.Count)
        {
            return StringUtil.GetNameById(getItemList[index].id);
        }
        return "";
    }

    /// <summary>
    /// Children 1 to 4 of a resistance row are markers, and at most one of them is shown. The shown
    /// child is GetEnableIndex(def) + 1. For example, def 600 gives 3 + 1 = 4, def -300 gives 1 + 1
    /// = 2, and def -600 gives 0 + 1 = 1. Def 0 gives -100 + 1 = -99, which matches no child, so
    /// all four markers are hidden.
    /// </summary>
    public void InitUserAndTarget(Transform parentTrans, int def)
    {
        int index = GetEnableIndex(def) + 1;
        for (int i = 1; i < 5; i++)
        {
            if (index == i)
            {
                //功能1、标识弱点
                parentTrans.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                parentTrans.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a resistance value to a marker slot: 512 and above gives 3; 256 to 511 gives 2; -255 to
    /// 255 gives -100, which is the "no marker" value; -511 to -256 gives 1; -512 and below gives
    /// 0. The boundaries are checked from the top down, so each value falls into the first band it
    /// reaches.
    /// </summary>
    public static int GetEnableIndex (int value)
    {
        //def越小，该属性越弱
        if (value >= 512)
        {
            return 3;
        }
        else if (value >= 256)
        {
            return 2;
        }
        else if (value > -256)
        {
            return -100;
        }
        else if (value > -512)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    void Close()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs before RefreshCursor in every caller, because RefreshPage loads the list, the row count
    /// and the cursor clamp that cursor rendering depends on.
    /// </summary>
    void RefreshAll()
    {
        RefreshTop();
        RefreshPage();
    }

    /// <summary>
    /// Hides all 11 rows, then fetches the page for the current category at 11 entries per page,
    /// along with the category total.
    /// </summary>
    void RefreshPage()
    {
        Transform trans = transform.Find("Main").Find("List");
        for (int i = 0; i < 11; i++)
        {
            trans.GetChild(i).gameObject.SetActive(false);
        }
        pageRes = (null, 0, 0);
        pageRes = SaveManager.GetSavePlayer().GetGameTujianPage(pageIndex, 11, arrowIndex);
        tujianMax = SaveManager.GetSavePlayer().GetGameTujianMax(arrowIndex);

        //完成度
        this.transform.Find("Main").Find("Progress").GetComponent<Text>().text =
                (tujianMax > 0 ? pageRes.Item3 * 100f / tujianMax : 0f).ToString("0.00") + "%";
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        // Moves a cursor of -1, left over from an empty page, back to row 0 once the page has
        // entries.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    /// <summary>
    /// Shows only the first curPageMaxCount rows, sets their labels and clears every highlight;
    /// RefreshCursor later sets the highlight again.
    /// </summary>
    void RenderList()
    {
        for (int i = 0; i < 11; i++)
        {
            Transform transform = base.transform.Find("Main").Find("List").GetChild(i);
            transform.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                transform.gameObject.SetActive(true);
                transform.GetChild(1).gameObject.GetComponent<Text>().text = (pageRes.Item1[i].Item2);
            }
            else
            {
                transform.gameObject.SetActive(false);
            }
        }
        // Pulls the cursor onto the last existing row when the page holds fewer rows than before.
        // For example, a cursor of 8 on a 5-entry page becomes 4; on an empty page it becomes -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // The page label is 1-based, e.g. pageIndex 0 of 3 pages reads "1/3".
        transform.Find("Main").Find("List").Find("Page").Find("Page").GetComponent<Text>().text =
            StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
    }

    /// <summary>
    /// Top children 0 to 2 are the tab graphics and 3 to 5 are their labels. Only the selected
    /// tab's graphic is shown, and its label turns red while the others turn black.
    /// </summary>
    void RefreshTop()
    {
        for (int i = 0; i < 3; i++)
        {
            if (arrowIndex == i)
            {
                base.transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(true);
                base.transform.Find("Main").Find("Top").GetChild(i + 3).GetComponent<Text>().color = ConstantSet.selectedRed;
            }
            else
            {
                base.transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(false);
                base.transform.Find("Main").Find("Top").GetChild(i + 3).GetComponent<Text>().color = Color.black;
            }
        }
    }
}
