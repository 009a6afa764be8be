/*
 * Draws the player battler's status cell: Refresh hides every child first, then shows the human,
 * dog or tank cell and whichever damage marks apply. Non-player battlers leave everything hidden.
 * Tank cells are found by chassis id. If none exists, one is built at runtime with a portrait, and
 * computer or engine icons are created on demand by SetIcon and AddIcon. Created cells and icons
 * stay as children, so later refreshes find them and only toggle whether they are active.
 * Portraits that need the white status look share one material, created lazily from a shader in
 * Resources.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BattleStatPanel : MonoBehaviour
{
    /// <summary>
    /// Fallback placement and size for damage icons built at runtime when the cell has no matching
    /// anchor node.
    /// </summary>
    readonly static Vector2 COMPUTER_POS = new Vector2(20, -15);
    readonly static Vector2 ENGINE_POS = new Vector2(95, -25);
    readonly static Vector2 ICON_SIZE = new Vector2(80, 80);
    const string UI_SPRITE_FOLDER = "Image/UI";
    /// <summary>
    /// Shared by all panels and built once on first use by StatusPortraitMaterial; it stays null
    /// while the shader cannot be loaded.
    /// </summary>
    static Material thunderPortraitMaterial;

    public void Refresh(Battler battler)
    {
        // Because every cell is hidden first, a non-player battler, or an actor whose race is
        // neither People nor Dog, ends up with nothing shown.
        InitTrans(transform);
        if (battler.battlerTeam != BattlerTeam.Player)
        {
            return;
        }
        if (battler.tankStat == null)
        {
            // A battler without a tank stat is an actor; if its config is not found, its race is
            // taken as People.
            var actor = DataUtil.GetActorConfigForBattle(battler.actorStat.id);
            ActorRace race = actor != null ? actor.race : ActorRace.People;
            //猎人
            if (race == ActorRace.People)
            {
                RefreshHuman(battler);
                return;
            }
            if (race == ActorRace.Dog)
            {
                RefreshDog(battler);
                return;
            }
        }
        //坦克
        else
        {
            RefreshTank(battler);
        }
    }

    void RefreshTank(Battler battler)
    {
        string dipanId = battler.tankStat.dipanId;
        if (string.IsNullOrEmpty(dipanId))
        {
            return;
        }
        // Cells are named by chassis id, so a cell built earlier by BuildTankCell is found and
        // reused here.
        Transform tankCell = transform.Find(dipanId);
        if (tankCell == null)
        {
            tankCell = BuildTankCell(dipanId);
        }
        // Hides the portrait child and icons left over from the last refresh before the ones that
        // still apply are switched back on.
        InitTrans(tankCell);

        // For chassis no6 the portrait is replaced with the sprite from
        // ApprovedVehicleVisual.Picture, only when it differs from the current one, so repeated
        // refreshes do not reassign it.
        if (dipanId == "no6")
        {
            Sprite approvedPortrait = TorsaVia.WorldBoss.ApprovedVehicleVisual.Picture(dipanId);
            Image portraitImage = tankCell.GetComponent<Image>();
            if (approvedPortrait != null && portraitImage != null && portraitImage.sprite != approvedPortrait)
            {
                portraitImage.sprite = approvedPortrait;
                portraitImage.preserveAspect = true;
                portraitImage.material = StatusPortraitMaterial();
            }
        }

        // Shows again the child portrait that InitTrans just hid; only cells built for tank_ltcj
        // have this child.
        Transform portrait = tankCell.Find("ThunderStatusPortrait");
        if (portrait != null)
        {
            portrait.gameObject.SetActive(true);
        }
        tankCell.gameObject.SetActive(true);

        bool computerBroken = false;
        bool computerInjure = false;
        // A broken part outranks injured ones: with parts [Injure, Broken] the broken icon shows
        // and the injured icon stays hidden, and with no damaged part neither shows.
        foreach (var item in battler.tankStat.computer)
        {
            if (item == null)
            {
                continue;
            }
            if (item.tankSituation == TankEquipSituation.Broken)
            {
                computerBroken = true;
            }
            else if (item.tankSituation == TankEquipSituation.Injure)
            {
                computerInjure = true;
            }
        }
        if (computerBroken)
        {
            SetIcon(tankCell, "computer_broken", "computer", "broken_computer", COMPUTER_POS);
        }
        else if (computerInjure)
        {
            SetIcon(tankCell, "computer_injure", "computer", "injure_computer", COMPUTER_POS);
        }

        bool engineBroken = false;
        bool engineInjure = false;
        // Engines follow the same rule as computers: any broken part selects the broken icon,
        // otherwise any injured part selects the injured icon.
        foreach (var item in battler.tankStat.engine)
        {
            if (item == null)
            {
                continue;
            }
            if (item.tankSituation == TankEquipSituation.Broken)
            {
                engineBroken = true;
            }
            else if (item.tankSituation == TankEquipSituation.Injure)
            {
                engineInjure = true;
            }
        }
        if (engineBroken)
        {
            SetIcon(tankCell, "engine_broken", "engine", "broken_engine", ENGINE_POS);
        }
        else if (engineInjure)
        {
            SetIcon(tankCell, "engine_injure", "engine", "injure_engine", ENGINE_POS);
        }
    }

    /// <summary>查找或创建子图标，统一设激活状态。</summary>
    static void SetIcon(Transform cell, string icon, string anchorNode, string spriteId, Vector2 defaultPos)
    {
        // Icons are reused by name, and only a missing one is built; if its sprite cannot be
        // loaded, nothing is shown.
        Transform iconTrans = cell.Find(icon);
        if (iconTrans == null)
        {
            iconTrans = AddIcon(cell, icon, anchorNode, spriteId, defaultPos);
        }
        if (iconTrans == null)
        {
            return;
        }
        iconTrans.gameObject.SetActive(true);
    }

    /// <summary>
    /// 运行时为未预设 UI 预制体的坦克（如 tank_ltcj）补一层状态立绘面板。
    /// tank_ltcj 取 ThunderOutline，其余取 dipanId + "_C"，缺失时回落该车的 lookLine。
    /// 控制台 / 发动机损坏图标仍按 spriteId 对应单图加载（叠加于立绘之上）。
    /// </summary>
    Transform BuildTankCell(string dipanId)
    {
        GameObject cellObj = new GameObject(dipanId, typeof(RectTransform));
        RectTransform cell = (RectTransform)cellObj.transform;
        cell.SetParent(transform, false);
        // The cell is anchored and pivoted at the panel's bottom-right corner, with a fixed size
        // of 300 by 120.
        cell.pivot = cell.anchorMin = cell.anchorMax = new Vector2(1, 0);
        cell.anchoredPosition = Vector2.zero;
        cell.sizeDelta = new Vector2(300, 120);

        TankConfig tankConfig = DataUtil.GetTankConfigSafe(dipanId);
        Sprite sprite = dipanId == "tank_ltcj"
            ? HotRes.LoadSprite("WorldBoss/UI", "ThunderOutline", true)
            : HotRes.LoadSprite(UI_SPRITE_FOLDER, dipanId + "_C", true);
        if (sprite == null && tankConfig != null)
        {
            // 回落为 lookLine
            sprite = tankConfig.lookLine;
        }
        // If neither sprite nor lookLine exists, the cell gets no Image, and only damage icons can
        // appear in it.
        if (sprite != null)
        {
            Image portrait = cellObj.AddComponent<Image>();
            portrait.sprite = sprite;
            portrait.raycastTarget = false;

            // ltcj 为非正方形立绘：另建子对象保持比例并使用状态材质。
            if (dipanId == "tank_ltcj")
            {
                portrait.enabled = false; // 隐藏根节点立绘，改由子对象显示

                GameObject portraitObj = new GameObject("ThunderStatusPortrait", typeof(RectTransform), typeof(Image))
                {
                    layer = cellObj.layer
                };
                portraitObj.transform.SetParent(cell, false);
                RectTransform portraitRect = (RectTransform)portraitObj.transform;
                // The child is anchored at bottom centre, 10 units below the cell's lower edge,
                // and preserveAspect fits the sprite inside the 320 by 160 box.
                portraitRect.pivot = portraitRect.anchorMin = portraitRect.anchorMax = new Vector2(0.5f, 0.0f);
                portraitRect.anchoredPosition = new Vector2(0f, -10f);
                portraitRect.sizeDelta = new Vector2(320f, 160f);       // 2:1
                Image portraitImage = portraitObj.GetComponent<Image>();
                portraitImage.sprite = sprite;
                portraitImage.preserveAspect = true;
                portraitImage.raycastTarget = false;
                portraitImage.material = StatusPortraitMaterial();
            }
        }
        // Returned inactive; RefreshTank switches it on once it is set up.
        cellObj.SetActive(false);
        return cell;
    }

    /// <summary>
    /// 战斗状态立绘白影材质，由 Resources 中的 ThunderStatusWhite 着色器创建。
    /// </summary>
    static Material StatusPortraitMaterial()
    {
        // While the shader cannot be loaded, every call tries again and returns null.
        if (thunderPortraitMaterial == null)
        {
            Shader statusShader = Resources.Load<Shader>("WorldBoss/UI/ThunderStatusWhite");
            if (statusShader != null)
            {
                thunderPortraitMaterial = new Material(statusShader);
            }
        }
        return thunderPortraitMaterial;
    }

    /// <summary>加载图标精灵，创建 RectTransform+Image 子对象，设位置与锚点。</summary>
    static Transform AddIcon(Transform cell, string icon, string anchorNode, string spriteId, Vector2 defaultPos)
    {
        Sprite sprite = HotRes.LoadSprite(UI_SPRITE_FOLDER, spriteId, true);
        if (sprite == null)
        {
            return null;
        }
        GameObject iconObj = new GameObject(icon, typeof(RectTransform));
        RectTransform iconTf = (RectTransform)iconObj.transform;
        iconTf.SetParent(cell, false);
        // The icon starts centred at defaultPos with ICON_SIZE. If the cell has a RectTransform
        // child named anchorNode, that child's anchors, pivot, position and size replace these
        // values.
        iconTf.pivot = iconTf.anchorMin = iconTf.anchorMax = new Vector2(0.5f, 0.5f);
        iconTf.sizeDelta = ICON_SIZE;
        iconTf.anchoredPosition = defaultPos;
        if (cell.Find(anchorNode) is RectTransform anchorRect)
        {
            iconTf.anchorMin = anchorRect.anchorMin;
            iconTf.anchorMax = anchorRect.anchorMax;
            iconTf.pivot = anchorRect.pivot;
            iconTf.anchoredPosition = anchorRect.anchoredPosition;
            iconTf.sizeDelta = anchorRect.sizeDelta;
        }
        Image iconImg = iconObj.AddComponent<Image>();
        iconImg.sprite = sprite;
        iconImg.raycastTarget = false;
        // Created hidden; SetIcon switches it on.
        iconObj.SetActive(false);
        return iconTf;
    }

    void RefreshDog(Battler battler)
    {
        // The panel needs a child named dog that holds a protect node. The shield mark shows when
        // equipment slot 4 is filled and either the silver armor is flagged broken or the item id
        // is ec_5000.
        Transform cell = transform.Find("dog");
        InitTrans(cell);
        cell.gameObject.SetActive(true);

        //如果装备3号护盾
        if (battler.actorStat.equiped[4] != null)
        {
            if (battler.IsSilverArmorBroken || battler.actorStat.equiped[4].id.Equals("ec_5000"))
            {
                cell.Find("protect").gameObject.SetActive(true);
            }
        }
    }

    void RefreshHuman(Battler battler)
    {

        // The same shield rule as RefreshDog, applied to the human cell, which also needs a
        // protect child.
        Transform cell = transform.Find("human");

        InitTrans(cell);
        cell.gameObject.SetActive(true);

        //如果装备3号护盾
        if (battler.actorStat.equiped[4] != null)
        {
            if (battler.IsSilverArmorBroken || battler.actorStat.equiped[4].id.Equals("ec_5000"))
            {
                cell.Find("protect").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 初始化关闭所有图标
    /// </summary>
    /// <param name="parentTrans"></param>
    void InitTrans(Transform parentTrans)
    {
        // Only direct children are hidden; deeper nodes keep their own state but disappear along
        // with their hidden parent.
        foreach (Transform item in parentTrans)
        {
            item.gameObject.SetActive(false);
        }
    }
}
