/*
 * Keeps an on-disk journal of gold income claims for each account and zone, and reconciles the
 * claims with the server one at a time, applying each returned receipt to the current save before
 * dropping that entry. Queue and QueueNativeBattle validate entries and persist them through
 * Enqueue. The hosted component's Update then drives FlushOne, which can resolve a room to a
 * canonical source id, upload a progress checkpoint, take a receipt checkpoint lease, send the
 * claim as request 58 and apply the receipt. CycleCoordinator uses the same journal to stage a
 * promoted next-zhoumu archive, and Update resumes that staged upload before flushing more income.
 * Configure must enable protocol 2 for the session's account and zone before any of this runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public sealed class VerifiedIncomeClient : MonoBehaviour
{
    /// <summary>
    /// Cache keyed "account-zone". Current fills it lazily and RecoverArchive can overwrite a key
    /// with the journal it read from disk, so later callers share that one Journal instance.
    /// </summary>
    static readonly Dictionary<string, VerifiedIncomeClient.Journal> Journals = new Dictionary<string, VerifiedIncomeClient.Journal>();
    /// <summary>
    /// One coordinator for the process; its cycleBusy flag keeps Begin and Resume from running at
    /// the same time.
    /// </summary>
    static readonly VerifiedIncomeClient.CycleCoordinator Cycle = new VerifiedIncomeClient.CycleCoordinator();
    static VerifiedIncomeClient instance;
    /// <summary>
    /// These three values are set by Configure. Enabled compares them with the live session, so
    /// switching account or zone disables the client until Configure runs again.
    /// </summary>
    static long supportedAccount;
    static int supportedZone;
    static bool supported;

    /// <summary>
    /// Sends the opening record for the current room; it does nothing when disabled, when there is
    /// no opening or room, or when the connection is down. A failure is only logged.
    /// QueueNativeBattle copies the same opening, group and dungeon into native entries, so they
    /// still reach the server with the claim.
    /// </summary>
    public static async void RegisterNativeOpening()
    {
        if (!Enabled || string.IsNullOrEmpty(GoldBattleFacts.Opening) || TeamBattleClient.CurrentRoomId <= 0)
            return;
        var manager = TorsaVia.NetManager.Instance;
        if (manager == null || !manager.Connected)
            return;
        try
        {
            await manager.RequestAsync(58, new OpeningDto
            {
                roomId = TeamBattleClient.CurrentRoomId,
                group = GoldBattleFacts.Group,
                opening = GoldBattleFacts.Opening,
                dungeon = GoldBattleFacts.Dungeon
            }, 8000);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗收益] 初始记录保留至结算重试：" + e.Message);
        }
    }

    /// <summary>
    /// Wire shape of one claimed item. FlushOne copies Entry fields into it and always sends legend
    /// as 0.
    /// </summary>
    [Serializable] sealed class ClaimItemDto
    {
        public string src; public long gold; public long legend; public string[] proofIds; public int acceptCanonical;
        public string nativeFacts; public int nativeRented; public int nativeVersion; public string nativeSummary; public string nativeSignature;
        public string nativeOpening, nativeGroup, nativeDungeon;
    }
    /// <summary>
    /// Asks the server for the canonical gold source id of a room; FlushOne sends it only while
    /// entry.resolveRoom is positive.
    /// </summary>
    [Serializable] sealed class SourceQueryDto
    {
        public long roomId;
        public int incomeProtocol = 2;
        public string kind = "nativeBattleSource";
    }
    [Serializable] sealed class OpeningDto
    {
        public long roomId;
        public string group, opening, dungeon;
        public int incomeProtocol = 2;
        public string kind = "nativeBattleOpening";
    }
    [Serializable] sealed class ClaimRequestDto
    {
        public string reqId; public ClaimItemDto[] items;
        public int incomeProtocol = 2;
    }
    /// <summary>
    /// One journaled claim. Identity derives reqId from account, zone, src and proofIds, and Load
    /// recomputes it to reject edited entries. retryAt is not serialized, so a reloaded entry is
    /// eligible at once.
    /// </summary>
    [Serializable] internal sealed class Entry
    {
        public string reqId, src;
        public long gold;
        public string[] proofIds;
        /// <summary>
        /// A non-empty review keeps FlushOne from picking this entry.
        /// </summary>
        public string review;
        /// <summary>
        /// Captured at enqueue time and written back into the save by RestoreProgress before the
        /// checkpoint upload.
        /// </summary>
        public string progressSnapshot;
        /// <summary>
        /// Persisted as true before the claim is sent. FlushOne picks an awaiting entry ahead of
        /// all others, and such an entry blocks cycle resumption in Update.
        /// </summary>
        public bool awaitingReceipt;
        [NonSerialized] public float retryAt;
        public int acceptCanonical;
        public long resolveRoom;
        public string nativeFacts;
        public int nativeRented;
        public int nativeVersion;
        public string nativeSummary;
        public string nativeSignature;
        public string nativeOpening, nativeGroup, nativeDungeon;
        /// <summary>
        /// Stays true until one checkpoint upload succeeds, so later retries skip RestoreProgress
        /// and the upload.
        /// </summary>
        public bool needsCheckpoint = true;
    }
    /// <summary>
    /// Load accepts only version 3. A cycleFrom of -1 means no staged cycle; cycleArchive holds the
    /// serialized promoted save, and cycleBeforeHash holds the confirmed cloud archive hash taken
    /// before promotion.
    /// </summary>
    [Serializable] internal sealed class Journal
    {
        public int version = 3, cycleFrom = -1, cycleTo;
        public string cycleArchive, cycleBeforeHash;
        public long account; public int zone;
        public List<Entry> pending = new List<Entry>();
        [NonSerialized] public bool busy;
        [NonSerialized] public float nextAttempt;
    }

    sealed class CycleCoordinator
    {
        /// <summary>
        /// Holds Begin's done callback until an upload confirms the promoted save, either in Begin
        /// or later in Resume; ResetCallback drops it.
        /// </summary>
        Action cycleFinished;
        bool cycleBusy;

        internal void ResetCallback()
        {
            cycleFinished = null;
        }

        /// <summary>
        /// Produces 64 uppercase hex characters, because BitConverter emits uppercase pairs joined
        /// by dashes and the dashes are stripped. The comparison with cycleBeforeHash is an ordinal
        /// string compare, so the case must match.
        /// </summary>
        static string ArchiveHash(string data)
        {
            using var sha = SHA256.Create();
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "");
        }

        // Returns the durable cloud archive so an app exit between confirmation and cloud/local archive writes cannot roll back zhoumu.
        internal string RecoverArchive(string serverData, long account, int zone)
        {
            // Server data comes back unchanged when there is no journal file, the owner differs,
            // or nothing is staged. Example: with cycleFrom 2 and cycleTo 3, a server zhoumu of 3
            // clears the staging, a server zhoumu of 2 with a matching hash returns the staged
            // archive, and anything else keeps the server data.
            string path = VerifiedIncomeClient.PathOf(account, zone);
            if (!File.Exists(path))
                return serverData;
            Journal state = JsonConvert.DeserializeObject<Journal>(File.ReadAllText(path));
            if (state == null || state.account != account || state.zone != zone || string.IsNullOrEmpty(state.cycleArchive))
                return serverData;
            // A missing gameZhoumu reads as 0.
            int next = (int?)JObject.Parse(serverData)["gameZhoumu"] ?? 0;
            if (next == state.cycleTo)
            {
                // The pre-existing public archive API doesn't provide a confirmation channel. If it is already the promoted zhoumu,
                // promotion completed remotely; retire the stale prepared file so the outer flow can finish before any income flush.
                state.cycleArchive = null;
                state.cycleFrom = -1;
                VerifiedIncomeClient.Persist(state);
                VerifiedIncomeClient.Journals[account + "-" + zone] = state;
                return serverData;
            }
            // Restoring is allowed only when the cloud still holds exactly the pre-promotion
            // archive: same zhoumu, a one-step promotion and an identical hash.
            if (next != state.cycleFrom || state.cycleTo != state.cycleFrom + 1 || ArchiveHash(serverData) != state.cycleBeforeHash)
            {
                Debug.LogWarning("[新周目] 云档已有其他进度，保留本机待核记录，未覆盖云档");
                return serverData;
            }
            // The staged archive must itself carry cycleTo; if it does not, this throws instead of
            // installing a partial save.
            int? recoveredNext = (int?)JObject.Parse(state.cycleArchive)["gameZhoumu"];
            if (recoveredNext != state.cycleTo)
                throw new InvalidDataException("新周目待同步记录不完整");
            // Cached so that Current sees the staged archive; cycleArchive stays set, so Update
            // calls Resume to finish the upload.
            VerifiedIncomeClient.Journals[account + "-" + zone] = state;
            return state.cycleArchive;
        }

        // Completes every in-flight claim, then uploads the next zhoumu baseline before exposing reset, avoiding ordinary progress/income loss.
        internal async void Begin(Action done, Action<string> failed)
        {
            // A disabled client and a running cycle operation give the same message to failed.
            if (!VerifiedIncomeClient.Enabled || cycleBusy)
            {
                if (failed != null)
                    failed("新周目正在同步，请稍候");
                return;
            }
            cycleBusy = true;
            try
            {
                var state = VerifiedIncomeClient.Current();
                var save = VerifiedIncomeClient.CurrentSave();
                if (state == null || save == null)
                    throw new InvalidOperationException("请先同步存档");
                if (!string.IsNullOrEmpty(state.cycleArchive))
                    throw new InvalidOperationException("已有新周目待同步，请保持联网");
                // Drains pending claims for up to 20 real seconds, flushing whenever the journal
                // is idle and pausing 100 ms between rounds.
                double until = Time.realtimeSinceStartupAsDouble + 20;
                while (state.pending.Count > 0 && Time.realtimeSinceStartupAsDouble < until)
                {
                    // Aborts if the SavePlayer object changes, which happens after a logout or an
                    // account switch.
                    if (save != VerifiedIncomeClient.CurrentSave())
                        throw new InvalidOperationException("登录状态已变化");
                    if (!state.busy)
                        await VerifiedIncomeClient.FlushOne(state);
                    else
                        await Task.Delay(100);
                    if (state.pending.Count > 0)
                        await Task.Delay(100);
                }
                // Proceeds only with an empty queue, a confirmed checkpoint push and the same
                // save.
                if (state.pending.Count > 0 || !await TorsaVia.CloudSaveManager.PushVerifiedIncomeCheckpointAsync() || save != VerifiedIncomeClient.CurrentSave())
                    throw new InvalidOperationException("收益或存档尚未同步，请稍后再进入新周目");
                var cycleHash = TorsaVia.CloudSaveManager.LastConfirmedArchiveHash;
                // The receipt hash must be 64 characters to be comparable with ArchiveHash output
                // in RecoverArchive.
                if (cycleHash == null || cycleHash.Length != 64)
                    throw new InvalidOperationException("新周目原档回执尚未同步");
                // Builds a separate SavePlayer through a serialize and deserialize round trip
                // before OnNewZhoumu changes it.
                var promoted = TorsaVia.CloudSaveManager.DeserializeSave(TorsaVia.CloudSaveManager.SerializeSave(save));
                promoted.OnNewZhoumu();
                // The journal is persisted with the staged archive before the promoted save is
                // installed, so after an exit RecoverArchive can still restore it.
                state.cycleFrom = save.gameZhoumu;
                state.cycleTo = promoted.gameZhoumu;
                state.cycleBeforeHash = cycleHash;
                state.cycleArchive = TorsaVia.CloudSaveManager.SerializeSave(promoted);
                VerifiedIncomeClient.Persist(state);
                SaveManager.instance.savePlayer = promoted;
                SaveManager.SaveLocalCheckpoint();
                GameManager.GetInstance().isPause = true;
                // Stored before the push so that Resume can call it if this upload does not
                // confirm.
                cycleFinished = done;
                // On success the staging is cleared and persisted, and done is called once.
                if (await TorsaVia.CloudSaveManager.PushVerifiedIncomeCheckpointAsync())
                {
                    state.cycleArchive = null;
                    state.cycleFrom = -1;
                    VerifiedIncomeClient.Persist(state);
                    var complete = cycleFinished;
                    cycleFinished = null;
                    if (complete != null)
                        complete();
                    return;
                }
                // Install the promoted save even when the non-blocking upload has not confirmed yet; the update loop
                // resumes the pending upload, so the "新周目" button cannot be defeated by a retry interval.
                if (failed != null)
                    failed("新周目已保留，正在等待存档同步，请保持联网");
            }
            catch (Exception e)
            {
                // Any exception goes to failed; the finally block still clears cycleBusy.
                if (failed != null)
                    failed(e.Message);
            }
            finally
            {
                cycleBusy = false;
            }
        }

        /// <summary>
        /// Returns early while Begin or another Resume holds cycleBusy.
        /// </summary>
        internal async Task Resume(Journal state)
        {
            if (cycleBusy) return;
            cycleBusy = true;
            try
            {
                var save = VerifiedIncomeClient.CurrentSave();
                // Always reconcile an on-disk archive after restart, including when it already contains residual progress.
                if (save == null)
                    return;
                // Example: staged cycleTo 3 but the installed save reports 2, so the promoted save
                // is not in place and the staging is retired.
                if (save.gameZhoumu != state.cycleTo)
                {
                    // The cloud kept other progress, so the prepared zhoumu was never installed; retire it so income and a new cycle can proceed.
                    state.cycleArchive = null;
                    state.cycleFrom = -1;
                    VerifiedIncomeClient.Persist(state);
                    return;
                }
                // A failed push, or a changed save, leaves the staging in place, so Update tries
                // again on a later frame.
                if (!await TorsaVia.CloudSaveManager.PushVerifiedIncomeCheckpointAsync() || save != VerifiedIncomeClient.CurrentSave())
                    return;
                state.cycleArchive = null;
                state.cycleFrom = -1;
                VerifiedIncomeClient.Persist(state);
                var done = cycleFinished;
                cycleFinished = null;
                if (done != null)
                    done();
            }
            finally
            {
                cycleBusy = false;
            }
        }
    }
    /// <summary>
    /// True only when protocol 2 was configured for this exact account and zone and the account id
    /// is positive.
    /// </summary>
    public static bool Enabled => supported && supportedAccount == TorsaVia.NetSession.AccountId && supportedZone == TorsaVia.NetSession.ServerId && TorsaVia.NetSession.AccountId > 0;
    /// <summary>
    /// Any protocol other than 2 disables the client. The host object is created only when the
    /// client is enabled, so Update starts running.
    /// </summary>
    internal static void Configure(int protocol, long account, int zone)
    {
        supported = protocol == 2;
        supportedAccount = account;
        supportedZone = zone;
        if (supported)
            EnsureHost();
    }
    /// <summary>
    /// Disables the client until the next Configure and drops any pending done callback; the staged
    /// journal stays on disk.
    /// </summary>
    internal static void ResetConnection() { supported = false; Cycle.ResetCallback(); }
    internal static string RecoverCycleArchive(string serverData, long account, int zone) => Cycle.RecoverArchive(serverData, account, zone);

    public static void BeginNewCycle(Action done, Action<string> failed) => Cycle.Begin(done, failed);

    static Task ResumeCycle(Journal state) => Cycle.Resume(state);

    /// <summary>
    /// Reuses a live or scene instance; otherwise it creates a host that survives scene loads.
    /// </summary>
    static VerifiedIncomeClient EnsureHost()
    {
        if (instance != null) return instance;
        instance = FindObjectOfType<VerifiedIncomeClient>();
        if (instance != null) return instance;
        GameObject host = new GameObject("VerifiedIncomeClient", typeof(VerifiedIncomeClient));
        DontDestroyOnLoad(host);
        return instance = host.GetComponent<VerifiedIncomeClient>();
    }
    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// Returns null unless the game is online, the save belongs to the session account and both ids
    /// are positive. A null here stops Current, Begin and Owns.
    /// </summary>
    static SavePlayer CurrentSave()
    {
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount()
            || SaveManager.OnlineAccountId != TorsaVia.NetSession.AccountId
            || TorsaVia.NetSession.AccountId <= 0 || TorsaVia.NetSession.ServerId <= 0)
            return null;
        return SaveManager.GetSavePlayer();
    }

    /// <summary>
    /// Example: account 42 in zone 7 maps to verified-income/42-7.json under persistentDataPath.
    /// </summary>
    static string PathOf(long account, int zone) => Path.Combine(Application.persistentDataPath, "verified-income", account + "-" + zone + ".json");

    /// <summary>
    /// Loads lazily once per key. An invalid file makes Load throw, and callers such as Enqueue and
    /// Update catch and log that exception.
    /// </summary>
    static Journal Current()
    {
        if (!Enabled || CurrentSave() == null) return null;
        var key = TorsaVia.NetSession.AccountId + "-" + TorsaVia.NetSession.ServerId;
        if (Journals.TryGetValue(key, out Journal state)) return state;
        state = VerifiedIncomeJournalStore.Load(PathOf(TorsaVia.NetSession.AccountId, TorsaVia.NetSession.ServerId), TorsaVia.NetSession.AccountId, TorsaVia.NetSession.ServerId);
        Journals.Add(key, state);
        return state;
    }

    /// <summary>
    /// False when there is no journal.
    /// </summary>
    internal static bool HasUnconfirmedReceipt => Current()?.pending.Exists(entry => entry.awaitingReceipt) ?? false;

    static void Persist(Journal state) => VerifiedIncomeJournalStore.Persist(PathOf(state.account, state.zone), state);

    static string Identity(long account, int zone, string source, string[] proofs) => VerifiedIncomeJournalStore.Identity(account, zone, source, proofs);

    /// <summary>
    /// A zero gold amount returns true without journaling anything.
    /// </summary>
    public static bool Queue(string source, long gold, params string[] proofIds)
    {
        return gold == 0 || Enqueue(new Entry { src = source, gold = gold, proofIds = proofIds });
    }

    /// <summary>
    /// A 32-hex-digit GUID ("N" format) gives the proof income-battle-native-&lt;id&gt;. Otherwise
    /// a positive room gives income-battle-room-&lt;room&gt;, and resolveRoom tells FlushOne to
    /// swap it for the canonical id. rented is clamped to 0..3, so 5 becomes 3, and nativeVersion
    /// is 1 only when facts are given.
    /// </summary>
    public static bool QueueNativeBattle(long gold, string sourceId, long room, string facts, int rented, string summary = null, string signature = null)
    {
        bool canonicalSource = Guid.TryParseExact(sourceId, "N", out _);
        if (!canonicalSource && room <= 0) return false;
        return Enqueue(new Entry
        {
            src = "battle", gold = gold, acceptCanonical = 1,
            proofIds = new[] { canonicalSource ? "income-battle-native-" + sourceId : "income-battle-room-" + room },
            resolveRoom = canonicalSource ? 0 : room, nativeFacts = facts, nativeVersion = facts == null ? 0 : 1, nativeRented = Math.Min(3, Math.Max(0, rented)), nativeSummary = summary, nativeSignature = signature,
            nativeOpening = facts == null ? null : GoldBattleFacts.Opening,
            nativeGroup = facts == null ? null : GoldBattleFacts.Group,
            nativeDungeon = facts == null ? null : GoldBattleFacts.Dungeon
        });
    }

    /// <summary>
    /// Gold must lie in 0..500,000,000, and zero is allowed only with acceptCanonical 1. Every
    /// failure is logged and returns false.
    /// </summary>
    static bool Enqueue(Entry entry)
    {
        if (!Enabled) return false;
        try
        {
            if (entry.gold < 0 || entry.gold > 500000000 || (entry.gold == 0 && entry.acceptCanonical != 1))
                throw new ArgumentException("金币收益超出范围");
            var state = Current();
            if (state == null) return false;
            entry.reqId = Identity(state.account, state.zone, entry.src, entry.proofIds);
            foreach (var old in state.pending)
            {
                // A duplicate reqId returns true without adding an entry; a different amount
                // throws unless both entries are canonical.
                if (old.reqId != entry.reqId) continue;
                if (old.gold != entry.gold && (old.acceptCanonical != 1 || entry.acceptCanonical != 1))
                    throw new InvalidOperationException("同一来源的收益金额不一致");
                return true;
            }
            // Cloned so that later changes to the caller's array cannot alter the journaled proof.
            entry.proofIds = ((string[])entry.proofIds.Clone());
            var save = CurrentSave();
            entry.progressSnapshot = CaptureProgress(entry, save);
            state.pending.Add(entry);
            // On a failed write the entry is removed again, so memory matches the file.
            try { Persist(state); }
            catch { state.pending.Remove(entry); throw; }
            // New rewards should still reconcile promptly after any stale tail retry window.
            state.nextAttempt = 0;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收益入账] 记录未能保存：" + e.Message);
            return false;
        }
    }

    static string CaptureProgress(Entry entry, SavePlayer save)
    {
        return VerifiedIncomeProgress.Capture(entry, save);
    }

    static void RestoreProgress(Entry entry, SavePlayer save)
    {
        VerifiedIncomeProgress.Restore(entry, save);
    }

    void Update()
    {
        // A staged cycle takes priority over income unless a receipt is still awaited; otherwise
        // one flush starts once nextAttempt has passed.
        if (!Enabled) return;
        try
        {
            var state = Current();
            if (state != null && !state.busy && !state.pending.Exists(entry => entry.awaitingReceipt)
                && !string.IsNullOrEmpty(state.cycleArchive))
            {
                ResumeCycle(state);
                return;
            }
            if (state != null && !state.busy && state.pending.Count > 0 && Time.unscaledTime >= state.nextAttempt)
                FlushOne(state);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收益入账] 原记录保留待核对：" + e.Message);
        }
    }

    /// <summary>
    /// Confirms that account, zone, save, net manager, connection and resume token still match the
    /// values captured when the flush began. In FlushOne each await is followed by this check, so
    /// no result is applied to a different session.
    /// </summary>
    static bool Owns(Journal state, SavePlayer save, TorsaVia.NetManager manager, string resume)
    {
        return Enabled && state.account == TorsaVia.NetSession.AccountId && state.zone == TorsaVia.NetSession.ServerId
            && save == CurrentSave() && manager == TorsaVia.NetManager.Instance && manager != null && manager.Connected
            && TorsaVia.NetSession.ResumeToken == resume;
    }

    /// <summary>
    /// Picks the awaiting-receipt entry first, then the head entry. When the head is a battle
    /// entry, the first battle entry without review whose retryAt has passed is used instead.
    /// Example: at time 12 with [A retryAt 15, B retryAt 0], B is sent, whereas a non-battle head
    /// blocks the queue.
    /// </summary>
    static async Task FlushOne(Journal state)
    {
        if (state.busy || state.pending.Count == 0) return;
        // Failed 图腾 state can block the FIFO queue; skip it every 1s while newer battle rewards may finalize using the snapshot.
        state.nextAttempt = Time.unscaledTime + 1f;
        Entry entry = state.pending.Find(x => x.awaitingReceipt);
        if (entry == null)
        {
            entry = state.pending[0];
            if (entry.src == "battle")
                entry = state.pending.FirstOrDefault(x => x.src == "battle" && string.IsNullOrEmpty(x.review)
                    && Time.unscaledTime >= x.retryAt);
        }
        if (entry == null || !string.IsNullOrEmpty(entry.review) || Time.unscaledTime < entry.retryAt) return;
        var save = CurrentSave();
        var manager = TorsaVia.NetManager.Instance;
        string resume = TorsaVia.NetSession.ResumeToken;
        if (!Owns(state, save, manager, resume)) return;
        // A claimed-but-awaiting-receipt 图腾 must pass the client's local single-ID quota before it may enter its required "receipt" ordering.
        if (entry.awaitingReceipt && !manager.Client.CanRetryTimedOutRequest(58)) return;
        // Battle entries let the next flush start after 0.25 s and others after 10 s; an attempt
        // that stops early keeps this entry back for 10 s.
        state.busy = true;
        int archiveLease = 0;
        state.nextAttempt = Time.unscaledTime + (entry.src == "battle" ? 0.25f : 10f);
        entry.retryAt = Time.unscaledTime + 10f;
        try
        {
            Persist(state);
            // Room proofs are first swapped for the canonical source id; a missing or malformed id
            // returns, and the room proof is tried again later.
            if (entry.resolveRoom > 0)
            {
                var source = await manager.RequestAsync(58, new SourceQueryDto { roomId = entry.resolveRoom }, 8000);
                if (!Owns(state, save, manager, resume) || source == null || source.code != 0) return;
                string sourceId = (string)JObject.Parse(source.data)["goldSourceId"];
                if (!Guid.TryParseExact(sourceId, "N", out _)) return;
                entry.proofIds = new[] { "income-battle-native-" + sourceId };
                // reqId is recomputed because the proof changed, and a matching entry already in
                // the queue makes this one redundant.
                entry.reqId = Identity(state.account, state.zone, entry.src, entry.proofIds);
                entry.resolveRoom = 0;
                foreach (var old in state.pending)
                {
                    if (!ReferenceEquals(old, entry) && old.reqId == entry.reqId)
                    {
                        // A manual retry may have uploaded the canonical result before this temporary recovery request returned.
                        state.pending.Remove(entry); Persist(state); state.nextAttempt = 0; return;
                    }
                }
                Persist(state);
            }
            // Writes the entry's progress snapshot back into the save and uploads it once before
            // claiming.
            if (entry.needsCheckpoint)
            {
                RestoreProgress(entry, save);
                // Reusing the tested cloud codec keeps a checkpoint upload failure from creating an unowned receipt lifecycle.
                if (!await TorsaVia.CloudSaveManager.PushVerifiedIncomeCheckpointAsync() || !Owns(state, save, manager, resume))
                {
                    // Respect in-flight cloud-save ownership/generation handling instead of bypassing it with this journal marker.
                    entry.retryAt = Time.unscaledTime + (TorsaVia.CloudSaveManager.UploadInFlight ? 0.25f : 10f);
                    state.nextAttempt = entry.retryAt;
                    return;
                }
                entry.needsCheckpoint = false;
                Persist(state);
            }
            // Receipt ownership must finish before a newer-item save can supersede this durable checkpoint end token.
            archiveLease = TorsaVia.CloudSaveManager.TryBeginIncomeReceiptCheckpoint();
            // A zero lease means none was granted, so the entry retries after 0.25 s. A nonzero
            // lease is ended in finally, followed by a checkpoint push if the session still
            // matches.
            if (archiveLease == 0)
            {
                entry.retryAt = Time.unscaledTime + 0.25f;
                state.nextAttempt = entry.retryAt;
                return;
            }
            var request = new ClaimRequestDto { reqId = entry.reqId, items = new[] { new ClaimItemDto
            {
                src = entry.src, gold = entry.gold, legend = 0, proofIds = entry.proofIds, acceptCanonical = entry.acceptCanonical,
                nativeFacts = entry.nativeFacts, nativeRented = entry.nativeRented, nativeVersion = entry.nativeVersion,
                nativeSummary = entry.nativeSummary, nativeSignature = entry.nativeSignature,
                nativeOpening = entry.nativeOpening, nativeGroup = entry.nativeGroup, nativeDungeon = entry.nativeDungeon
            } } };
            // Durably mark the exact request before NetClient's timeout may retain its single reqId and byte-identical key.
            SetAwaitingReceipt(state, entry, true);
            var response = await manager.RequestAsync(58, request, 8000);
            if (!Owns(state, save, manager, resume) || response == null) return;
            // Response code 1301 clears the awaiting flag but keeps the entry pending.
            if (response.code == 1301)
            {
                SetAwaitingReceipt(state, entry, false);
                return;
            }
            // Any other nonzero code leaves the entry awaiting its receipt, so it is retried
            // first.
            if (response.code != 0) return;
            var receipt = VerifiedIncomeReceipt.Parse(entry, JObject.Parse(response.data));
            // If the receipt cannot be applied, the entry stays in the queue.
            if (!receipt.TryApply(save)) return;
            // A lapsed timeout must still journal/upload exactly one claimed 图腾 instead of leaving a received receipt process-only.
            SaveManager.SaveLocalCheckpoint();
            state.pending.Remove(entry);
            Persist(state);
            state.nextAttempt = 0;
            TorsaVia.CloudSaveManager.MarkDirtyAndPushSoon();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收益入账] 原请求保留待同步：" + e.Message);
        }
        finally
        {
            state.busy = false;
            if (archiveLease != 0)
            {
                TorsaVia.CloudSaveManager.EndOperationCheckpoint(archiveLease);
                if (Owns(state, save, manager, resume)) TorsaVia.CloudSaveManager.PushCheckpointNow();
            }
        }
    }

    /// <summary>
    /// Setting the same value again is a no-op. If the write fails, the in-memory flag is rolled
    /// back and the exception propagates.
    /// </summary>
    static void SetAwaitingReceipt(Journal state, Entry entry, bool awaiting)
    {
        if (entry.awaitingReceipt == awaiting)
            return;
        entry.awaitingReceipt = awaiting;
        try { Persist(state); }
        catch { entry.awaitingReceipt = !awaiting; throw; }
    }
}

internal static class VerifiedIncomeJournalStore
{
    /// <summary>
    /// A missing file yields an empty journal. A wrong version, owner or any invalid entry throws,
    /// so the file is never replaced by a fresh journal.
    /// </summary>
    internal static VerifiedIncomeClient.Journal Load(string path, long account, int zone)
    {
        var state = !File.Exists(path) ? new VerifiedIncomeClient.Journal { account = account, zone = zone } : JsonConvert.DeserializeObject<VerifiedIncomeClient.Journal>(File.ReadAllText(path));
        if (state == null || state.version != 3 || state.account != account || state.zone != zone || state.pending == null)
            throw new InvalidDataException("待入账收益记录需要核对，未覆盖原记录");
        foreach (var entry in state.pending)
        {
            if (entry == null || entry.gold < 0 || (entry.gold == 0 && entry.acceptCanonical != 1)
                || entry.proofIds == null || entry.proofIds.Length == 0
                || Identity(state.account, state.zone, entry.src, entry.proofIds) != entry.reqId)
                throw new InvalidDataException("待入账收益凭据需要核对，未覆盖原记录");
        }
        return state;
    }

    /// <summary>
    /// Writes a temp file, flushes it to disk, then replaces or moves it over the target, so the
    /// target is swapped for a fully written file rather than written in place.
    /// </summary>
    internal static void Persist(string path, VerifiedIncomeClient.Journal state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + ".tmp";
        byte[] bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(state));
        using (var file = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            file.Write(bytes, 0, bytes.Length);
            file.Flush(true);
        }
        if (File.Exists(path)) File.Replace(temp, path, null);
        else File.Move(temp, path);
    }

    /// <summary>
    /// Requires 1 to 100 proofs, each non-empty, at most 100 characters, unique and prefixed
    /// "income-&lt;src&gt;-"; for source battle that prefix is "income-battle-". The result is
    /// "ir-" plus 32 lowercase hex characters taken from the first 16 hash bytes.
    /// </summary>
    internal static string Identity(long account, int zone, string source, string[] proofs)
    {
        if (string.IsNullOrEmpty(source) || proofs == null || proofs.Length == 0 || proofs.Length > 100)
            throw new ArgumentException("缺少收益来源");
        string[] sorted = ((string[])proofs.Clone());
        // Sorting makes ["b","a"] and ["a","b"] give the same id.
        Array.Sort(sorted, StringComparer.Ordinal);
        var unique = new HashSet<string>(StringComparer.Ordinal);
        foreach (var id in sorted)
        {
            if (string.IsNullOrEmpty(id) || id.Length > 100 || !unique.Add(id) || !id.StartsWith("income-" + source + "-", StringComparison.Ordinal))
                throw new ArgumentException("收益来源凭据不一致");
        }
        using (var sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { account, zone, src = source, proofIds = sorted })));
            var builder = new StringBuilder("ir-");
            for (int i = 0; i < 16; i++) builder.Append(hash[i].ToString("x2"));
            return builder.ToString();
        }
    }
}
