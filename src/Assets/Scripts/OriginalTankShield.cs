/*
 * Controls a tank shield item. Toggle turns toolEnabled on or off for an intact shield copy the
 * tank carries. Protects answers true for electricity damage when any carried copy is intact,
 * enabled and has a positive count. Excute is the battle action that calls Toggle and then shows
 * the new state.
 */
using UnityEngine;
using UnityEngine.Events;

public class OriginalTankShield : MonoBehaviour, I_Action
{
    public const string ItemId = "tt_shop_shield";

    public static bool Toggle(TankStat tank, ItemInstance item)
    {
        // The item must be this exact object inside tank.items; a copy with the same id fails the
        // Contains check.
        if (null == tank || null == item || item.id != ItemId || item.num <= 0
            || item.tankSituation == TankEquipSituation.Broken || null == tank.items || !tank.items.Contains(item))
        {
            return false;
        }
        item.toolEnabled = !item.toolEnabled;
        return true;
    }

    public static bool Protects(TankStat tank, DamageType type)
    {
        if (null == tank || type != DamageType.Electricity || null == tank.items)
        {
            return false;
        }
        foreach (var item in tank.items)
        {
            if (null != item && item.id == ItemId && item.num > 0 && item.toolEnabled && item.tankSituation != TankEquipSituation.Broken)
            {
                return true;
            }
        }
        return false;
    }

    public void Excute(BattleCommand bc, UnityAction finish)
    {
        // The message reads the flag after Toggle, so it reports the new state.
        var message = Toggle(bc.user.tankStat, bc.itemInstance)
            ? "护屏 " + (bc.itemInstance.toolEnabled ? "ON" : "OFF")
            : "这辆战车没有可用的护屏。";
        BattleMsgPanel.GetInstance().Open(message, true, () => finish.Invoke());
    }
}
