/*
 * Small numeric helpers: random directions and fractions, rounding to integers or to one decimal,
 * a vector from an angle, and upgrade prices that grow as level times 1.1 to the power of level.
 */
using TorsaVia;
using System;

using UnityEngine;
using UnityEngine.UI;

public class MathUtil {

    /// <summary>
    /// Normalizing a point drawn from the square makes directions near the diagonals more likely
    /// than those along the axes.
    /// </summary>
    internal static Vector2 GetRandomDire() {
        return new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
    }

    public static int GetInt(float value) {
        // Mathf.Round sends halves to the even integer, so 2.5 gives 2 and 3.5 gives 4; RoundInt
        // does the same.
        return (int)Mathf.Round(value);
    }

    internal static float GetRandomFloat() {
        return UnityEngine.Random.Range(0f, 1f);
    }

    /// <summary>
    /// Log base 1.1 of x/50 plus 1: x of 0 gives 0, and x of 50 gives about 7.27.
    /// </summary>
    public static float Log(int x) {
        // 设定对数的底数
        float baseValue = 1.1f;

        // 计算对数
        return Mathf.Log(x / 50.0f + 1, baseValue);
    }

    internal static int RoundInt(float v) {
        return (int)Math.Round(v);
    }


    public static Vector2 GetVectorFromAngle(float angleInDegrees, float length) {
        // 将角度转换为弧度
        float angleInRadians = angleInDegrees * Mathf.Deg2Rad;

        // 计算 X 和 Y 分量
        float x = Mathf.Cos(angleInRadians) * length;
        float y = Mathf.Sin(angleInRadians) * length;

        // 返回 Vector2 对象
        return new Vector2(x, y);
    }

    internal static Vector3 FormatPos(Vector3 pos) {
        return new Vector3((float)System.Math.Round(pos.x, 1), (float)System.Math.Round(pos.y, 1), (float)System.Math.Round(pos.z, 1));
    }

    internal static Vector2 FormatPos2(Vector3 pos) {
        // Builds a Vector3 with z of 0, which converts to the returned Vector2.
        return new Vector3((float)System.Math.Round(pos.x, 1), (float)System.Math.Round(pos.y, 1));
    }

    //升级发动机需要的钱
    internal static int GetUpgradeEngineDefMoney(int engineLevel) {
        // The cast truncates: level 10 gives 100 × 10 × about 2.594, so 2593.
        return (int)(100 * engineLevel * Math.Pow(1.1f, engineLevel));
    }

    //升级非同类型发动机需要的钱
    internal static int GetUpgradeEngineBaseMoney(ItemData itemDataNew, ItemData itemDataOld) {
        // The gold difference times 1.5 is truncated, so 1000 and 400 give 900, and
        // DocumentShopRules.EngineUpgradePrice then sets the final price.
        int rawBase = (int)((itemDataNew.gold - itemDataOld.gold) * 1.5f);
        return DocumentShopRules.EngineUpgradePrice(itemDataNew, itemDataOld, rawBase);
    }

    //升级武器
    internal static int GetUpgradeAmmoMoney(int level) {
        return (int)(200 * level * Math.Pow(1.1f, level));
    }

    //战车装备
    internal static int GetUpgradeTankItemMoney(int level) {
        return (int)(300 * level * Math.Pow(1.1f, level));
    }

    //升级底盘的钱
    internal static int GetUpgradeDipanDefMoney(int engineLevel) {
        return (int)(300 * engineLevel * Math.Pow(1.1f, engineLevel));
    }


}
