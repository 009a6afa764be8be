/*
 * Defines world-boss protocol values: break benefits, element scopes, investigation result rules,
 * prelude story steps and operation codes. WbBreakBenefit, WbElementScope and
 * WbInvestigationResult put None or Unspecified at 0, so an unset field reads as that member.
 */
namespace TorsaVia.WorldBoss
{
    public enum WbBreakBenefit
    {
        None,
        Reorganize,
        Surround,
        Barrage,
        Precision,
        Supply,
        Repair,
        Thaw,
        Pierce,
        Shock,
        Burst
    }

    public enum WbElementScope
    {
        Unspecified,
        Carried,
        CarriedAndWarehouse
    }

    public enum WbInvestigationResult
    {
        Unspecified,
        Win,
        AnyCompletedBattle
    }

    /// <summary>
    /// Request codes run 70 to 84 in declaration order, and Energy is 104. StatePush and Notice
    /// take 9420 and 9421, next to NetOp's push codes in the 9400s.
    /// </summary>
    public static class WbOp
    {
        public const int Activity = 70;
        public const int Personal = 71;
        public const int Rank = 72;
        public const int History = 73;
        public const int Detail = 74;
        public const int Solo = 75;
        public const int Team = 76;
        public const int Damage = 77;
        public const int End = 78;
        public const int Reconnect = 79;
        public const int Chest = 80;
        public const int Punishment = 81;
        public const int Markers = 82;
        public const int Cooldown = 83;
        public const int Rules = 84;
        public const int Energy = 104;
        public const int StatePush = 9420;
        public const int Notice = 9421;
    }

    /// <summary>
    /// Rumor is 0 and Complete is 9, the last step.
    /// </summary>
    public enum WbPreludeStep
    {
        Rumor,
        Association,
        Swamp,
        SwampReport,
        RockTavern,
        Hospital,
        HospitalReport,
        SonicReward,
        CollectElements,
        Complete
    }
}
