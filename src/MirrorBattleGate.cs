/*
 * Decides, for one battle, whether a remote battle server runs the fight through
 * MirrorBattleClient or whether play falls back to local. BeginRoom stores the room settings,
 * hands them to the client and starts a connection. Callers must then call Tick repeatedly; it
 * watches for rejection, connect and start timeouts, and the end of the battle. Each outcome sets
 * Settled once and fires either OnRejected or OnSettled. End disconnects and clears the run flags.
 */
using UnityEngine;

namespace HunterMirrorBattle
{
    public static class MirrorBattleGate
    {
        const string LogPrefix = "[MB-GATE] ";

        public static bool Active { get; private set; }

        static string _host = "";
        static int _port;

        public static bool IsInitiator { get; private set; }

        public static int Seed { get; private set; }

        public static string EnemyGroup { get; private set; } = "";

        public static string RoomKey { get; private set; } = "";

        public static int ExpectPlayers { get; private set; } = 1;

        /// <summary>
        /// Set once per battle by rejection, a give-up timeout or the end of battle, so only one of
        /// the two events fires.
        /// </summary>
        public static bool Settled { get; private set; }

        public static event System.Action<int> OnSettled;
        public static event System.Action<string> OnRejected;

        /// <summary>
        /// Measured in real seconds since BeginRoom; this limit applies only while not connected,
        /// and the 75-second one applies to any wait before the battle starts.
        /// </summary>
        const float WaitConnectGiveUpSec = 12f;

        const float WaitBattleStartGiveUpSec = 75f;

        static float _beganAt;
        /// <summary>
        /// Stays true once a connection has been seen, so a later drop before the battle starts
        /// gives up at once instead of waiting for a timeout.
        /// </summary>
        static bool _everConnected;
        static bool _waitTipShown;

        public static bool Begin(string host, int port, string enemyGroup, string why)
        {
            return BeginRoom(host, port, enemyGroup, "", 1, 0, true, why);
        }

        public static bool BeginWithRoom(string host, int port, string enemyGroup,
                                         string roomKey, int expectPlayers, int seed,
                                         bool isInitiator, string why)
        {
            return BeginRoom(host, port, enemyGroup, roomKey, expectPlayers, seed, isInitiator, why);
        }

        static bool BeginRoom(string host, int port, string enemyGroup,
                              string roomKey, int expectPlayers, int seed,
                              bool isInitiator, string why)
        {
            // A second Begin while active changes nothing and reports success.
            if (Active)
            {
                Debug.Log(LogPrefix + "已在场上（忽略这次 Begin：" + why + "）");
                return true;
            }
            // An empty host or a non-positive port returns false without touching any state.
            if (string.IsNullOrEmpty(host) || port <= 0)
            {
                Debug.LogWarning(LogPrefix + "没给战斗服地址 ⇒ 不连（按本地打，行为与老版本一致）（" + why + "）");
                return false;
            }

            _host = host;
            _port = port;
            EnemyGroup = enemyGroup ?? "";
            Seed = seed;
            RoomKey = roomKey ?? "";
            // A count of zero or below becomes 1; for example, -3 gives 1.
            ExpectPlayers = expectPlayers > 0 ? expectPlayers : 1;
            IsInitiator = isInitiator;
            Settled = false;
            Active = true;
            _beganAt = Time.realtimeSinceStartup;
            _everConnected = false;
            _waitTipShown = false;

            MirrorBattleClient.SetBattleContext(RoomKey, ExpectPlayers, EnemyGroup, Seed);
            bool ok = MirrorBattleClient.Connect(host, port, "玩家");
            Debug.Log(LogPrefix + "★ 本场交给战斗服：" + host + ":" + port
                      + " 敌群=" + EnemyGroup + " 房=" + RoomKey + " 应到=" + ExpectPlayers
                      + " 种子=" + Seed
                      + "（" + why + "）→ " + (ok ? "已发起连接" : "连接发起失败"));
            // A failed start clears only Active; the stored room, seed and enemy group stay until
            // the next Begin overwrites them.
            if (!ok) Active = false;
            return ok;
        }

        public static void Tick()
        {
            if (!Active) return;
            MirrorBattleClient.Tick();

            // Rejection is checked ahead of the Settled guard below, and its own !Settled test
            // keeps it from firing twice.
            if (!Settled && MirrorBattleClient.JoinRejected)
            {
                Settled = true;
                string rj = MirrorBattleClient.JoinRejectReason;
                Debug.LogWarning(LogPrefix + "★这一场战斗服没接（" + rj + "）⇒ 本机照旧打（降级）");
                var act = OnRejected;
                if (act != null)
                {
                    try { act(rj); } catch (System.Exception e) { Debug.LogWarning(LogPrefix + "OnRejected 回调异常：" + e.Message); }
                }
                return;
            }

            if (Settled) return;

            // The wait checks run only before the battle starts; once InBattle is true, only the
            // end of battle below is watched.
            if (!MirrorBattleClient.InBattle && !MirrorBattleClient.JoinRejected)
            {
                if (MirrorBattleClient.Connected) _everConnected = true;
                float waited = Time.realtimeSinceStartup - _beganAt;
                if (!_waitTipShown && waited > 3f)
                {
                    _waitTipShown = true;
                    Debug.Log(LogPrefix + "正在等战斗服开场（已等 " + waited.ToString("0")
                              + " 秒，连上=" + MirrorBattleClient.Connected + "）…");
                }

                string giveUp = null;
                // The order sets priority: a drop after connecting comes first, then no connection
                // after 12 seconds, then any wait over 75 seconds. For example, connecting at 5
                // seconds and still waiting at 80 seconds gives the third reason.
                if (_everConnected && !MirrorBattleClient.Connected)
                    giveUp = "连上战斗服后又断开了（既没回执也没开场）";
                else if (!MirrorBattleClient.Connected && waited > WaitConnectGiveUpSec)
                    giveUp = "连不上战斗服（" + waited.ToString("0") + " 秒没连上）";
                else if (waited > WaitBattleStartGiveUpSec)
                    giveUp = "战斗服一直没开场（已等 " + waited.ToString("0") + " 秒）";

                if (giveUp != null)
                {
                    Settled = true;
                    Debug.LogWarning(LogPrefix + "★" + giveUp + " ⇒ 降级：本机照旧打（不再冻在观众模式）");
                    var act = OnRejected;
                    if (act != null)
                    {
                        try { act(giveUp); } catch (System.Exception e) { Debug.LogWarning(LogPrefix + "OnRejected 回调异常：" + e.Message); }
                    }
                    return;
                }
            }

            if (!MirrorBattleClient.Ended) return;

            // Set before the steps below, so the settlement runs only once even if those steps
            // throw.
            Settled = true;

            // Saving and acknowledging are wrapped separately, so a failed save still sends the
            // acknowledgement and still reaches OnSettled.
            try
            {
                MirrorBattleClient.ApplySettlementToLocalSave("战斗服结算");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(LogPrefix + "落档异常（已忽略）：" + e.Message);
            }

            try
            {
                MirrorBattleClient.SendSettledAck("结算落档完成");
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(LogPrefix + "发结算确认异常（已忽略）：" + e.Message);
            }

            int winner = MirrorBattleClient.Winner;
            Debug.Log(LogPrefix + "★这一场收尾：winner=" + winner + " exp=" + MirrorBattleClient.RewardExp
                      + " gold=" + MirrorBattleClient.RewardGold + " → 已落档，交给产品收场");

            var onS = OnSettled;
            if (onS != null)
            {
                try { onS(winner); }
                catch (System.Exception e) { Debug.LogWarning(LogPrefix + "OnSettled 回调异常：" + e.Message); }
            }
        }

        public static void End(string why)
        {
            if (!Active) return;
            // Only the run flags and timers are reset, no event is raised, and disconnect errors
            // are ignored.
            Active = false;
            Settled = false;
            IsInitiator = false;
            _beganAt = 0f;
            _everConnected = false;
            _waitTipShown = false;
            try { MirrorBattleClient.Disconnect(); } catch { }
            Debug.Log(LogPrefix + "本场结束（" + why + "）");
        }

        public static bool BeginForTest(string host, int port, string enemyGroup)
        {
            return BeginRoom(host, port, enemyGroup, "harness-room", 2, 0, true, "无头 spike（测试驱动）");
        }

        public static bool BeginForTest(string host, int port, string enemyGroup,
                                        string roomKey, int expectPlayers, int seed)
        {
            return BeginRoom(host, port, enemyGroup, roomKey, expectPlayers, seed, true, "无头 spike（测试驱动）");
        }
    }
}
