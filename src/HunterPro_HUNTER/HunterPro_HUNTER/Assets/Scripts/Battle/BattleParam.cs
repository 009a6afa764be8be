using TorsaVia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 战斗获取物品
/// </summary>
public class BattleParamGetItem
{
    /// <summary>物品数量</summary>
    public int num;

    /// <summary>等级</summary>
    public int enemyLevel;

    /// <summary>传说等级</summary>
    public int enemyLegend;

    /// <summary>
    /// 是否传奇
    /// </summary>
    public bool isLegend;

    /// <summary>实例ID</summary>
    public string instanceId;

    /// <summary>标识</summary>
    public string dropToken;

    /// <summary>
    /// 物品实例
    /// </summary>
    public ItemInstance item;

    /// <summary>
    /// Argument order is isLegend before the two level values.
    /// </summary>
    public BattleParamGetItem(int num, bool isLegend,  int enemyLevel, int enemyLegend)
    {
        this.num = num;
        this.isLegend = isLegend;
        this.enemyLevel = enemyLevel;
        this.enemyLegend = enemyLegend;
    }

    /// <summary>
    /// Levels stay 0, and instanceId, dropToken and item stay null.
    /// </summary>
    public BattleParamGetItem(int num)
    {
        this.num = num;
        this.isLegend = false;
    }
}

/// <summary>
/// All members are static, so values carry over from one battle to the next until they are
/// overwritten.
/// </summary>
public class BattleParam
{
    /// <summary>敌人组</summary>
    public static GameObject enemyGroupPrefab;

    /// <summary>
    /// 遭遇战专属敌人组，与 enemyGroupPrefab 分开保存。
    /// </summary>
    public static GameObject encounterEnemyGroup;

    /// <summary>当前战斗是否为BOSS战</summary>
    public static bool isBoss;

    /// <summary>禁用撤退</summary>
    public static bool banEscape;

    /// <summary>战斗全是传奇</summary>
    public static bool isAllLegend;

    public static string storySoloActorId;

    public static string locId;

    public static float locX;

    public static float locY;

    /// <summary>
    /// 战斗经验
    /// </summary>
    internal static int exp;

    /// <summary>
    /// 战斗金币
    /// </summary>
    internal static int gold;

    /// <summary>
    /// 战斗获取物品
    /// </summary>
    public static Dictionary<string, BattleParamGetItem> getItems;

    /// <summary>
    /// 战斗胜利事件
    /// </summary>
    public static UnityAction onWinBattleAction;

    /// <summary>
    /// 战斗胜利事件-场景加载完毕后
    /// </summary>
    public static UnityAction onWinBattleActionAfterChangeScene;

    /// <summary>
    /// 战斗失败事件
    /// </summary>
    public static UnityAction onLoseBattleAction;

    /// <summary>
    /// 更新坐标
    /// </summary>
    /// <param name="locIdA"></param>
    /// <param name="locXA"></param>
    /// <param name="locYA"></param>
    public static void UpdatePos(string locIdA, float locXA, float locYA)
    {
        // Id and coordinates are always replaced together.
        locId = locIdA;
        locX = locXA;
        locY = locYA;
    }

    /// <summary>
    /// 修复获取物品的问题
    /// </summary>
    internal static void FixGetItem()
    {
        var player = SaveManager.GetSavePlayer();
        // Called only for its effect on the save player. Any return value is ignored.
        player.GetCanTakeTankItem();
    }

    /// <summary>
    /// Only the story actor, escape ban and all-legend flag are reset here. Enemy groups, boss
    /// flag, rewards, items, position and callbacks keep their values.
    /// </summary>
    internal static void OnBattleEnd()
    {
        storySoloActorId = null;
        banEscape = false;
        isAllLegend = false;
        // encounterEnemyGroup/isBoss 不在此清除
    }
}

/// <summary>
/// 快捷战斗实例；仅 skillId = PlayerDataCard 技能 key
/// </summary>
[System.Serializable]
public class BattleQuickInstance
{
    public BattleQuickInstance(string skillId)
    {
        this.skillId = skillId;
    }

    public string skillId;
}
