/// <summary>
/// Drives server-decided battle drops in two requests: an open (message 59) registers the run under
/// a client nonce and returns a battle id, gold source and seed, and a settle (message 60) sends
/// the outcome and defeated enemies and returns the drops. All state is static; Reset clears it and
/// bumps _requestGeneration, so late replies and timeout coroutines from earlier requests see a
/// stale generation and stop. Every settle caller goes through FetchDrops, which opens first when
/// no id exists, queues concurrent callers, and answers them together in FinishSettle. Failures
/// past three open attempts, or any settle failure, answer with an empty list.
/// </summary>
public static class ServerBattleDropClient {
    /// <summary>
    /// Realtime seconds before an open that has produced no battle id is given up.
    /// WaitForSecondsRealtime keeps the timer independent of Time.timeScale.
    /// </summary>
    const float OpenTimeoutSec = 8f;
    /// <summary>
    /// Realtime seconds an in-flight settle may take before it is cancelled and its waiters get an
    /// empty list.
    /// </summary>
    const float SettleTimeoutSec = 4f;

    /// <summary>
    /// Set only by a successful open response. While it is empty, FetchDrops cannot settle and
    /// opens first.
    /// </summary>
    static string _battleId;
    static string _goldSourceId;
    /// <summary>
    /// Result of the last successful settle. It is kept until ConfirmDeliveredDrops hands it to
    /// BattleSettlementRecovery for the same battle id.
    /// </summary>
    static BattleClientSettleResult _confirmedResult;
    static long _seed;
    /// <summary>
    /// A GUID in N format, created once per run and reused by every open retry. Only Reset clears
    /// it.
    /// </summary>
    static string _battleNonce;
    /// <summary>
    /// True while an open is pending or expected. PrepareForBattle sets it without sending
    /// anything.
    /// </summary>
    static bool _waiting;
    /// <summary>
    /// Once set, FetchDrops answers at once with the prefetched drops or an empty list. The next
    /// EnsureRun or PrepareForBattle then starts a fresh run.
    /// </summary>
    static bool _settled;
    /// <summary>
    /// While this is non-null, NeedServerSettlement stays true after settling, so the result scene
    /// still collects the list.
    /// </summary>
    static System.Collections.Generic.List<BattleClientDropDto> _prefetchedDrops;
    /// <summary>
    /// Together these describe the single outstanding settle request. The ticket lets the timeout
    /// cancel it through the net client.
    /// </summary>
    static bool _settleInFlight;
    static long _settleTicket;
    static float _settleRequestedAt;
    static int _openAttempts;
    /// <summary>
    /// _settleAfterOpen continues a deferred settle after a successful open, and _openFallback
    /// receives an empty list if opening finally fails. Both are cleared when the open succeeds or
    /// gives up.
    /// </summary>
    static System.Action _settleAfterOpen;
    static System.Action<System.Collections.Generic.List<BattleClientDropDto>> _openFallback;
    /// <summary>
    /// The outcome remembered while settlement waits on an open, so retries and timeouts call
    /// FetchDrops again with the same flags.
    /// </summary>
    static bool _pendingWin;
    static bool _pendingEscaped;
    /// <summary>
    /// Incremented by Reset and by both timeouts. Each request and coroutine captures the value and
    /// ignores its result once the value has changed.
    /// </summary>
    static int _requestGeneration;
    /// <summary>
    /// The remote room of the last chapter scene run; a different room resets the client.
    /// </summary>
    static long chapterSceneRoom;
    /// <summary>
    /// Enemy data given to EnsureRun, reused by SendOpen when called without overrides.
    /// PrepareForBattle clears it.
    /// </summary>
    static string _openEnemyGroup;
    static string _openEnemyIds;
    /// <summary>
    /// Reset does not clear this text, so it keeps the last message until another settle replaces
    /// it.
    /// </summary>
    static string _lastServerDropText = "";

    /// <summary>
    /// Prefers the id from this client's open response. Otherwise it uses TeamBattleClient's id
    /// only when its recorded room is positive and equals the current room, and returns null in
    /// every other case.
    /// </summary>
    public static string GoldSourceId {
        get {
            if (string.IsNullOrEmpty(_goldSourceId)) {
                if (TeamBattleClient.GoldSourceRoom <= 0
                    || TeamBattleClient.GoldSourceRoom != TeamBattleClient.CurrentRoomId)
                    return null;
                return TeamBattleClient.GoldSourceId;
            }
            return _goldSourceId;
        }
    }

    static bool IsCurrentGeneration(int generation) {
        return generation == _requestGeneration;
    }

    /// <summary>
    /// Timeout coroutines run on BattleManager. With no manager, no guard starts and the open waits
    /// only for its own response.
    /// </summary>
    static void OpenTimeoutGuard(int generation) {
        var manager = BattleManager.GetInstance();
        if (manager == null) return;
        manager.StartCoroutine(OpenTimeoutRoutine(generation));
    }

    static System.Collections.IEnumerator OpenTimeoutRoutine(int generation) {
        yield return new UnityEngine.WaitForSecondsRealtime(OpenTimeoutSec);
        // Exits if a newer request or Reset has replaced this one, if the open already answered,
        // or if a battle id has arrived.
        if (!IsCurrentGeneration(generation) || !_waiting
            || !string.IsNullOrEmpty(_battleId))
            yield break;
        UnityEngine.Debug.LogWarning("[ServerDrop] open timeout generation="
            + generation + " attempts=" + _openAttempts);
        // Bumping the generation makes the eventual reply to the timed-out send be ignored.
        _requestGeneration++;
        _waiting = false;
        System.Action<System.Collections.Generic.List<BattleClientDropDto>> fallback = _openFallback;
        _openFallback = null;
        _settleAfterOpen = null;
        if (fallback != null) {
            // Retries while fewer than three opens were sent. In online mode FetchDrops sends a
            // new open, because _waiting is now false. After the third timeout, the waiter gets an
            // empty list instead.
            if (_openAttempts < 3)
                FetchDrops(_pendingWin, _pendingEscaped, fallback);
            else {
                _settled = true;
                fallback(new System.Collections.Generic.List<BattleClientDropDto>());
            }
        }
    }

    static void SettleTimeoutGuard(int generation) {
        var manager = BattleManager.GetInstance();
        if (manager == null) return;
        manager.StartCoroutine(SettleTimeoutRoutine(generation));
    }

    static System.Collections.IEnumerator SettleTimeoutRoutine(int generation) {
        yield return new UnityEngine.WaitForSecondsRealtime(SettleTimeoutSec);
        // Stops if a newer request replaced this one, if the reply already came, or if the run was
        // settled another way.
        if (!IsCurrentGeneration(generation) || !_settleInFlight || _settled)
            yield break;
        UnityEngine.Debug.LogWarning("[ServerDrop] settle timeout generation="
            + generation + " battle=" + _battleId
            + " waiters=" + _settleWaiters.Count);
        // The run is settled and the generation bumped before the cancel, so any reply arriving
        // afterward fails the generation check.
        _settleInFlight = false;
        _settled = true;
        _requestGeneration++;
        long ticket = _settleTicket;
        _settleTicket = 0;
        // Cancels by the ticket that SendTracked returned, which was read and zeroed just above.
        var netManager = TorsaVia.NetManager.Instance;
        if (netManager != null && netManager.Client != null)
            netManager.Client.CancelPending(
                ticket, "battle settlement timeout");
        // Every queued waiter receives an empty list.
        FinishSettle(null,
            new System.Collections.Generic.List<BattleClientDropDto>());
    }

    /// <summary>
    /// Seed stays 0 until an open succeeds and returns to 0 on Reset.
    /// </summary>
    public static bool Waiting { get { return _waiting; } }
    public static string BattleId { get { return _battleId; } }
    public static long Seed { get { return _seed; } }
    static bool _serverDropSupported = false;

    public static void SetServerDropSupported(bool value) {
        _serverDropSupported = value;
    }

    /// <summary>
    /// True when the local arena rule is off and either SetServerDropSupported enabled the feature
    /// or the session's server id is 2.
    /// </summary>
    public static bool FeatureEnabled {
        get {
            return !BattleRules.LocalArena
                && (_serverDropSupported || TorsaVia.NetSession.ServerId == 2);
        }
    }

    /// <summary>本机战利品暂存协议是否覆盖当前进程内的战斗与发放窗口。</summary>
    public static bool ProtectionEnabled {
        // Requires online mode and a run that is opening or open, shown by waiting, a nonce or a
        // battle id. BlockLocalEquipment depends on it.
        get {
            return FeatureEnabled && SaveManager.OnlineMode
                && (_waiting
                    || !string.IsNullOrEmpty(_battleNonce)
                    || !string.IsNullOrEmpty(_battleId));
        }
    }

    /// <summary>
    /// 仅在服务端已开局但结算/发奖仍是待处理状态时成立。
    /// </summary>
    public static bool NeedServerSettlement {
        // Uses the same run test as ProtectionEnabled but without the online check, and also
        // requires an unsettled run or unconsumed prefetched drops. After a prefetch settles,
        // those drops keep this true until SettleIntoBattleParam or SettleAndGrantNow clears them.
        get {
            return FeatureEnabled
                && (_waiting
                    || !string.IsNullOrEmpty(_battleNonce)
                    || !string.IsNullOrEmpty(_battleId))
                && (!_settled || _prefetchedDrops != null);
        }
    }

    public static string PeekLastServerDropText() {
        return _lastServerDropText ?? "";
    }

    /// <summary>
    /// Starts a fresh run and sends the open at once with enemy data from BattleParam and
    /// BattleManager. When offline or disconnected, the run stays reset with nothing pending.
    /// </summary>
    public static void BeginRun() {
        Reset();
        if (!FeatureEnabled || !SaveManager.OnlineMode) return;
        var netManager = TorsaVia.NetManager.Instance;
        if (netManager == null || !netManager.Connected) return;
        _waiting = true;
        if (string.IsNullOrEmpty(_battleNonce))
            _battleNonce = System.Guid.NewGuid().ToString("N");
        _openAttempts = 0;
        VerifiedIncomeClient.RegisterNativeOpening();
        SendOpen();
    }

    /// <summary>
    /// Marks an open as expected without sending one, which already turns on ProtectionEnabled and
    /// NeedServerSettlement. A settled run is reset first; a run that is already open or waiting is
    /// kept.
    /// </summary>
    public static void PrepareForBattle() {
        if (TorsaVia.WorldBoss.WorldBossBattle.Active) return;
        if (!FeatureEnabled || !SaveManager.OnlineMode) return;
        GoldBattleFacts.Reset();
        if (_settled) Reset();
        if (!string.IsNullOrEmpty(_battleId) || _waiting) return;
        _openEnemyGroup = _openEnemyIds = null;
        _waiting = true;
    }

    /// <summary>
    /// In remote sync mode, a change of positive room id discards the previous run before
    /// EnsureRun, so a run opened for one room is not carried into another.
    /// </summary>
    public static void EnsureChapterSceneRun(string enemyGroup, string enemyIds) {
        long roomId = TeamBattleClient.CurrentRoomId;
        if (TeamBattleClient.RemoteSyncMode && roomId > 0 && chapterSceneRoom != roomId) {
            Reset();
            chapterSceneRoom = roomId;
        }
        EnsureRun(enemyGroup, enemyIds);
    }

    /// <summary>
    /// Opens a run with explicit enemy group and ids unless one is already opening or open. The
    /// values are stored for retries.
    /// </summary>
    public static void EnsureRun(string enemyGroup, string enemyIds) {
        if (TorsaVia.WorldBoss.WorldBossBattle.Active) return;
        if (!FeatureEnabled || !SaveManager.OnlineMode) return;
        if (_settled) Reset();
        if (_waiting || !string.IsNullOrEmpty(_battleId)) return;
        var netManager = TorsaVia.NetManager.Instance;
        if (netManager == null || !netManager.Connected) return;
        _waiting = true;
        if (string.IsNullOrEmpty(_battleNonce))
            _battleNonce = System.Guid.NewGuid().ToString("N");
        _openAttempts = 0;
        _openEnemyGroup = enemyGroup;
        _openEnemyIds = enemyIds;
        SendOpen(enemyGroup, enemyIds);
    }

    // Equipment drops are delivered only after a verified settlement.
    public static bool BlockLocalEquipment(string itemId) {
        // Blocks only while a run is protected. Ids missing from item data are not equipment, so
        // they are never blocked.
        if (!ProtectionEnabled || string.IsNullOrEmpty(itemId)) return false;
        return IsEquipment(itemId);
    }

    public static bool IsEquipment(string itemId) {
        if (string.IsNullOrEmpty(itemId)) return false;
        ItemData data;
        if (!DataUtil.itemDataDic.TryGetValue(itemId, out data) || data == null)
            return false;
        return DataUtil.IsHumanEquip(data.itemType)
            || DataUtil.IsTankItem(data.itemType);
    }

    /// <summary>
    /// Start the authoritative victory drop fetch before the result scene is
    /// created. The scene can then consume an already verified drop list
    /// instead of waiting for a second network round trip.
    /// </summary>
    public static void PrefetchVictorySettlement() {
        // Skips when there is nothing to settle, the run is settled, or a settle is in flight. The
        // callback only stores the list; a later settle call finds the run settled and receives
        // that list.
        if (!NeedServerSettlement || _settled || _settleInFlight) return;
        FetchDrops(true, false, drops => _prefetchedDrops = drops);
    }

    public static void SettleIntoBattleParam(bool win,
        bool escaped, System.Action onDone) {
        // With nothing to settle, the caller continues at once and no drops are applied.
        if (!NeedServerSettlement) {
            if (onDone != null) onDone();
            return;
        }
        // Callbacks run only after the run is settled, so clearing the prefetched list here makes
        // NeedServerSettlement false.
        FetchDrops(win, escaped, drops => {
            _prefetchedDrops = null;
            ApplyToBattleParam(drops);
            if (onDone != null) onDone();
        });
    }

    /// <summary>Result-view path: server items enter the bag immediately.</summary>
    public static void SettleAndGrantNow(bool win, bool escaped,
        System.Action<System.Collections.Generic.List<string>> onDone) {
        // With nothing to settle, the callback gets an empty report list.
        if (!NeedServerSettlement) {
            if (onDone != null)
                onDone(new System.Collections.Generic.List<string>());
            return;
        }
        // The drops go straight to Delivery.GrantNow, and its report strings are passed to the
        // caller.
        FetchDrops(win, escaped, drops => {
            _prefetchedDrops = null;
            var reports = Delivery.GrantNow(drops);
            if (onDone != null) onDone(reports);
        });
    }

    /// <summary>
    /// Acts only when the stored result belongs to the current battle id. The result is cleared
    /// only after the confirm returns, so a throwing confirm leaves it in place.
    /// </summary>
    internal static void ConfirmDeliveredDrops() {
        if (_confirmedResult == null ||
            _confirmedResult.battleId != _battleId) return;
        try {
            BattleSettlementRecovery.ConfirmDeliveredDrop(
                _confirmedResult);
            _confirmedResult = null;
        } catch (System.Exception e) {
            // Keep this process' recovery metadata; the next launch retries.
            UnityEngine.Debug.LogWarning(
                "[ServerDrop] 本场已到账记录保留待确认："
                + e.Message);
        }
    }

    /// <summary>
    /// The generation bump makes every pending open, settle and timeout from the previous run
    /// ignore its result. Waiters still queued are dropped without being called.
    /// </summary>
    public static void Reset() {
        _requestGeneration++;
        _battleId = null;
        _goldSourceId = null;
        _confirmedResult = null;
        _seed = 0;
        _battleNonce = null;
        _waiting = false;
        _settled = false;
        _settleInFlight = false;
        _openAttempts = 0;
        _settleAfterOpen = null;
        _openFallback = null;
        _settleWaiters.Clear();
        _settleTicket = 0;
        _prefetchedDrops = null;
        _defeatedEnemies.Clear();
        Delivery.Reset();
        _pendingWin = false;
        _pendingEscaped = false;
        _openEnemyGroup = null;
        _openEnemyIds = null;
    }

    /// <summary>
    /// Null overrides fall back to the values stored by EnsureRun, so retries resend the same
    /// enemies.
    /// </summary>
    static void SendOpen(string enemyGroupOverride = null, string enemyIdsOverride = null) {
        if (enemyGroupOverride == null) enemyGroupOverride = _openEnemyGroup;
        if (enemyIdsOverride == null) enemyIdsOverride = _openEnemyIds;
        var netManager = TorsaVia.NetManager.Instance;
        // When disconnected, the open is abandoned and any deferred settle caller receives an
        // empty list right away.
        if (netManager == null || !netManager.Connected) {
            _waiting = false;
            var cb = _openFallback;
            _openFallback = null;
            _settleAfterOpen = null;
            if (cb != null) {
                _settled = true;
                cb(new System.Collections.Generic.List<BattleClientDropDto>());
            }
            return;
        }
        _waiting = true;

        // The group starts as the prefab name, is replaced by the encounter group when that name
        // starts with EG_SOLU_, and finally by a non-empty override.
        string enemyGroup = "";
        if (BattleParam.enemyGroupPrefab != null)
            enemyGroup = BattleParam.enemyGroupPrefab.name;
        if (BattleParam.encounterEnemyGroup != null
            && BattleParam.encounterEnemyGroup.name.StartsWith("EG_SOLU_", System.StringComparison.Ordinal))
            enemyGroup = BattleParam.encounterEnemyGroup.name;
        string enemyIds = "";
        // Enemy ids stay empty if BattleManager cannot build them.
        try {
            enemyIds = BattleManager.BuildTentativeEnemiesInfo().Item1;
        } catch { }

        if (!string.IsNullOrEmpty(enemyGroupOverride))
            enemyGroup = enemyGroupOverride;
        if (!string.IsNullOrEmpty(enemyIdsOverride))
            enemyIds = enemyIdsOverride;

        if (string.IsNullOrEmpty(_battleNonce))
            _battleNonce = System.Guid.NewGuid().ToString("N");

        var req = new BattleRunOpenReq();
        req.battleNonce = _battleNonce;
        req.roomId = TeamBattleClient.CurrentRoomId;
        req.enemyGroup = enemyGroup;
        req.enemyIds = enemyIds;
        req.isBoss = BattleParam.isBoss;
        // EG_SOLU_ groups, overridden ones included, take a chapter tag from the active scene id.
        // Other groups take ResolveBattleDropTag, which reads BattleParam rather than the
        // override.
        string _dungeonTag = enemyGroup.StartsWith("EG_SOLU_", System.StringComparison.Ordinal)
            ? ("chapter:solu:"
                + GameManager.GetInstance().activeGameSceneId)
            : ResolveBattleDropTag();
        req.dungeonTag = _dungeonTag;
        req.members = TeamBattleClient.MemberIdsForServerDrop();

        // The attempt count rises before each send. Only BeginRun, EnsureRun and Reset set it back
        // to zero.
        _openAttempts++;
        int generation = _requestGeneration;
        OpenTimeoutGuard(generation);
        netManager.Client.Send(59, req, resp => {
            // Responses from a superseded generation are dropped, including a reply that arrives
            // after a timeout already retried.
            if (!IsCurrentGeneration(generation)) {
                UnityEngine.Debug.Log("[ServerDrop] late open response ignored generation="
                    + generation);
                return;
            }
            if (resp == null || resp.code != 0) {
                UnityEngine.Debug.LogWarning(
                    "[ServerDrop] open failed code="
                    + (resp == null ? -1 : resp.code)
                    + " msg=" + (resp == null ? "" : resp.msg));
                _waiting = false;
                _settleAfterOpen = null;
                // On an error code, a pending settle retries while fewer than three attempts were
                // made, and the new continuation calls FetchDrops again once a resend succeeds.
                // Example: a failed second attempt resends as attempt three, and a failed third
                // attempt hands the waiter an empty list.
                if (_openAttempts < 3 && _openFallback != null) {
                    var cb = _openFallback;
                    _settleAfterOpen = () => {
                        _openFallback = null;
                        if (cb != null)
                            FetchDrops(_pendingWin, _pendingEscaped, cb);
                    };
                    SendOpen();
                    return;
                }
                var fallback = _openFallback;
                _openFallback = null;
                if (fallback != null) {
                    _settled = true;
                    fallback(new System.Collections.Generic.List<BattleClientDropDto>());
                }
                return;
            }
            BattleRunOpenResult result = null;
            try {
                result = UnityEngine.JsonUtility.FromJson<BattleRunOpenResult>(resp.data);
            } catch { }
            // A success code with unreadable data or no battle id counts as a final failure, with
            // no retry.
            if (result == null || string.IsNullOrEmpty(result.battleId)) {
                _waiting = false;
                var cb = _openFallback;
                _openFallback = null;
                _settleAfterOpen = null;
                if (cb != null) {
                    _settled = true;
                    cb(new System.Collections.Generic.List<BattleClientDropDto>());
                }
                return;
            }
            // The server's id, gold source and seed become the run state for the settle.
            _battleId = result.battleId;
            _goldSourceId = result.goldSourceId;
            _seed = result.seed;
            _waiting = false;
            _settled = false;
            UnityEngine.Debug.Log("[ServerDrop] open ok battle=" + _battleId
                + " seed=" + _seed + " room=" + req.roomId
                + " attempt=" + _openAttempts);
            // The continuation is detached before it runs, because it calls FetchDrops, which may
            // install new open callbacks.
            var after = _settleAfterOpen;
            _settleAfterOpen = null;
            _openFallback = null;
            if (after != null) after();
        });
    }

    /// <summary>
    /// Checks in order: EG_SOLU_ groups give a chapter tag from the active scene id, or from locId
    /// when there is no GameManager. Next, the one location matched by name is its own tag. A
    /// non-positive DungeonLootStarMax gives a world tag, and anything else uses locId, or dungeon
    /// when that is null.
    /// </summary>
    internal static string ResolveBattleDropTag() {
        if ((BattleParam.encounterEnemyGroup != null
                && BattleParam.encounterEnemyGroup.name.StartsWith("EG_SOLU_", System.StringComparison.Ordinal))
            || (BattleParam.enemyGroupPrefab != null
                && BattleParam.enemyGroupPrefab.name.StartsWith("EG_SOLU_", System.StringComparison.Ordinal))) {
            var gameManager = GameManager.GetInstance();
            return "chapter:solu:"
                + (gameManager != null ? gameManager.activeGameSceneId : BattleParam.locId);
        }
        if (string.Equals(BattleParam.locId, "琉球村", System.StringComparison.Ordinal))
            return "琉球村";
        if (BattleTuning.DungeonLootStarMax <= 0) return BuildWorldDropTag();
        return BattleParam.locId ?? "dungeon";
    }

    /// <summary>
    /// The tag is plain world when YierEquipmentDrops.IsBattleInYier is false. Otherwise locId and
    /// the coordinates are formatted with the invariant culture, so the text does not vary with
    /// device locale.
    /// </summary>
    static string BuildWorldDropTag() {
        if (!YierEquipmentDrops.IsBattleInYier) return "world";
        return string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "world:yier:{0}:{1:R}:{2:R}", BattleParam.locId, BattleParam.locX,
            BattleParam.locY);
    }

    /// <summary>
    /// Callbacks for the current settle. FinishSettle calls each one once, unless Reset discards
    /// them first.
    /// </summary>
    static readonly System.Collections.Generic.List<System.Action<System.Collections.Generic.List<BattleClientDropDto>>>
        _settleWaiters = new System.Collections.Generic.List<
            System.Action<System.Collections.Generic.List<BattleClientDropDto>>>();

    // Every defeated battler, in order, as reported to the server on settlement.
    static readonly System.Collections.Generic.List<string> _defeatedEnemies =
        new System.Collections.Generic.List<string>();
    // 防止重复发放
    static readonly System.Collections.Generic.HashSet<string> _grantedInstanceIds =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
    /// <summary>
    /// Delivery receives the granted-id set when it is built, and this class never clears that set
    /// directly.
    /// </summary>
    static readonly BattleDropDelivery Delivery =
        new BattleDropDelivery(_grantedInstanceIds);

    /// <summary>
    /// The central settle path. A settled run answers at once; a run with no battle id waits on
    /// opening; a settle already in flight only queues the caller. Otherwise one tracked request is
    /// sent, and FinishSettle answers every queued caller.
    /// </summary>
    static void FetchDrops(bool win, bool escaped,
        System.Action<System.Collections.Generic.List<BattleClientDropDto>> onDone) {
        if (_settled) {
            if (onDone != null)
                onDone(_prefetchedDrops
                    ?? new System.Collections.Generic.List<BattleClientDropDto>());
            return;
        }
        if (string.IsNullOrEmpty(_battleId)) {
            // 在线模式下首次请求仍在途/超时重试时等待开局确认，禁止回退本地掉落。
            if (SaveManager.OnlineMode && _openAttempts < 3) {
                // The caller becomes both the open fallback and the continuation. A new open is
                // sent only if none was ever sent or the last one finished. Example: a call while
                // attempt 1 is in flight sends nothing, and the open reply triggers this settle.
                _openFallback = onDone;
                _pendingWin = win;
                _pendingEscaped = escaped;
                _settleAfterOpen = () => FetchDrops(_pendingWin, _pendingEscaped, onDone);
                if (_openAttempts == 0 || !_waiting) SendOpen();
                return;
            }
            // 重连/回城时先开局再结算。
            if (SaveManager.OnlineMode && _settleAfterOpen != null) {
                // 开局恢复中：等开局结果返回后自动执行，不在这里标 settled。
                SendOpen();
                return;
            }
            // When offline, or with no continuation left, the run settles empty so callers do not
            // wait.
            _settled = true;
            if (onDone != null) onDone(new System.Collections.Generic.List<BattleClientDropDto>());
            return;
        }

        // Only one settle request exists per run, and later callers wait for its answer.
        if (_settleInFlight) {
            if (onDone != null) _settleWaiters.Add(onDone);
            return;
        }
        _settleInFlight = true;
        if (onDone != null) _settleWaiters.Add(onDone);
        // Used only for the timing log when the reply arrives.
        _settleRequestedAt = UnityEngine.Time.realtimeSinceStartup;

        // The captured generation ties both the reply and the timeout to this request.
        int settleGeneration = _requestGeneration;
        SettleTimeoutGuard(settleGeneration);

        var req = new BattleClientSettleReq();
        req.battleId = _battleId;
        req.roomId = TeamBattleClient.CurrentRoomId;
        // Prefers the enemy facts recorded during the battle and falls back to BattleManager's
        // current enemy info.
        req.enemyIds = CurrentEnemyIds();
        // The proof version is 1 when captured gold facts exist and 0 otherwise.
        req.goldProofVersion = GoldBattleFacts.Capture() == null ? 0 : 1;
        req.goldEnemyIds = GoldBattleFacts.Capture();
        req.goldOpening = GoldBattleFacts.Opening;
        req.goldGroup = GoldBattleFacts.Group;
        req.goldDungeon = GoldBattleFacts.Dungeon;
        // Always report the rented tank count capped at 3.
        req.goldRentedCount = System.Math.Min(
            3, SaveManager.GetSavePlayer()?.GetTankRentedCount()
                ?? 0);
        req.win = win;
        req.escaped = escaped;
        req.resultHash = "";
        // Persist before the request leaves. A crash after this point must
        // re-ask the server with the same material instead of rolling a
        // different local guess.
        try {
            BattleSettlementRecovery.TrackDrop(req);
        } catch (System.Exception e) {
            // When recording fails, no request is sent; the run settles empty and the drop text
            // becomes an error notice.
            UnityEngine.Debug.LogError(
                "[ServerDrop] 结算记录未保存，未发送请求：" + e.Message);
            _lastServerDropText = "结算记录无法保存，请保留现场并联系管理员";
            _settled = true;
            FinishSettle(null,
                new System.Collections.Generic.List<BattleClientDropDto>());
            return;
        }

        // The account, server and save object are captured so the reply can be checked against the
        // session that sent it.
        long owner = TorsaVia.NetSession.AccountId;
        int zone = TorsaVia.NetSession.ServerId;
        SavePlayer saveObject = SaveManager.GetSavePlayer();

        var netManager = TorsaVia.NetManager.Instance;
        // TrackDrop has already run by the time this check fails.
        if (netManager == null || !netManager.Connected) {
            _settleInFlight = false;
            _settled = true;
            FinishSettle(null, new System.Collections.Generic.List<BattleClientDropDto>());
            return;
        }

        UnityEngine.Debug.Log("[SettleTiming] drop request battle="
            + _battleId);

        // The returned ticket lets the settle timeout cancel this request.
        _settleTicket = netManager.Client.SendTracked(60, req, resp => {
            if (!IsCurrentGeneration(settleGeneration)) {
                UnityEngine.Debug.Log("[ServerDrop] late settle response ignored generation="
                    + settleGeneration);
                return;
            }
            // A reply that arrives after the run was settled another way, or a second reply, is
            // ignored.
            if (_settled || !_settleInFlight) {
                UnityEngine.Debug.Log("[ServerDrop] duplicate settle response ignored generation="
                    + settleGeneration);
                return;
            }
            _settleInFlight = false;
            _settleTicket = 0;
            // A late reply from the previous account must not touch the next
            // login's equipment state or result UI.
            if (TorsaVia.NetSession.AccountId != owner
                || TorsaVia.NetSession.ServerId != zone
                || (object)SaveManager.GetSavePlayer() != (object)saveObject) {
                _settled = true;
                FinishSettle(null, new System.Collections.Generic.List<BattleClientDropDto>());
                return;
            }
            UnityEngine.Debug.Log("[SettleTiming] drop response battle="
                + _battleId + " totalMs="
                + ((UnityEngine.Time.realtimeSinceStartup
                    - _settleRequestedAt) * 1000f).ToString("0"));
            // A server error still settles the run, and waiters get an empty list.
            if (resp == null || resp.code != 0) {
                UnityEngine.Debug.LogWarning("[ServerDrop] settle failed code="
                    + (resp == null ? -1 : resp.code)
                    + " msg=" + (resp == null ? "" : resp.msg));
                _settled = true;
                FinishSettle(null, new System.Collections.Generic.List<BattleClientDropDto>());
                return;
            }
            BattleClientSettleResult result = null;
            try {
                result = UnityEngine.JsonUtility
                    .FromJson<BattleClientSettleResult>(resp.data);
            } catch { }
            // The run is settled before validation, so a malformed or mismatched reply ends the
            // run with no drops instead of leaving it open.
            _settled = true;

            // A mismatched or unreadable reply is not stored as confirmed, so
            // ConfirmDeliveredDrops does nothing for it.
            if (result == null || result.battleId != req.battleId) {
                UnityEngine.Debug.LogWarning("[ServerDrop] 结算回包战斗编号不符，保留原记录待确认");
                FinishSettle(null,
                    new System.Collections.Generic.List<BattleClientDropDto>());
                return;
            }

            // The list constructor copies the server array, so callers changing the list do not
            // alter result.drops.
            var drops = result != null && result.drops != null
                ? new System.Collections.Generic.List<BattleClientDropDto>(result.drops)
                : new System.Collections.Generic.List<BattleClientDropDto>();

            // Kept until ConfirmDeliveredDrops runs after delivery.
            _confirmedResult = result;
            _lastServerDropText = BuildDropText(drops);
            UnityEngine.Debug.Log("[ServerDrop] settle ok battle=" + _battleId
                + " drops=" + drops.Count + " dup=" + (result != null && result.dup));
            FinishSettle(null, drops);
        });
    }

    static string CurrentEnemyIds() {
        // Prefer the ids recorded as enemies were defeated; they stay available
        // after the battle objects are gone.
        if (_defeatedEnemies.Count > 0)
            return string.Join("|", _defeatedEnemies);
        // Used only when nothing was recorded; failures are logged and reported as empty.
        try {
            var manager = BattleManager.GetInstance();
            if (manager == null) return "";
            var info = manager.BuildEnemiesInfo();
            return string.IsNullOrEmpty(info.Item1) ? "" : info.Item1;
        } catch (System.Exception e) {
            UnityEngine.Debug.LogWarning(
                "[ServerDrop] build actual enemy ids failed: " + e.Message);
            return "";
        }
    }

    // 记录战斗中所有已死亡的敌方，供结算时上报。
    public static void NoteEnemyDefeated(string enemyId, int legendLevel, int hpMax) {
        if (string.IsNullOrEmpty(enemyId)) return;
        // Each fact has the form id@legendLevel@hpMax, with the level clamped to at least 0 and hp
        // to at least 1. Example: level -2 and hp 0 give id@0@1.
        string fact = enemyId + "@" + UnityEngine.Mathf.Max(0, legendLevel)
            + "@" + UnityEngine.Mathf.Max(1, hpMax);
        // Boss kills get a serial suffix so that every kill is reported.
        bool boss = enemyId == "Enemy_REGION_HIPPO"
            || enemyId == "Enemy_REGION_HIPPO_RAGE"
            || enemyId == "Enemy_REGION_COMMANDER"
            || enemyId == "Enemy_REGION_KAMIKAZE"
            || enemyId == "Enemy_REGION_CANNON";
        // Boss facts get the current list count appended, which makes each one unique. Other facts
        // are deduplicated, so two identical non-boss kills with the same level and hp are
        // reported once. Example: a boss killed after two recorded entries becomes fact@2.
        if (boss) _defeatedEnemies.Add(fact + "@" + _defeatedEnemies.Count);
        else if (!_defeatedEnemies.Contains(fact)) _defeatedEnemies.Add(fact);
    }

    /// <summary>
    /// Clears the in-flight flag, calls the optional first callback, then calls each waiter. A
    /// throwing waiter is logged and does not stop the others.
    /// </summary>
    static void FinishSettle(System.Action<System.Collections.Generic.List<BattleClientDropDto>> first,
        System.Collections.Generic.List<BattleClientDropDto> drops) {
        _settleInFlight = false;
        if (first != null) first(drops);
        if (_settleWaiters.Count == 0) return;
        // The snapshot and clear happen before any call, so a waiter that calls back into this
        // class cannot be called twice by this loop.
        var waiters = _settleWaiters.ToArray();
        _settleWaiters.Clear();
        foreach (var w in waiters) {
            try { if (w != null) w(drops); }
            catch (System.Exception e) {
                UnityEngine.Debug.LogWarning("[ServerDrop] waiter failed: " + e.Message);
            }
        }
    }

    static void ApplyToBattleParam(System.Collections.Generic.List<BattleClientDropDto> drops) {
        Delivery.ApplyToBattleParam(drops);
    }

    static string BuildDropText(System.Collections.Generic.List<BattleClientDropDto> drops) {
        return BattleDropDelivery.BuildDropText(drops);
    }

    internal static ItemInstance BuildItem(BattleClientDropDto dto) {
        return BattleDropDelivery.BuildItem(dto);
    }
}
