/*
 * Collects fixed switches and start values for the game. Each is static readonly, so a value
 * changes only by editing this class. Here the legend entries are null or 0, and every bool switch
 * is false.
 */
using UnityEngine;

public class GameSetting
{
    // 是否要求必须遇到传说再刷
    internal static readonly bool MUST_MEET_LEGEND = false;
    // 传说词缀
	internal static readonly string LEGEND_AFFIX_ID = null ;
    // 传说词缀等级
	internal static readonly int LEGEND_LEVEL = 0;
    // 传说词缀道具名
	internal static readonly string LEGEND_DROP_ITEM = null;
    internal static readonly bool UNLOCK_INIT_DATA = false;
    // 解锁所有传送门
    internal static readonly bool UNLOCK_ALL_TELEPORT = false;
    internal static readonly bool MUST_BAOJI = false;
    internal static readonly bool LEGEND_SMITH_FLAG = false;
    static internal readonly bool WANTED_LIMIT_TALK_GARVIMEX = false;
    internal static readonly string START_POS_LOC = "主角家";
    internal static readonly float START_POS_X = -4.5f;
    internal static readonly float START_POS_Y = 1.5f;
    internal static readonly float STEP_ENEMY_X = 0.025f;
    internal static readonly float STEP_ENEMY_Y = 0.05f;
    internal static readonly bool ZHOUMU_WANTED_LIMIT = false;
}
