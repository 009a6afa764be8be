namespace TorsaVia
{
    /// <summary>
    /// NetClient 直接按名字用到的协议号（数值与 NetProtocol.cs 的 NetOp 对应）。
    /// 即时通道（替身、战斗快照）：这些 op 的回包不走请求队列，按 op 找 SendRealtime 登记的回调：
    ///   PetSet = 12 进图（替身上屏）、PetSpeedSet = 13 移动、HunterPetSet = 14 车辆/随行状态、
    ///   EquipSet = 3 心跳（NetManager 用 SendRealtime 发）、BattleSync = 41 战斗快照上报。
    /// FriendSyncResult / PveTeamSyncResult：服务端主动下发的好友列表 / PvE 组队开战（世界 BOSS 组队开战 WbOp.Team，
    /// op &lt; 9000 也按推送转给 WorldBossClient.OnPush 与热更层）。
    /// </summary>
    public enum OpCode
    {
        EquipSet = 3,
        Logout = 4,
        PetSet = 12,
        PetSpeedSet = 13,
        HunterPetSet = 14,
        FriendSyncResult = 16,
        PveTeamSyncResult = 76,
        BattleSync = 41,
    }

    /// <summary>云存档的两个协议号（CloudSaveManager 用），与 NetOp.SaveArchive / LoadArchive 相同。</summary>
    public enum proto
    {
        saveArchive = 7,
        loadArchive = 8,
    }
}
