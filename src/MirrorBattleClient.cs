/*
 * Runs one client session against the Mirror battle server, keeping session state in static fields
 * that ResetSession clears whenever SetBattleContext or Disconnect runs. Connect creates a
 * persistent host object with the client manager and Telepathy transport. PrepareHandlers
 * registers the reply handlers once, NoteConnected sends the join, and a successful join reply
 * answers with the team snapshot. Turn start, progress, resolve and over messages update public
 * state; resolves are queued, and Tick replays them one at a time as a coroutine on BattleManager.
 * After the over message, ApplySettlementToLocalSave credits rewards once and SendSettledAck
 * reports how many events were replayed.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using TorsaVia;
using UnityEngine;

namespace HunterMirrorBattle
{
    /// <summary>
    /// 战斗服（Mirror）客户端会话：连上后报到（JoinBattleMsg）→ 交本队快照（TeamSnapshotMsg）→
    /// 收开场 / 回合点名 / 进度 / 回合结算 / 终局；回合结算在本机逐条演出并回执 TurnPlayedMsg，
    /// 终局奖励落本档后回 BattleSettledAckMsg。MirrorBattleGate 驱动它，MirrorBattleClientManager 把 Mirror 的回调转给它。
    /// </summary>
    public static class MirrorBattleClient
    {
        const string LogPrefix = "[MB-CLIENT] ";
        /// <summary>
        /// This is the upper bound in seconds on waiting for one action visual or the death
        /// animation during replay. If the callback never fires, replay moves on after about this
        /// long, measured by summed frame deltas.
        /// </summary>
        const float ActionReplayLimitSec = 8f;

        static string _roomKey = "";
        /// <summary>
        /// The number of players the room should hold; SetBattleContext turns zero or negative
        /// values into 1.
        /// </summary>
        static int _expectPlayers = 1;
        static string _enemyGroup = "";
        static int _seed;
        static string _displayName = "";

        static GameObject _host;
        static MirrorBattleClientManager _manager;
        static bool _handlersReady;
        /// <summary>
        /// Frame number of the last Tick run. It starts at -1 so that the first Tick call goes
        /// through.
        /// </summary>
        static int _tickFrame = -1;

        /// <summary>
        /// Turn resolutions can arrive while a replay is still running, so they wait here in
        /// arrival order. _replaying ensures only one coroutine consumes them at a time.
        /// </summary>
        static readonly Queue<TurnResolveMsg> _resolves = new Queue<TurnResolveMsg>();
        static bool _replaying;
        static bool _overReceived;
        static bool _settlementApplied;
        /// <summary>
        /// Counts server events processed during replay; the total is reported back in
        /// BattleSettledAckMsg.
        /// </summary>
        static int _eventsApplied;
        /// <summary>
        /// Increases by one per submitted command, is sent as seq, and is zeroed by ResetSession.
        /// </summary>
        static int _submitSeq;
        /// <summary>
        /// realtimeSinceStartup at the last TurnStart, used to estimate the time left in
        /// OnTurnProgress.
        /// </summary>
        static float _turnStartedAt;

        public static bool Connected { get; private set; }
        public static bool Joined { get; private set; }
        public static bool InBattle { get; private set; }
        public static bool JoinRejected { get; private set; }
        public static string JoinRejectReason { get; private set; } = "";

        /// <summary>终局已到，且之前的回合结算都已演完。</summary>
        public static bool Ended => _overReceived && _resolves.Count == 0 && !_replaying;

        public static int Winner { get; private set; }
        public static int RewardExp { get; private set; }
        public static int RewardGold { get; private set; }
        public static string DropsText { get; private set; } = "";
        public static string EndReason { get; private set; } = "";

        public static int BattleId { get; private set; }
        public static string YourUnitId { get; private set; } = "";
        public static int Turn { get; private set; }
        public static int TurnDeadlineMs { get; private set; }

        /// <summary>本回合服务器点名要出招的单位（BattleUnitId 键）。</summary>
        public static string[] ExpectedUnits { get; private set; } = new string[0];

        /// <summary>出招窗开着（TurnStart 之后、本回合结算之前）。</summary>
        public static bool TurnOpen { get; private set; }

        /// <summary>
        /// The unit list from BattleStartMsg. It is empty until the battle starts, and MySide and
        /// IsMine fall back accordingly.
        /// </summary>
        static WireUnitRoster[] _roster = new WireUnitRoster[0];

        /// <summary>本机所在的阵营（开场名单里本机单位的 side）。</summary>
        public static int MySide
        {
            get
            {
                // The first roster entry that matches this client's unit key, or the logged-in
                // account when its id is positive, decides the side. With no match the side is 0.
                foreach (var r in _roster)
                    if (r.unitId == YourUnitId || (r.accountId > 0 && r.accountId == NetSession.AccountId)) return r.side;
                return 0;
            }
        }

        public static void SetBattleContext(string roomKey, int expectPlayers, string enemyGroup, int seed)
        {
            // A null room key or enemy group becomes an empty string. The session state is cleared
            // after these are stored, so calling this after connecting would clear Connected and
            // Joined while the link stays up.
            _roomKey = roomKey ?? "";
            _expectPlayers = expectPlayers > 0 ? expectPlayers : 1;
            _enemyGroup = enemyGroup ?? "";
            _seed = seed;
            ResetSession();
        }

        /// <summary>
        /// Clears flags, rewards, turn data, the roster and the resolve queue. Room context,
        /// display name, host objects and _turnStartedAt are left as they are.
        /// </summary>
        static void ResetSession()
        {
            Connected = false;
            Joined = false;
            InBattle = false;
            JoinRejected = false;
            JoinRejectReason = "";
            Winner = 0;
            RewardExp = 0;
            RewardGold = 0;
            DropsText = "";
            EndReason = "";
            BattleId = 0;
            YourUnitId = "";
            Turn = 0;
            TurnDeadlineMs = 0;
            ExpectedUnits = new string[0];
            TurnOpen = false;
            _roster = new WireUnitRoster[0];
            _resolves.Clear();
            _replaying = false;
            _overReceived = false;
            _settlementApplied = false;
            _eventsApplied = 0;
            _submitSeq = 0;
        }

        /// <summary>发起连接（异步，连上后 NoteConnected 报到）。发起失败返回 false。</summary>
        public static bool Connect(string host, int port, string name)
        {
            // Rejects an empty host or a port outside 1–65535 before touching Mirror. The display
            // name prefers the session username over the name argument.
            if (string.IsNullOrEmpty(host) || port <= 0 || port > 65535) return false;
            _displayName = string.IsNullOrEmpty(NetSession.Username) ? (name ?? "") : NetSession.Username;
            try
            {
                // The host object is created once and survives scene loads. Later calls reuse it
                // and its manager, only re-pointing the transport port and address.
                if (_host == null)
                {
                    _host = new GameObject("MirrorBattleClient");
                    Object.DontDestroyOnLoad(_host);
                    _manager = _host.AddComponent<MirrorBattleClientManager>();
                }
                var transport = _host.GetComponent<TelepathyTransport>();
                if (transport == null) transport = _host.AddComponent<TelepathyTransport>();
                transport.port = (ushort)port;
                _manager.transport = transport;
                _manager.networkAddress = host;
                // StartClient only begins the connection: true here means the attempt started, and
                // NoteConnected runs once the link is up.
                _manager.StartClient();
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(LogPrefix + "发起连接失败：" + e.Message);
                return false;
            }
        }

        public static void Disconnect()
        {
            try { if (_manager != null) _manager.StopClient(); }
            catch (System.Exception e) { Debug.LogWarning(LogPrefix + "断开异常（已忽略）：" + e.Message); }
            // Stop errors are logged and ignored, so the host object is still destroyed and state
            // is reset. Handlers are marked unregistered so the next PrepareHandlers registers
            // them again.
            if (_host != null) Object.Destroy(_host);
            _host = null;
            _manager = null;
            _handlersReady = false;
            ResetSession();
        }

        /// <summary>把消息处理函数登记进 Mirror（OnStartClient 时调）。</summary>
        public static void PrepareHandlers()
        {
            // Registration happens once per host lifetime. The false argument tells Mirror these
            // messages do not require an authenticated connection.
            if (_handlersReady) return;
            _handlersReady = true;
            NetworkClient.RegisterHandler<JoinBattleReplyMsg>(OnJoinReply, false);
            NetworkClient.RegisterHandler<BattleStartMsg>(OnBattleStart, false);
            NetworkClient.RegisterHandler<TurnStartMsg>(OnTurnStart, false);
            NetworkClient.RegisterHandler<TurnProgressMsg>(OnTurnProgress, false);
            NetworkClient.RegisterHandler<TurnResolveMsg>(OnTurnResolve, false);
            NetworkClient.RegisterHandler<BattleOverMsg>(OnBattleOver, false);
        }

        /// <summary>连上战斗服：报到。</summary>
        public static void NoteConnected(string why)
        {
            Connected = true;
            Debug.Log(LogPrefix + "已连上战斗服 → 报到 房=" + _roomKey + " 应到=" + _expectPlayers + (string.IsNullOrEmpty(why) ? "" : "（" + why + "）"));
            // The join carries the resume token when one exists, otherwise the login token, plus
            // mode pve, the room key, the expected player count and the account id.
            NetworkClient.Send(new JoinBattleMsg
            {
                token = string.IsNullOrEmpty(NetSession.ResumeToken) ? NetSession.Token : NetSession.ResumeToken,
                mode = "pve",
                displayName = _displayName,
                roomKey = _roomKey,
                expectPlayers = _expectPlayers,
                accountId = NetSession.AccountId,
            });
        }

        public static void NoteDisconnected()
        {
            // Ignored when not connected, so repeated disconnect callbacks log only once.
            if (!Connected) return;
            Connected = false;
            Debug.Log(LogPrefix + "与战斗服的连接断开" + (Ended ? "（终局之后）" : ""));
        }

        /// <summary>每帧（网关与 NetworkManager 都会调，一帧只跑一次）：推进回合结算的演出。</summary>
        public static void Tick()
        {
            // Both the gate and the network manager call Tick, so the frame check makes the second
            // call in a frame a no-op.
            if (_tickFrame == Time.frameCount) return;
            _tickFrame = Time.frameCount;
            // _replaying is set before the coroutine starts, so later frames wait until the
            // finally block in ReplayTurn clears it. With no BattleManager, the queue just waits.
            if (_replaying || _resolves.Count == 0) return;
            var bm = BattleManager.GetInstance();
            if (bm == null) return;
            _replaying = true;
            bm.StartCoroutine(ReplayTurn(bm, _resolves.Dequeue()));
        }

        /// <summary>NetworkManager 每帧自驱：连带把镜面战管道推一把（战斗场景里没人调 GameManager 时也不停）。</summary>
        public static void TickAuto()
        {
            Tick();
            MirrorBattleProduct.Tick();
        }

        /// <summary>本机玩家下的一条指令交给战斗服。</summary>
        public static bool SubmitCommand(string unitId, int actionId, string actionKind, string actionKey, string targetUnitId)
        {
            // Commands are refused unless connected and in battle. Each one carries the current
            // Turn and a fresh sequence number, and a null kind defaults to attack.
            if (!Connected || !InBattle || string.IsNullOrEmpty(unitId)) return false;
            NetworkClient.Send(new SubmitCommandMsg
            {
                turn = Turn,
                unitId = unitId,
                actionId = actionId,
                actionKind = actionKind ?? "attack",
                actionKey = actionKey ?? "",
                targetUnitId = targetUnitId ?? "",
                seq = ++_submitSeq,
            });
            Debug.Log(LogPrefix + "上交指令 turn=" + Turn + " 单位=" + unitId + " kind=" + actionKind + " id=" + actionId + " key=" + actionKey + " 目标=" + targetUnitId);
            return true;
        }

        /// <summary>战斗服给的奖励落本档（只落一次）：经验给活着的队员，金币入账，掉落入背包/仓库。</summary>
        public static void ApplySettlementToLocalSave(string why)
        {
            // Runs at most once per session and only after the over message. The flag is set
            // before the save check, so a missing save player skips rewards for good.
            if (_settlementApplied || !_overReceived) return;
            _settlementApplied = true;
            var sp = SaveManager.GetSavePlayer();
            if (sp == null) return;
            // Experience goes only to actors with positive hp; gold is added and reported as
            // battle income.
            if (RewardExp > 0 && sp.actors != null)
                foreach (var actor in sp.actors)
                    if (actor != null && actor.hp > 0) actor.OnAddExp(RewardExp);
            if (RewardGold > 0)
            {
                sp.gold += RewardGold;
                IncomeReportClient.Report("battle", RewardGold, 0L, why);
            }
            var drops = 0;
            if (!string.IsNullOrEmpty(DropsText))
            {
                // DropsText holds pipe-separated entries of itemId,count. For example, "a,3|b|c,0"
                // grants 3 of a, 1 of b and 1 of c, since a missing, unparsable or non-positive
                // count becomes 1.
                foreach (var part in DropsText.Split('|'))
                {
                    var kv = part.Split(',');
                    // Empty entries, such as those left by a trailing or doubled pipe, are
                    // skipped.
                    if (kv.Length < 1 || string.IsNullOrEmpty(kv[0])) continue;
                    var itemId = kv[0];
                    var num = 1;
                    if (kv.Length >= 2 && (!int.TryParse(kv[1], out num) || num <= 0)) num = 1;
                    // Equipment ids go through the drop grant, whose success callback puts the
                    // items in the bag or warehouse and whose failure callback logs a skip. Other
                    // ids are granted directly as an ItemInstance. drops counts every entry handed
                    // off, including equipment that ends in the skip callback.
                    if (ItemUtil.IsEquipId(itemId))
                        ItemUtil.GrantBattleDropItem("mirror", itemId, num, false, 0, 0,
                            list => { foreach (var it in list) ItemGrant.GrantToBagOrWarehouse(it); },
                            () => Debug.LogWarning(LogPrefix + "服务端未签发，跳过 " + itemId));
                    else
                        ItemGrant.GrantToBagOrWarehouse(new ItemInstance(itemId, num, false, 0, 0));
                    drops++;
                }
            }
            Debug.Log(LogPrefix + "奖励落档（" + why + "）：exp=" + RewardExp + " gold=" + RewardGold + " 掉落=" + drops + " 件");
        }

        public static void SendSettledAck(string why)
        {
            // Skipped when disconnected; the ack reports the battle id, the replayed event count
            // and the winner.
            if (!Connected) return;
            NetworkClient.Send(new BattleSettledAckMsg { battleId = BattleId, eventsApplied = _eventsApplied, winner = Winner });
            Debug.Log(LogPrefix + "回结算确认（" + why + "）battle=" + BattleId + " 已演事件=" + _eventsApplied);
        }

        // ───────── 收到的消息 ─────────

        static void OnJoinReply(JoinBattleReplyMsg msg)
        {
            // A refusal records the server's reason, or a default text when it is empty, and sends
            // nothing further.
            if (!msg.ok)
            {
                JoinRejected = true;
                JoinRejectReason = string.IsNullOrEmpty(msg.reason) ? "战斗服拒绝加入" : msg.reason;
                Debug.LogWarning(LogPrefix + "报到被拒：" + JoinRejectReason);
                return;
            }
            Joined = true;
            // The server's room key replaces the local one when given. The snapshot then sends the
            // serialized team (or {} with no save), the enemy group, the seed and the enemy pick
            // count clamped to at least 0.
            if (!string.IsNullOrEmpty(msg.roomKey)) _roomKey = msg.roomKey;
            Debug.Log(LogPrefix + "报到成功 房=" + _roomKey + " 已到 " + msg.players + "/" + msg.expectPlayers + " → 交本队快照");
            var sp = SaveManager.GetSavePlayer();
            NetworkClient.Send(new TeamSnapshotMsg
            {
                teamJson = sp != null ? CloudSaveManager.SerializeTeamSnapshot(sp) : "{}",
                enemyGroup = _enemyGroup,
                seed = _seed,
                enemyCount = Mathf.Max(0, BattleManager.PeekDecidedEnemyPickCount()),
            });
        }

        static void OnBattleStart(BattleStartMsg msg)
        {
            // Marks the battle as running and stores this client's unit key and the roster; a null
            // roster becomes empty.
            InBattle = true;
            BattleId = msg.battleId;
            YourUnitId = msg.yourUnitId ?? "";
            TurnDeadlineMs = msg.turnDeadlineMs;
            _roster = msg.roster ?? new WireUnitRoster[0];
            Debug.Log(LogPrefix + "开场 battle=" + msg.battleId + " 模式=" + msg.mode + " 敌群=" + msg.enemyGroup + " 本机单位=" + YourUnitId + " 名单=" + _roster.Length);
        }

        static void OnTurnStart(TurnStartMsg msg)
        {
            Turn = msg.turn;
            // Opens the command window and records the local start time used to count down the
            // deadline.
            ExpectedUnits = msg.expectedUnits ?? new string[0];
            TurnDeadlineMs = msg.deadlineMs;
            TurnOpen = true;
            _turnStartedAt = Time.realtimeSinceStartup;
            Debug.Log(LogPrefix + "第 " + msg.turn + " 回合点名 " + ExpectedUnits.Length + " 个单位，时限 " + msg.deadlineMs + "ms");
        }

        static void OnTurnProgress(TurnProgressMsg msg)
        {
            var bm = BattleManager.GetInstance();
            if (bm == null) return;
            // Counts the expected units, split into this client's and teammates', and how many of
            // each have already submitted. For example, with 3 expected, 1 of them mine, and both
            // teammates submitted, the result is 0/1 mine and 2/2 mates.
            var submitted = new HashSet<string>(msg.submitted ?? new string[0]);
            int mineDone = 0, mineTotal = 0, mateDone = 0, mateTotal = 0;
            foreach (var unit in msg.expected ?? new string[0])
            {
                var mine = IsMine(bm, unit);
                if (mine) mineTotal++; else mateTotal++;
                if (!submitted.Contains(unit)) continue;
                if (mine) mineDone++; else mateDone++;
            }
            // The window shows as open only if the turn is still open locally, the message is for
            // the current turn, and someone has not yet submitted.
            var open = TurnOpen && msg.turn == Turn && mineDone + mateDone < mineTotal + mateTotal;
            // Time left is the deadline minus the real time elapsed since TurnStart, clamped at 0.
            // For example, a 30000 ms deadline after 12.5 s gives 17500; with no deadline it is 0.
            var left = TurnDeadlineMs > 0 ? Mathf.Max(0, TurnDeadlineMs - (int)((Time.realtimeSinceStartup - _turnStartedAt) * 1000f)) : 0;
            bm.NoteServerTurnProgress(mineDone, mineTotal, mateDone, mateTotal, open, left);
        }

        static void OnTurnResolve(TurnResolveMsg msg)
        {
            // Closes the command window and queues the resolution for Tick to replay; nothing is
            // shown here.
            TurnOpen = false;
            _resolves.Enqueue(msg);
        }

        static void OnBattleOver(BattleOverMsg msg)
        {
            // Ended stays false until the queued resolutions finish replaying, even though the
            // over data is stored now. A battle id of 0 keeps the one already known.
            _overReceived = true;
            TurnOpen = false;
            if (msg.battleId != 0) BattleId = msg.battleId;
            Winner = msg.winner;
            RewardExp = msg.exp;
            RewardGold = msg.gold;
            DropsText = msg.dropsText ?? "";
            EndReason = msg.reason ?? "";
            Debug.Log(LogPrefix + "终局 winner=" + msg.winner + " exp=" + msg.exp + " gold=" + msg.gold + " 原因=" + EndReason);
        }

        /// <summary>这个单位是本机的（本机单位键，或名单上属于本机账号）。</summary>
        internal static bool IsMine(BattleManager bm, string unitId)
        {
            // Checks in order: this client's unit key, then the roster entry for the unit (whose
            // account decides outright), then the scene battler via TeamBattleClient.
            if (string.IsNullOrEmpty(unitId)) return false;
            if (unitId == YourUnitId) return true;
            foreach (var r in _roster)
                if (r.unitId == unitId) return r.accountId > 0 && r.accountId == NetSession.AccountId;
            var b = bm != null ? bm.FindBattlerByUnitKey(unitId) : null;
            return b != null && TeamBattleClient.IsMyUnit(b);
        }

        // ───────── 回合结算演出 ─────────

        static IEnumerator ReplayTurn(BattleManager bm, TurnResolveMsg msg)
        {
            try
            {
                // Events replay in order. For each one, an action visual plays first when there is
                // an actor and an action id, and then the event is applied to the battle state.
                var dead = new List<Battler>();
                foreach (var w in msg.events ?? new WireBattleEvent[0])
                {
                    var actor = bm.FindBattlerByUnitKey(w.fromUnit);
                    var target = bm.FindBattlerByUnitKey(w.toUnit);
                    if (actor != null && !string.IsNullOrEmpty(w.actionId))
                    {
                        var done = false;
                        // Waits only when ReplayActionVisual reports that a visual started. The
                        // wait ends on its callback or after ActionReplayLimitSec.
                        if (bm.ReplayActionVisual(actor, w.actionKind, w.actionId, target, () => done = true))
                        {
                            var waited = 0f;
                            while (!done && waited < ActionReplayLimitSec)
                            {
                                waited += Time.deltaTime;
                                yield return null;
                            }
                        }
                    }
                    var e = new BattleEvent
                    {
                        kind = (BattleEventKind)w.kind,
                        turn = w.turn,
                        fromUnit = w.fromUnit ?? "",
                        toUnit = w.toUnit ?? "",
                        value = w.value,
                        hpAfter = w.hpAfter,
                        isCrit = w.isCrit,
                        isShieldBroken = w.isShieldBroken,
                        isPartBreak = w.isPartBreak,
                        note = w.note ?? "",
                        actionId = w.actionId ?? "",
                    };
                    // A target is collected for the death animation once, when an applied event
                    // leaves it at 0 hp or less. _eventsApplied counts every event, applied or
                    // not.
                    if (bm.ApplyServerEvent(e) && target != null && target.GetHp() <= 0 && !dead.Contains(target)) dead.Add(target);
                    _eventsApplied++;
                }
                var menu = BattleMenuPanel.GetInstance();
                if (menu != null) menu.RefreshBottom();
                // Deaths animate together after all events, bounded by the same time limit.
                if (dead.Count > 0)
                {
                    var deadDone = false;
                    bm.DeadAnimOnly(dead, () => deadDone = true);
                    var waited = 0f;
                    while (!deadDone && waited < ActionReplayLimitSec)
                    {
                        waited += Time.deltaTime;
                        yield return null;
                    }
                }
                // A non-empty result text is shown in the battle message panel.
                if (!string.IsNullOrEmpty(msg.resultText))
                {
                    var panel = BattleMsgPanel.GetInstance();
                    if (panel != null) panel.OpenAuto(msg.resultText, true, () => { }, 1.5f, false);
                }
            }
            finally
            {
                // The finally block also runs when a step throws. This way the queue unblocks, and
                // the server gets TurnPlayedMsg for this turn while still connected.
                _replaying = false;
                if (Connected) NetworkClient.Send(new TurnPlayedMsg { turn = msg.turn });
            }
        }
    }
}
