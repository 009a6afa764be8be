/*
 * Defines the Mirror network messages of a turn-based battle room: join and its reply, battle
 * start, turn start, command submission, turn progress, turn resolution, a turn-played notice,
 * battle end, settlement acknowledgement and a team snapshot. Each top-level struct implements
 * Mirror's NetworkMessage. WireAllyTeam, WireBattleEvent and WireUnitRoster don't, and are carried
 * as arrays inside BattleStartMsg and TurnResolveMsg. The turn number ties the turn-level messages
 * together, and units are named by string ids throughout.
 */
using Mirror;

namespace HunterMirrorBattle
{
    public struct BattleOverMsg : NetworkMessage
    {
        public int battleId;
        public int winner;
        public string reason;
        public int exp;
        public int gold;
        public string dropsText;
    }

    public struct BattleSettledAckMsg : NetworkMessage
    {
        public int battleId;
        public int eventsApplied;
        public int winner;
    }

    /// <summary>
    /// battleId here matches the one in BattleOverMsg and BattleSettledAckMsg, and roomKey the one
    /// in the join messages. seed also appears in TeamSnapshotMsg.
    /// </summary>
    public struct BattleStartMsg : NetworkMessage
    {
        public int battleId;
        public int seed;
        public string mode;
        public string[] unitIds;
        public string[] unitNames;
        public string[] enemyUnits;
        public string yourUnitId;
        /// <summary>
        /// Deadlines are int milliseconds, which caps them near 24.8 days (2,147,483,647 ms).
        /// </summary>
        public int turnDeadlineMs;
        public string roomKey;
        public string enemyGroup;
        public bool isBoss;
        public WireUnitRoster[] roster;
        public WireAllyTeam[] allies;
        public int enemyCount;
    }

    public struct JoinBattleMsg : NetworkMessage
    {
        public string token;
        public string mode;
        public string displayName;
        public string roomKey;
        public int expectPlayers;
        public long accountId;
    }

    public struct JoinBattleReplyMsg : NetworkMessage
    {
        public bool ok;
        public string reason;
        public string roomKey;
        public int players;
        public int expectPlayers;
    }

    public struct SubmitCommandMsg : NetworkMessage
    {
        public int turn;
        public string unitId;
        public int actionId;
        public string actionKind;
        public string actionKey;
        public string targetUnitId;
        public int seq;
    }

    public struct TeamSnapshotMsg : NetworkMessage
    {
        public string teamJson;
        public string enemyGroup;
        public int seed;
        public int enemyCount;
    }

    public struct TurnPlayedMsg : NetworkMessage
    {
        public int turn;
    }

    public struct TurnProgressMsg : NetworkMessage
    {
        public int turn;
        public string[] submitted;
        public string[] expected;
    }

    public struct TurnResolveMsg : NetworkMessage
    {
        public int turn;
        public int eventCount;
        public WireBattleEvent[] events;
        public string resultText;
    }

    public struct TurnStartMsg : NetworkMessage
    {
        public int turn;
        public string[] expectedUnits;
        public int deadlineMs;
    }

    public struct WireAllyTeam
    {
        public long accountId;
        public string name;
        public string teamJson;
    }

    /// <summary>
    /// Shares fromUnit, toUnit and isCrit with DamageResult but names its part-break flag
    /// isPartBreak, adds turn and hpAfter, and holds its amount in value.
    /// </summary>
    public struct WireBattleEvent
    {
        public int kind;
        public int turn;
        public string fromUnit;
        public string toUnit;
        public int value;
        public int hpAfter;
        public bool isCrit;
        public bool isShieldBroken;
        public bool isPartBreak;
        public string note;
        public int actionKind;
        public string actionId;
    }

    /// <summary>
    /// Links a unit id to an account, team index and side; accountId is the same field name used in
    /// JoinBattleMsg and WireAllyTeam.
    /// </summary>
    public struct WireUnitRoster
    {
        public string unitId;
        public long accountId;
        public int teamIndex;
        public int side;
        public string name;
    }
}
