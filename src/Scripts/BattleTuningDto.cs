/*
 * Carries the battle tuning values the server pushes, grouped by feature: `poying` piercing, world
 * boss break buffs, tank damage scaling, damage floats, mutation, drops and gold damage. Nullable
 * fields let an absent value be told apart from zero. `[Preserve]` keeps the type from being
 * removed by Unity's code stripping.
 */
using UnityEngine.Scripting;

/// <summary>
/// BattleTuningDto —— 服务端推送的战斗调参数据结构；所有字段 nullable，缺失 = 保持默认。
/// </summary>
[Preserve]
public class BattleTuningDto
{
    public bool? poyingEnabled;
    public float? poyingBaseMul;
    public float? poyingStarCoef;
    public float? poyingCritAdd;
    public string poyingAmmoId;

    // 世界 Boss 破防增益开关与权重
    public bool? worldBossBreakBuffsEnabled;
    /// <summary>
    /// Null when the server sends no weights.
    /// </summary>
    public int[] worldBossBreakWeights;

    public float? tankPartHpScale;
    public float? tankDipanHpScale;
    public float? playerTankDamageScale;
    public float? enemyTankDamageScale;
    public float? overflowToActorRate;
    public float? partBreakMinDamage;

    public bool? enemyBattleMutate;
    public bool? showDamageFloat;
    public float? floatSize;
    public float? floatRise;
    public float? floatDur;
    public float? floatCritScale;

    public float? mutateHpThresholdRatio;
    public float? mutateDoubleChance;
    public float? mutateSingleChance;

    public float? enemyDropRateScale;
    public float? legendDropRateScale;
    public string legendDropItemId;

    public float? enemyPowerScale;

    public float? goldDamageScale;
    public float? goldDamageCapPct;

    public float? zhongzhanProcRate;
}
