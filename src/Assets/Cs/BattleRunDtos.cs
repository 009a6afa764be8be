using System;

// 服务端掉落的开局 / 结算请求（ServerBattleDropClient 发送，JsonUtility 序列化）。
// op 59 开局：BattleRunOpenReq → BattleRunOpenResult；op 60 结算：BattleClientSettleReq → BattleClientSettleResult。

[Serializable]
public class BattleRunOpenReq
{
    public string battleNonce;   // 本场的客户端随机串：同一场重试开局时不变，服务端据此去重
    public long roomId;          // 组队战房间号（单人为 0）
    public string enemyGroup;
    public string enemyIds;
    public bool isBoss;
    public string dungeonTag;    // 掉落表标签（world / world:yier:... / chapter:solu:<地图> / 地图名）
    public long[] members;       // 参与结算的队员账号
}

[Serializable]
public class BattleRunOpenResult
{
    public string battleId;
    public string goldSourceId;
    public long seed;
}

[Serializable]
public class BattleClientSettleReq
{
    public string battleId;
    public long roomId;
    public string enemyIds;       // 击倒的敌人，以 | 分隔（id@传奇级@血量上限）
    public int goldProofVersion;  // 1 = 带金币凭据（goldEnemyIds 完整）
    public string goldEnemyIds;   // 以 | 分隔
    public string goldOpening;
    public string goldGroup;
    public string goldDungeon;
    public int goldRentedCount;   // 租用战车数（最多 3）
    public bool win;
    public bool escaped;
    public string resultHash;
}
