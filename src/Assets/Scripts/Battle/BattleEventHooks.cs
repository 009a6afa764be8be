/// <summary>
/// 战车内部状态变化的事件出口：部件（主炮/副炮/引擎/C装置/底盘）受损或被破坏时，
/// 写一条 Buff 类事件进战斗事件日志（note="part-state"），竞技场回合帧和战报靠它还原部件状态。
/// </summary>
internal static class BattleEventHooks
{
    internal const string PartStateEvent = "part-state";

    internal static void EmitPartState(TankStat tank, TankEquipHideSp part)
    {
        // A null tank or part emits no event at all.
        if (tank == null || part == null)
        {
            return;
        }
        BattleManager battle = BattleManager.GetInstance();
        Battler owner = null;
        // The owner is the first battler whose tankStat or ArenaRegisteredTank is this exact tank
        // reference. With no battle manager or no match, toUnit is written as an empty string, and
        // with no battle manager the turn is 0.
        if (battle != null && battle.battlers != null)
        {
            foreach (Battler b in battle.battlers)
            {
                if (b != null && (b.tankStat == tank || b.ArenaRegisteredTank == tank))
                {
                    owner = b;
                    break;
                }
            }
        }
        TankEquipSituation situation = part.GetTankEquipSituation();
        // value stores the part situation as an int, hpAfter the part's tehp and armorAfter the
        // tank's sp. actionId is "dipan" for the chassis, otherwise the item instance id, or empty
        // when there is none.
        BattleEventLog.Add(new BattleEvent
        {
            kind = BattleEventKind.Buff,
            turn = battle != null ? battle.turnNum : 0,
            fromUnit = "",
            toUnit = owner != null ? BattleUnitId.KeyOf(owner) : "",
            value = (int)situation,
            hpAfter = part.tehp,
            armorAfter = tank.sp,
            isPartBreak = situation == TankEquipSituation.Broken,
            note = PartStateEvent,
            actionId = part.isDipan ? "dipan" : (part.itemInstance != null ? part.itemInstance.id : "")
        });
    }
}
