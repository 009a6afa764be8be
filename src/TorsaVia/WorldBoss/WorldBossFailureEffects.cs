/*
 * Every member is a no-op: Accept and Clear do nothing, Active always returns false, and each
 * adjuster returns its amount unchanged, so no failure penalty reaches callers.
 */
namespace TorsaVia.WorldBoss
{
    public static class WorldBossFailureEffects
    {
        public static void Accept(long owner, int server, WbPunishment state, long now) { }
        public static void Clear() { }
        public static bool Active(int type) { return false; }
        public static int BattleIncome(int amount) { return amount; }
        public static int NpcServicePrice(int amount) { return amount; }
        public static int Defense(int amount, Battler actor) { return amount; }
        public static int Damage(int amount, Battler actor, DamageType type) { return amount; }
    }
}
