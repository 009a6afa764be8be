/*
 * Builds one battle action and decides whether it can be used right now. Static factories fill a
 * command for an enemy action, Escape, Fangyu, Yanhu, Idel, a human weapon, a tank weapon, the
 * tank computer, a skill, tank ammo or a human item. Where config exists, they take the attack
 * count, range and menu type from item or skill config; otherwise they log a warning and keep
 * defaults. Menu code asks CheckCanUse with no popups through PickFirstUsableCommand and reads
 * UnusableTagOf for labels. GetTankFirePos finds a muzzle offset from the user for effects, and
 * FilterTargets drops targets that are gone or dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;

public class BattleCommand
{
    /// <summary>
    /// Attack count, default 1. Factories that find item config overwrite it from GetAttackTimes
    /// and set originTimesMod to the same value; without config, both stay 1.
    /// </summary>
    public int originTimes = 1;
    public int originTimesMod = 1;
    public bool isPlayerSet = true;
    public Battler user;
    public ActorStat actorStat;
    public BattlerTeam team;
    public List<Battler> targets;
    internal Battler arenaAim;                  // 竞技场固定对手（回放用）
    public string originId;
    internal bool arenaReplay;
    internal bool arenaReplayFollowUp;
    internal int? arenaReplayShotCount;
    public int holeIndex;
    public AttackRange originRange;
    public WeaponDistanceType originDistanceType;
    public BattleCommanType originType;
    public BattleCommandSecondMenuType secondMenuType;
    public ItemInstance itemInstance;
    public SkillInstance skillInstance;
    public bool wbBarrageExtra;
    internal bool doubleAffixTriggered;
    internal bool devourComboRolled;
    internal int ammoChargePercent;
    internal string procAffixId;
    internal WorldBossPoyingScope wbPoyingScope;
    public int atkFix;
    public string bcText;
    internal SkillInstance originSkillForUseTime;

    /// <summary>
    /// Only team, user and enemyActionObj are set, so actorStat stays null and originType keeps its
    /// enum default.
    /// </summary>
    internal static BattleCommand NewForEnmeyAction(Battler user, GameObject obj) { return new BattleCommand { team = BattlerTeam.Enemy, user = user, enemyActionObj = obj }; }

    /// <summary>
    /// Like the other player factories, this reads user.actorStat, so user must not be null.
    /// </summary>
    internal static BattleCommand NewForEscape(Battler user) { return new BattleCommand { team = BattlerTeam.Player, user = user, actorStat = user.actorStat, originType = BattleCommanType.Escape, secondMenuType = BattleCommandSecondMenuType.None }; }

    internal static BattleCommand NewForFangyu(Battler user) { return new BattleCommand { team = BattlerTeam.Player, actorStat = user.actorStat, user = user, originType = BattleCommanType.Fangyu, secondMenuType = BattleCommandSecondMenuType.None }; }

    internal static BattleCommand NewForYanhu(Battler user) { return new BattleCommand { team = BattlerTeam.Player, actorStat = user.actorStat, user = user, originType = BattleCommanType.Yanhu, secondMenuType = BattleCommandSecondMenuType.None }; }

    internal static BattleCommand NewForIdel(Battler user, string text) { return new BattleCommand { bcText = text, team = BattlerTeam.Player, actorStat = user.actorStat, user = user, originType = BattleCommanType.Idel, secondMenuType = BattleCommandSecondMenuType.None }; }

    /// <summary>
    /// 按配置 id 取物品。取不到就记一条告警并返回 false，调用方把字段留空。
    /// </summary>
    private static bool TryItemData(string id, out ItemData itemData)
    {
        // An entry stored as null also counts as missing, so on true callers can use itemData
        // without checking it; on false the out value is reset to null.
        if (DataUtil.itemDataDic.TryGetValue(id, out itemData) && itemData != null) return true;
        itemData = null;
        Debug.LogWarning("[BattleCommand] 找不到物品配置 " + id + "（两端配置版本不一致/热更缺失）→ 该指令按单发单体执行，不再抛异常卡死回合");
        return false;
    }

    /// <summary>
    /// With a null item, the command falls back to one hit on a single enemy at near distance. With
    /// an item whose config is missing, originTimes stays 1 while range and distance type keep
    /// their enum defaults.
    /// </summary>
    internal static BattleCommand NewForHumanWeapon(Battler user, ItemInstance itemInstance)
    {
        BattleCommand battleCommand = new BattleCommand();
        battleCommand.team = BattlerTeam.Player;
        battleCommand.actorStat = user.actorStat;
        battleCommand.user = user;
        battleCommand.originType = BattleCommanType.HumanWeapon;
        battleCommand.itemInstance = itemInstance;
        battleCommand.secondMenuType = BattleCommandSecondMenuType.None;
        if (itemInstance != null)
        {
            battleCommand.originId = itemInstance.id;
            if (TryItemData(itemInstance.id, out var itemData))
            {
                // GetAttackTimes also reports through its out parameter whether the double affix
                // fired, and stores that in doubleAffixTriggered for this command.
                battleCommand.originTimes = itemData.GetAttackTimes(battleCommand.itemInstance, out battleCommand.doubleAffixTriggered);
                battleCommand.originTimesMod = battleCommand.originTimes;
                battleCommand.originRange = itemData.attackRange;
                battleCommand.originDistanceType = itemData.weaponDistanceType;
            }
        }
        else
        {
            battleCommand.originTimes = 1;
            battleCommand.originRange = AttackRange.SingleEnemy;
            battleCommand.originDistanceType = WeaponDistanceType.NearDistance;
        }
        return battleCommand;
    }

    internal static BattleCommand NewForTankWeapon(Battler user, ItemInstance itemInstance, int holeIndex)
    {
        BattleCommand battleCommand = new BattleCommand();
        // GetTankFirePos later looks up the child named "hole" + (holeIndex + 1), so holeIndex 0
        // maps to "hole1".
        battleCommand.holeIndex = holeIndex;
        battleCommand.team = BattlerTeam.Player;
        battleCommand.actorStat = user.actorStat;
        battleCommand.user = user;
        battleCommand.originType = BattleCommanType.TankWeapon;
        battleCommand.itemInstance = itemInstance;
        battleCommand.secondMenuType = BattleCommandSecondMenuType.None;
        if (itemInstance != null)
        {
            battleCommand.originId = itemInstance.id;
            if (TryItemData(itemInstance.id, out var itemData))
            {
                battleCommand.originTimes = itemData.GetAttackTimes(battleCommand.itemInstance, out battleCommand.doubleAffixTriggered);
                battleCommand.originTimesMod = battleCommand.originTimes;
                battleCommand.originRange = itemData.attackRange;
            }
        }
        return battleCommand;
    }

    /// <summary>
    /// originId here is the config's computerAffixId rather than the item id, and itemData must not
    /// be null.
    /// </summary>
    internal static BattleCommand NewForTankComputer(Battler user, ItemInstance itemInstance, ItemData itemData)
    {
        return new BattleCommand
        {
            team = BattlerTeam.Player,
            actorStat = user.actorStat,
            user = user,
            originType = BattleCommanType.TankComputer,
            itemInstance = itemInstance,
            secondMenuType = BattleCommandSecondMenuType.None,
            originId = itemData.computerAffixId
        };
    }

    internal static BattleCommand NewForSkill(Battler user, SkillInstance skillInstance)
    {
        BattleCommand battleCommand = new BattleCommand();
        battleCommand.team = BattlerTeam.Player;
        battleCommand.actorStat = user.actorStat;
        battleCommand.user = user;
        battleCommand.originType = BattleCommanType.HumanSkill;
        battleCommand.skillInstance = skillInstance;
        battleCommand.secondMenuType = BattleCommandSecondMenuType.None;
        if (skillInstance != null)
        {
            battleCommand.originId = skillInstance.id;
            // When the config is missing, secondMenuType stays None and originRange stays at its
            // enum default.
            if (!DataUtil.skillConfigDic.TryGetValue(skillInstance.id, out var skillConfig))
            {
                // 特技配置缺失时记告警，用默认值继续
                Debug.LogWarning("[BattleCommand] 找不到特技配置 " + skillInstance.id + "（热更配置缺失/两端版本不一致）→ 该特技按默认射程与无二级菜单执行");
            }
            else
            {
                battleCommand.secondMenuType = skillConfig.secondMenuType;
                battleCommand.originRange = skillConfig.originRange;
            }
        }
        return battleCommand;
    }

    internal static BattleCommand NewForAmmo(Battler user, ItemInstance itemInstance)
    {
        BattleCommand battleCommand = new BattleCommand();
        battleCommand.team = BattlerTeam.Player;
        battleCommand.actorStat = user.actorStat;
        battleCommand.user = user;
        battleCommand.originType = BattleCommanType.TankAmmo;
        battleCommand.itemInstance = itemInstance;
        battleCommand.secondMenuType = BattleCommandSecondMenuType.None;
        if (itemInstance != null)
        {
            battleCommand.originId = itemInstance.id;
            if (TryItemData(itemInstance.id, out var itemData))
            {
                battleCommand.originTimes = itemData.GetAttackTimes(battleCommand.itemInstance, out battleCommand.doubleAffixTriggered);
                battleCommand.originTimesMod = battleCommand.originTimes;
                battleCommand.originRange = itemData.attackRange;
            }
        }
        return battleCommand;
    }

    /// <summary>
    /// Unlike the weapon factories, originTimes is fixed at 1 whatever the config says, and only
    /// the range is read from config.
    /// </summary>
    internal static BattleCommand NewForHumanItem(Battler user, ItemInstance itemInstance)
    {
        // 没道具时返回 null，由调用方退回自动出招
        if (itemInstance == null)
        {
            Debug.LogWarning("[BattleCommand] NewForHumanItem 收到空道具实例 → 返回 null（调用方退回自动出招）");
            return null;
        }
        BattleCommand battleCommand = new BattleCommand();
        battleCommand.team = BattlerTeam.Player;
        battleCommand.actorStat = user.actorStat;
        battleCommand.user = user;
        battleCommand.originType = BattleCommanType.HumanItem;
        battleCommand.itemInstance = itemInstance;
        battleCommand.originId = itemInstance.id;
        battleCommand.originTimes = 1;
        battleCommand.secondMenuType = BattleCommandSecondMenuType.None;
        if (TryItemData(itemInstance.id, out var itemData))
        {
            battleCommand.originRange = itemData.attackRange;
        }
        return battleCommand;
    }

    /// <summary>返回第一个判定可用的下标；判定抛异常按不可用处理，全都不可用返回 -1。</summary>
    internal static int PickFirstUsableIndex(int count, Func<int, bool> usable)
    {
        // Checks indices in ascending order and stops at the first true. Example: count 3,
        // usable(0) throws, usable(1) is false, usable(2) is true, so the result is 2. A negative
        // or zero count, or a null check, gives -1 at once.
        if (count <= 0 || usable == null) return -1;
        for (int i = 0; i < count; i++)
        {
            bool ok;
            try { ok = usable(i); }
            catch { ok = false; }
            if (ok) return i;
        }
        return -1;
    }

    /// <summary>
    /// 返回列表里第一个"此刻能用"的指令；全都用不了就返回 null。判定时不弹框。
    /// </summary>
    internal static BattleCommand PickFirstUsableCommand(List<BattleCommand> list)
    {
        if (list == null || list.Count == 0) return null;
        // Passing false keeps CheckCanUse from opening message boxes while scanning, and null
        // entries are skipped as unusable.
        int idx = PickFirstUsableIndex(list.Count, k => list[k] != null && list[k].CheckCanUse(false));
        return idx >= 0 ? list[idx] : null;
    }

    /// <summary>菜单条目尾缀提示（战车武器限定）</summary>
    internal static string UnusableTag(bool isTankWeapon, bool broken, int ammoNum)
    {
        // Only tank weapons get a tag, and a broken weapon shows the broken tag even when it is
        // also out of ammo; the ammo tag fires only when ammoNum is exactly 0, matching
        // CheckCanUse.
        if (!isTankWeapon) return "";
        if (broken) return "（已破坏）";
        if (ammoNum == 0) return "（无弹药）";
        return "";
    }

    internal static string UnusableTagOf(BattleCommand bc)
    {
        if (bc == null) return "";
        // A disabled world-boss slot wins over every other tag and applies to any command type,
        // not just tank weapons.
        if (WorldBossBattle.IsWeaponDisabled(bc)) return "（失效）";
        if (bc.originType != BattleCommanType.TankWeapon || bc.itemInstance == null) return "";
        return UnusableTag(true, bc.itemInstance.tankSituation == TankEquipSituation.Broken, bc.itemInstance.ammoNum);
    }

    internal bool CheckCanUse(bool tip = true)
    {
        // Checks run in a fixed order and the first failure returns false: local arena
        // restriction, the "shenbao" limit, world-boss slot disabled, then the type-specific
        // rules. When tip is true, each failure opens a message box whose close handler
        // reactivates the battle menu and closes the box. In the arena rule, && binds tighter than
        // ||, so every HumanItem is blocked but only the skill with id "soldier_0003" among
        // skills.
        if (BattleRules.LocalArena && !HunterArenaPreview.ControlsEnabled && (originType == BattleCommanType.HumanItem || originType == BattleCommanType.HumanSkill && skillInstance?.id == "soldier_0003"))
        {
            if (tip) BattleMsgPanel.GetInstance()?.Open("竞技场使用登记阵容，无法使用背包道具", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
            return false;
        }
        if (originType == BattleCommanType.HumanItem && itemInstance != null && itemInstance.id == "shenbao" && !Action_Shenbao.CanUse(this))
        {
            if (tip) BattleMsgPanel.GetInstance().Open("肾宝仅限人或狗对自己使用，每场最多5次", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
            return false;
        }
        if (WorldBossBattle.IsWeaponDisabled(this))
        {
            if (tip) BattleMsgPanel.GetInstance().Open("该武器槽已失效，下回合行动结束后恢复", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
            return false;
        }
        if (originType == BattleCommanType.TankWeapon)            // 战车武器：破坏/没弹药不能用
        {
            if (itemInstance == null) { Debug.LogWarning("[BattleCommand] 战车武器指令没有武器实例 → 判不可用"); return false; }
            if (itemInstance.tankSituation == TankEquipSituation.Broken)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("破坏装备不能使用", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
            if (itemInstance.ammoNum == 0)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("没有弹药", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
        }
        else if (originType == BattleCommanType.TankAmmo)       // 战车炮弹：必须装着能吃炮弹的主炮
        {
            // Ammo with no item or a count of zero or less is refused silently, with no message
            // box.
            if (itemInstance == null || itemInstance.num <= 0) return false;
            // Only slot 0 of the tank's holes is treated as the main gun; a missing tankStat, null
            // holes or an empty array all yield null here.
            var hole = (user != null && user.tankStat != null && user.tankStat.holes != null && user.tankStat.holes.Length != 0) ? user.tankStat.holes[0] : null;
            if (hole == null)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("没有主炮，不能使用炮弹", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
            if (hole.itemType != ItemType.TankMain)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("没有主炮，不能使用炮弹", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
            if (hole.tankSituation == TankEquipSituation.Broken)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("主炮破坏，不能使用炮弹", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
            // The main gun's config must exist and show exactly one attack, Fire property and
            // SingleEnemy range. A missing config gives the same message, plus the warning
            // TryItemData logs.
            if (!TryItemData(hole.id, out var idata) || idata.attackTimes != 1 || idata.attackProperty != AttackProperty.Fire || idata.attackRange != AttackRange.SingleEnemy)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("该主炮不能使用炮弹", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
        }
        else if (originType == BattleCommanType.HumanSkill)          // 特技：次数耗尽/这一态用不了
        {
            if (skillInstance == null) { Debug.LogWarning("[BattleCommand] 特技指令没有技能实例 → 判不可用"); return false; }
            if (skillInstance.useTimesLeft <= 0)
            {
                if (tip) BattleMsgPanel.GetInstance().Open("特技次数耗尽，无法使用", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true);
                return false;
            }
            // A skill of type Tank is allowed only while user.tankStat is non-null, and every
            // other type only while it is null; user itself must not be null here.
            if (user.tankStat != null) { if (skillInstance.type != SkillType.Tank) { if (tip) BattleMsgPanel.GetInstance().Open("当前特技无法在乘坐战车状态下使用", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true); return false; } }
            else if (skillInstance.type == SkillType.Tank) { if (tip) BattleMsgPanel.GetInstance().Open("当前特技无法在未乘坐战车状态下使用", true, delegate { BattleMenuPanel.GetInstance().ReActive(); BattleMsgPanel.GetInstance().Close(); }, true); return false; }
        }
        return true;
    }

    /// <summary>
    /// Returns the muzzle position minus the user's position, trying sources in order: world-boss
    /// skin muzzle, the ApprovedVehicleVisual muzzle for the category, the first part of the
    /// DesertApprovedVisual category, an active child of the hole, the hole's first child with a
    /// warning, and finally Vector3.zero.
    /// </summary>
    internal Vector3 GetTankFirePos()
    {
        Vector3 dungeonMuzzle;
        if (WorldBossVehicleSkinFx.TryMuzzleWorld(this, out dungeonMuzzle)) return dungeonMuzzle - user.transform.position;
        var tankInst = user == null ? null : user.transform.Find("TankInstance");
        var tankVisual = tankInst == null ? null : tankInst.GetComponent<DesertApprovedVisual>();
        var category = WorldBossVehicleSkins.Category(this);
        var muzzle = tankInst?.GetComponent<ApprovedVehicleVisual>()?.Muzzle(category);
        if (muzzle != null) return muzzle.position - user.transform.position;
        // The foreach returns on its first element, so this takes the first part of the category
        // and falls through only when the category has none.
        if (tankVisual != null && category >= 0) foreach (var part in tankVisual.Parts(category)) return part.position - user.transform.position;
        var hole = tankInst == null ? null : tankInst.Find("hole" + (holeIndex + 1));
        if (hole != null)
        {
            // Takes the first child that is active in the hierarchy; the second loop below runs
            // only when none is active and also returns on its first child.
            foreach (Transform child in hole) if (child.gameObject.activeInHierarchy) return MuzzleOffsetFromUser(child);
            foreach (Transform child in hole)
            {
                // 孔位下没有激活的武器外观，退回孔第一个子节点（可能是隐藏外观），并告警一次
                WarnBadTankHoleOnce(hole);
                return MuzzleOffsetFromUser(child);
            }
        }
        return Vector3.zero;
    }

    /// <summary>挂点相对玩家的开火偏移；顺带让该挂点上的开火特效出弹</summary>
    private Vector3 MuzzleOffsetFromUser(Transform part)
    {
        // The world position comes from the ship's MuzzleWorld when a DesertShipVisual is above
        // the part, else from the part's first child, else from the part itself.
        var ship = part.GetComponentInParent<DesertShipVisual>();
        Vector3 muzzleLocal = ship != null ? ship.MuzzleWorld(part) : part.childCount > 0 ? part.GetChild(0).position : part.position;
        // Calling this has a side effect: it fires the ship's muzzle effect on the part, unless a
        // world-boss vehicle skin is selected for this command.
        if (ship != null && !WorldBossVehicleSkins.Selected(this)) ship.Fire(part);               // 开炮枪口闪光
        // Without a user, the world position is returned as is rather than as an offset.
        if (user == null) return muzzleLocal;
        return muzzleLocal - user.transform.position;
    }

    /// <summary>
    /// The flag lives on the command instance, so each new command can log the bad-hole warning
    /// once more.
    /// </summary>
    private bool _badHoleWarned;
    private void WarnBadTankHoleOnce(Transform hole)
    {
        if (_badHoleWarned) return;
        _badHoleWarned = true;
        string kids = "";
        // Joins the child names with commas for the log, e.g. children A and B give "A,B".
        foreach (Transform c in hole) kids += (kids.Length > 0 ? "," : "") + c.name;
        Debug.LogWarning("[Battle] 战车挂点孔位 " + hole.name + " 下没有任何激活的武器外观（实际子节点=" + kids + "），开火位置已退回该孔第一个子节点 → 请检查底盘 prefab 的 Main/Second/Special 命名是否合约定（用户：" + (user != null ? user.GetBattlerName() : "?") + "）");
    }

    internal static List<Battler> FilterTargets(List<Battler> targets)
    {
        // Keeps only targets still in the BattleManager's battler list with HP above 0, and
        // returns a new list without changing the input.
        return targets.Where(b => BattleManager.GetInstance().battlers.Contains(b) && b.GetHp() > 0).ToList();
    }

    public GameObject enemyActionObj;

    public BattleCommand() { }
    /// <summary>
    /// Used for enemy commands: sets only team Enemy and the user.
    /// </summary>
    public BattleCommand(Battler user) { this.team = BattlerTeam.Enemy; this.user = user; }
}
