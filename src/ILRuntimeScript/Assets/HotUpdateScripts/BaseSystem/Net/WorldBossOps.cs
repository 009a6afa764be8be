namespace TorsaVia.WorldBoss
{
    /// <summary>世界 Boss 的服务端推送（op ≥ 9000 才按推送分发）。State / Notice 与 WbOp.StatePush / WbOp.Notice 相同。</summary>
    public static class WbPush
    {
        public const int State = 9420;
        public const int Notice = 9421;
        public const int Energy = 9422;   // 全服/个人能量变化 → WbEnergyPush
    }

    /// <summary>
    /// 「断章之影」前置调查（Dz*）的协议号，走 WorldBossClient.Call，独占 2501~2509 段。
    /// 请求体都是 JSON 对象（无参的为 {}），回包 data 是对应的 Dz* 类型。
    /// </summary>
    public static class WbMessageId
    {
        public const int DzActivityReq = 2501;   // {} → DzActivity
        public const int DzProgressReq = 2502;   // {} → DzProgress
        public const int DzStepReq = 2503;       // {step,from} → DzStep
        public const int DzShadowsReq = 2504;    // {stage} → DzShadows
        public const int DzEngageReq = 2505;     // {index} → DzEngage
        public const int DzResultReq = 2506;     // {index,token,win,rounds} → DzResult
        public const int DzCollectReq = 2507;    // {human,tank} 或 {properties} → DzCollection
        public const int DzClaimReq = 2508;      // {} → DzReward
        public const int DzRedReq = 2509;        // {} → DzRed
    }
}

namespace TorsaVia.Battle
{
    /// <summary>战斗房间相关的服务端推送。</summary>
    public static class BattleOp
    {
        public const int VehicleSkinRights = 9411;   // 房间内可用的战车皮肤 → WbVehicleBattleRights
    }
}
