/*
 * Holds the battle tuning values as global static fields, with the in-package feel as their
 * initial values. Apply copies into these fields only the values a DTO actually carries, so any
 * reads after it see the new values. The Poying helpers decide whether an ammo id counts as Poying
 * ammo, either regardless of the switch or only while it is on. DungeonLootStarMax, the four affix
 * weights and the two bounty fields are not set by Apply.
 */
using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
/// BattleTuning —— 战斗手感调参的当前取值（全局静态）。
/// 默认值 = 包内原版手感；HotConfig 的 battleTuning（<see cref="BattleTuningDto"/>）由 HotContentRegistry 调 Apply 覆盖，
/// DTO 里为 null 的项保持原值。热更侧经 ILRuntime 绑定（BattleTuning_Binding）直接读写字段。
/// </summary>
[Preserve]
public static class BattleTuning
{
    // ---------------- 破影弹（断章之影专用弹药）----------------
    // 攻略页口径：暴击率 +30%，基础伤害倍率 2.5，倍率随穴一武器星级提升
    public static bool PoyingEnabled = true;
    public static float PoyingBaseMul = 2.5f;
    public static float PoyingStarCoef = 0.1f;
    public static float PoyingCritAdd = 0.3f;
    /// <summary>
    /// Compared by exact string in IsPoyingAmmoId, and Apply replaces it only with a non-empty id,
    /// so Apply cannot clear it.
    /// </summary>
    public static string PoyingAmmoId = "am_wb_shadow";

    // ---------------- 战车部件 / 伤害系数 ----------------
    public static float TankPartHpScale = 1f;
    /// <summary>
    /// Scales at 1 leave values as they are.
    /// </summary>
    public static float TankDipanHpScale = 1f;
    public static float PlayerTankDamageScale = 1f;
    public static float EnemyTankDamageScale = 1f;
    /// <summary>打穿 SP 的溢出伤害转给车内人员的比例；0 = 不转。</summary>
    public static float OverflowToActorRate = 0f;
    /// <summary>部件破防门槛：单次溢出伤害低于它不扣部件耐久；0 = 无门槛。</summary>
    public static float PartBreakMinDamage = 0f;

    // ---------------- 传说怪战中突变 ----------------
    public static bool EnemyBattleMutate = true;
    public static float MutateHpThresholdRatio = 0.5f;
    public static float MutateDoubleChance = 0.1f;
    public static float MutateSingleChance = 0.4f;

    // ---------------- 伤害飘字 ----------------
    public static bool ShowDamageFloat = true;
    public static float FloatSize = 0.04f;
    public static float FloatRise = 0.6f;
    public static float FloatDur = 0.9f;
    public static float FloatCritScale = 1.3f;

    // ---------------- 掉落 ----------------
    public static float EnemyDropRateScale = 1f;
    /// <summary>传说怪掉传说装的概率（1 = 原版必掉）。</summary>
    public static float LegendDropRateScale = 1f;
    /// <summary>非空 = 传说掉落固定成这件。</summary>
    public static string LegendDropItemId;
    /// <summary>地牢掉落星数上限；0 = 旧公式。</summary>
    public static int DungeonLootStarMax = 0;

    // 4 个特殊后缀的掉落权重（不在 AffixProc 表里）
    public static float AffixWeightShuangdan = 1f;
    /// <summary>
    /// All four weights start at 1, so the four affixes begin equally likely relative to one
    /// another.
    /// </summary>
    public static float AffixWeightZhennv = 1f;
    public static float AffixWeightDongxi = 1f;
    public static float AffixWeightWanmei = 1f;

    // ---------------- 赏金首（hunter_0005 寻找）----------------
    /// <summary>&gt;0 = 寻找命中率固定为该百分比。</summary>
    public static float BountyHitRate = 0f;
    /// <summary>&gt;0 = 寻找不扣技能次数。</summary>
    public static float BountyNoCost = 0f;

    // ---------------- 其它 ----------------
    public static float EnemyPowerScale = 1f;
    public static float GoldDamageScale = 1f;
    /// <summary>金钱/传奇增伤百分比上限；0 = 不封顶。</summary>
    public static float GoldDamageCapPct = 0f;
    public static float ZhongzhanProcRate = 0.1f;

    /// <summary>用服务端/热更推来的调参覆盖当前值；字段为 null = 保持原值。</summary>
    public static void Apply(BattleTuningDto dto)
    {
        // A null DTO changes nothing and writes no log.
        if (dto == null)
        {
            return;
        }
        // Each nullable field is applied only when it has a value. For example, a DTO carrying
        // only floatDur = 1.2 sets FloatDur to 1.2 and keeps every other value.
        if (dto.poyingEnabled.HasValue) PoyingEnabled = dto.poyingEnabled.Value;
        if (dto.poyingBaseMul.HasValue) PoyingBaseMul = dto.poyingBaseMul.Value;
        if (dto.poyingStarCoef.HasValue) PoyingStarCoef = dto.poyingStarCoef.Value;
        if (dto.poyingCritAdd.HasValue) PoyingCritAdd = dto.poyingCritAdd.Value;
        // A null or empty id is ignored, so the current Poying ammo id is kept.
        if (!string.IsNullOrEmpty(dto.poyingAmmoId)) PoyingAmmoId = dto.poyingAmmoId;

        if (dto.tankPartHpScale.HasValue) TankPartHpScale = dto.tankPartHpScale.Value;
        if (dto.tankDipanHpScale.HasValue) TankDipanHpScale = dto.tankDipanHpScale.Value;
        if (dto.playerTankDamageScale.HasValue) PlayerTankDamageScale = dto.playerTankDamageScale.Value;
        if (dto.enemyTankDamageScale.HasValue) EnemyTankDamageScale = dto.enemyTankDamageScale.Value;
        if (dto.overflowToActorRate.HasValue) OverflowToActorRate = dto.overflowToActorRate.Value;
        if (dto.partBreakMinDamage.HasValue) PartBreakMinDamage = dto.partBreakMinDamage.Value;

        if (dto.enemyBattleMutate.HasValue) EnemyBattleMutate = dto.enemyBattleMutate.Value;
        if (dto.mutateHpThresholdRatio.HasValue) MutateHpThresholdRatio = dto.mutateHpThresholdRatio.Value;
        if (dto.mutateDoubleChance.HasValue) MutateDoubleChance = dto.mutateDoubleChance.Value;
        if (dto.mutateSingleChance.HasValue) MutateSingleChance = dto.mutateSingleChance.Value;

        if (dto.showDamageFloat.HasValue) ShowDamageFloat = dto.showDamageFloat.Value;
        if (dto.floatSize.HasValue) FloatSize = dto.floatSize.Value;
        if (dto.floatRise.HasValue) FloatRise = dto.floatRise.Value;
        if (dto.floatDur.HasValue) FloatDur = dto.floatDur.Value;
        if (dto.floatCritScale.HasValue) FloatCritScale = dto.floatCritScale.Value;

        if (dto.enemyDropRateScale.HasValue) EnemyDropRateScale = dto.enemyDropRateScale.Value;
        if (dto.legendDropRateScale.HasValue) LegendDropRateScale = dto.legendDropRateScale.Value;
        // Unlike the Poying id, only null is skipped here, so an empty string is applied as it is.
        if (dto.legendDropItemId != null) LegendDropItemId = dto.legendDropItemId;

        if (dto.enemyPowerScale.HasValue) EnemyPowerScale = dto.enemyPowerScale.Value;
        if (dto.goldDamageScale.HasValue) GoldDamageScale = dto.goldDamageScale.Value;
        if (dto.goldDamageCapPct.HasValue) GoldDamageCapPct = dto.goldDamageCapPct.Value;
        if (dto.zhongzhanProcRate.HasValue) ZhongzhanProcRate = dto.zhongzhanProcRate.Value;

        // The log shows only a summary of the values after applying.
        Debug.Log("[BattleTuning] 已应用战斗调参：破影=" + (PoyingEnabled ? "开" : "关") + " ×" + PoyingBaseMul
            + " 突变=" + (EnemyBattleMutate ? "开" : "关") + " 掉落×" + EnemyDropRateScale + " 敌强×" + EnemyPowerScale);
    }

    /// <summary>是不是破影弹（含钱包里的付费/残念两种虚拟弹），不看开关。</summary>
    public static bool IsPoyingAmmoId(string id)
    {
        // A null or empty id never counts as Poying ammo.
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }
        // Matches either the configured ammo id or an id that the world boss Poying wallet treats
        // as virtual.
        return id == PoyingAmmoId || TorsaVia.WorldBoss.WorldBossPoyingWallet.IsVirtual(id);
    }

    /// <summary>破影弹且破影效果开着：按破影规则结算（倍率/暴击/专用词条）。</summary>
    public static bool IsPoyingAmmo(string id)
    {
        // Adds the switch on top of the id check. With PoyingEnabled false, PoyingAmmoId still
        // passes IsPoyingAmmoId but fails here.
        return PoyingEnabled && IsPoyingAmmoId(id);
    }
}
