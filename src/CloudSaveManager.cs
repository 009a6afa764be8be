/*
 * Keeps the player's in-memory save in step with the server: it pulls the save once after login
 * and pushes it back through throttled auto-saves, explicit checkpoints and a blocking flush
 * before quit. Most uploads share the static _pushing slot. Each async path captures the session
 * generation, account and zone before awaiting and compares them again afterwards, so it drops
 * results once the session has moved on. A dirty-revision counter lets a finished push clear
 * _dirty only when no edit arrived while it waited. A separate mail-checkpoint path caches a
 * SHA-256 of the serialized JSON together with a 64-character server hash, so an unchanged
 * snapshot can reuse that server hash; it works only while an operation lease from
 * TryBeginIncomeReceiptCheckpoint is held, and EndOperationCheckpoint releases it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TorsaVia
{
/// <summary>
/// All state here is static and process-wide, so ResetSessionState is what separates one logged-in
/// player from the next when the app keeps running.
/// </summary>
public static class CloudSaveManager
{
    /// <summary>
    /// Set by MarkDirtyAndPushSoon; cleared after a successful server response for the captured
    /// revision, or by TryAutoPushAsync when the game is offline.
    /// </summary>
    static bool _dirty;
    /// <summary>
    /// Set when TryAutoPushAsync returns because combat defers it; TryFlushDeferredCombatSave
    /// consumes the flag and retries once battle is over.
    /// </summary>
    static bool _deferredForBattle;
    /// <summary>
    /// Set by PushCheckpointOnPause; while true, DeferCombatAutosave returns false so the pause
    /// checkpoint is sent even during battle; cleared when an auto-push takes the slot.
    /// </summary>
    static bool _pauseCheckpointPending;
    /// <summary>
    /// Single upload slot shared by auto-push, the verified-income push and operation leases;
    /// FlushBeforeQuitSync and TryAutoPushAsync return without sending while it is set.
    /// </summary>
    static bool _pushing;
    // A superseded push must not clear a newer dirty marker created while it waited for the server.
    static long _dirtyRevision;
    /// <summary>
    /// Nonzero means a checkpoint was requested for this dirty revision, which lets
    /// TryAutoPushAsync skip the 15-second minimum interval.
    /// </summary>
    static long _immediateRevision;
    /// <summary>
    /// Incremented only by ResetSessionState; work captured under an older value is discarded when
    /// it resumes.
    /// </summary>
    static int _sessionGeneration;

    // Mail accepts only a checkpoint from the current account/server/generation and exact loaded-save
    // instance. Every mail callback below is additionally guarded by exact object + reference identity.
    static string mailCheckpointInputHash, mailCheckpointServerHash, preparedMailJson;
    static string committedMailHash; // financial archive accepted in the already verified response
    /// <summary>
    /// preparedMailStamp records the operation stamp that produced preparedMailJson;
    /// verifiedMailReceiptStamp is set only after VerifyCommittedMailBase passes all of its checks.
    /// </summary>
    static long preparedMailStamp, verifiedMailReceiptStamp;
    /// <summary>
    /// Owner, zone and generation of the cached input/server hash pair; the pair is reused only
    /// while all three still match the live session.
    /// </summary>
    static long mailCheckpointOwner;
    static int mailCheckpointZone;
    static int mailCheckpointGeneration;
    internal static int MailCheckpointReuses, MailCheckpointChanged; // runtime probe only
    /// <summary>
    /// Generation that last took _pushing; a finally block releases the slot only when this still
    /// equals its own generation.
    /// </summary>
    static int _pushingGeneration;
    /// <summary>
    /// True after a server code that IsExplicitSaveRejection accepts, which hides _dirty from
    /// LocalHasUnsyncedChanges until a later push succeeds.
    /// </summary>
    static bool _lastPushRejected;
    /// <summary>
    /// Financial archive accepted by the server for the current account/zone/generation.
    /// </summary>
    internal static string LastConfirmedArchiveHash { get; private set; }
    // server reported last write was zip-compatible; reset on every pull
    static bool _serverZipOk;

    // ---- 云存档体 ----
    const double MinPushIntervalSec = 15.0;  // auto-save throttling: at least 15 s
    /// <summary>
    /// With _dirty false, a push still goes out once more than 45 s have passed since the last
    /// success; the MinValue start makes the first check always exceed it.
    /// </summary>
    const double AutoPushIdleSec = 45.0;     // push anyway once this long has passed
    /// <summary>
    /// operationSequence only increases; operationLease holds the current lease number or 0.
    /// </summary>
    static int operationSequence, operationLease; // nonzero only when this operation owns _pushing
    internal static int LoadedMailBaseAccepted, LoadedMailBaseRejected; // Hotfix probe only, exact current account/zone
    static DateTime _lastPushUtc = DateTime.MinValue;
    /// <summary>
    /// Moved 15 s ahead whenever an auto-push starts and reset to MinValue on success, so only
    /// failed or pending attempts hold later calls back.
    /// </summary>
    static DateTime _nextAutoPushAttemptUtc = DateTime.MinValue;

    // Commit the snapshot only after it matches the prepared checkpoint JSON exactly.
    [UnityEngine.Scripting.Preserve]
    public static bool TryBeginCommittedMailReceipt(Action apply)
    {
        // Requires the live operation stamp to equal the stamp that prepared the JSON, a loaded
        // save, and a synchronization context so the awaited verification resumes there. Returns
        // true once verification has started; apply runs later whether verification passed or
        // failed.
        long stamp = MailReceiptOperationStamp;
        var original = SaveManager.GetSavePlayer();
        if (stamp == 0 || preparedMailStamp != stamp || preparedMailJson == null || original == null || System.Threading.SynchronizationContext.Current == null) return false;
        SavePlayer snapshot;
        try { snapshot = SaveManager.CaptureMailLocalSnapshot(original); }
        catch { return false; }
        // Taking preparedMailJson and nulling it makes it single-use: a second call under the same
        // stamp fails the null check. The captured revision voids verification if an edit lands
        // during serialization.
        string expected = preparedMailJson; preparedMailJson = null; long revision = _dirtyRevision;
        verifiedMailReceiptStamp = 0; committedMailHash = null; VerifyCommittedMailBase(snapshot, original, stamp, revision, expected, apply);
        return true;
    }
    // Force serialization off Unity's main thread, then only finalize if every local owner still same.
    static async void VerifyCommittedMailBase(SavePlayer snapshot, SavePlayer original, long stamp,
        long revision, string expected, Action apply)
    {
        bool same = false;
        // Serialization or comparison exceptions leave same false, so the receipt stays
        // unverified.
        try { same = await Task.Run(() => CloudSaveSerializer.SerializePreparedSave(snapshot) == expected); } catch { }
        GameManager gm = GameManager.GetInstance();
        // verifiedMailReceiptStamp is set only when the JSON matched and the stamp, save instance,
        // dirty revision, pause state and game minutes are unchanged; apply is invoked either way
        // and relies on the stamp checks in SetCommittedMailReceipt and TakeCommittedMailReceipt.
        if (same && stamp == MailReceiptOperationStamp && original == SaveManager.GetSavePlayer()
            && revision == _dirtyRevision && gm != null && gm.isPause
            && original.gamePastMinutes == snapshot.gamePastMinutes) verifiedMailReceiptStamp = stamp;
        apply();
    }

    [UnityEngine.Scripting.Preserve]
    public static void SetCommittedMailReceipt(string response)
    {
        // Ignores the response unless verification succeeded for the current operation stamp;
        // JObject.Parse is not wrapped here, so a malformed response throws to the caller.
        if (verifiedMailReceiptStamp != MailReceiptOperationStamp || verifiedMailReceiptStamp == 0) return;
        string archive = (string)JObject.Parse(response)["mailCommit"]?["archiveHash"];
        // Only a 64-character archive hash, the length of a hex SHA-256, is kept.
        if (archive != null && archive.Length == 64) committedMailHash = archive;
    }
    internal static string TakeCommittedMailReceipt()
    {
        // One-shot: both fields are cleared on every call, so a second Take returns null.
        string hash = verifiedMailReceiptStamp == MailReceiptOperationStamp ? committedMailHash : null;
        committedMailHash = null; verifiedMailReceiptStamp = 0; return hash;
    }
    internal static string MailReceiptSnapshotHash(SavePlayer snapshot)
    {
        // Uses the same prepared-save serialization and hash that TakeUnchangedMailCheckpoint
        // compares against.
        return MailSnapshotHash(CloudSaveSerializer.SerializePreparedSave(snapshot));
    }
    internal static long MailReceiptDirtyRevision { get { return _dirtyRevision; } }
    internal static void RememberCommittedMailSnapshot(string input, string server, long stamp,
        SavePlayer original, long revision, int minutes)
    {
        // Records the pair only for the current operation and the same loaded save instance, then
        // counts it as a successful push.
        if (server == null || input == null || stamp == 0 || stamp != MailReceiptOperationStamp
            || original != SaveManager.GetSavePlayer()) return;
        mailCheckpointInputHash = input; mailCheckpointServerHash = server;
        mailCheckpointOwner = NetSession.AccountId; mailCheckpointZone = NetSession.ServerId;
        mailCheckpointGeneration = _sessionGeneration;
        LastConfirmedArchiveHash = server;
        _lastPushUtc = DateTime.UtcNow; _lastPushRejected = false;
        // Example: revision 7 captured, a later MarkDirtyAndPushSoon made it 8, so _dirty stays
        // true; a change in gamePastMinutes also keeps it.
        if (revision == _dirtyRevision && original.gamePastMinutes == minutes)
        { _dirty = false; _immediateRevision = 0; }
    }
    static string MailSnapshotHash(string json)
    {
        // BitConverter gives uppercase "AB-CD" pairs; removing the dashes leaves 64 hex characters
        // for the 32-byte digest.
        using (var sha = System.Security.Cryptography.SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(json))).Replace("-", "");
    }
    static void RememberMailCheckpoint(string json, string receipt, long owner, int zone, int generation)
    {
        // Clearing first means a missing or short hash, or a parse failure caught below, leaves no
        // stale pair behind.
        mailCheckpointServerHash = null; mailCheckpointInputHash = null;
        try
        {
            string archive = (string)JObject.Parse(receipt)["marketCheckpointHash"];
            if (archive == null || archive.Length != 64) return;
            mailCheckpointInputHash = MailSnapshotHash(json);
            mailCheckpointServerHash = archive; mailCheckpointOwner = owner; mailCheckpointZone = zone; mailCheckpointGeneration = generation;
        }
        catch { }
    }
    [UnityEngine.Scripting.Preserve]
    public static string TakeUnchangedMailCheckpoint(string json)
    {
        // The pair is taken and cleared before any check, so it can be used at most once whatever
        // the outcome.
        string input = mailCheckpointInputHash, server = mailCheckpointServerHash;
        mailCheckpointServerHash = null; mailCheckpointInputHash = null;
        // Also requires a held operation lease, online mode and a save owned by the current
        // account.
        if (input == null || server == null || server.Length != 64 || json == null || operationLease == 0
            || mailCheckpointGeneration != _sessionGeneration || mailCheckpointOwner != NetSession.AccountId
            || mailCheckpointZone != NetSession.ServerId || !SaveManager.OnlineMode
            || !SaveManager.SaveBelongsToCurrentAccount()) return null;
        if (input != MailSnapshotHash(json)) { MailCheckpointChanged++; return null; }
        MailCheckpointReuses++; return server;
    }

    /// <summary>Capture only this same save's missing rare instances immediately before an attachment.</summary>
    [UnityEngine.Scripting.Preserve]
    public static System.Collections.Generic.Dictionary<string, ItemInstance> CaptureMissingMailEquipment()
    {
        // Returns null outside a leased operation, when offline, or when the save belongs to
        // another account.
        SavePlayer save = SaveManager.GetSavePlayer(); if (MailReceiptOperationStamp == 0 || save == null || !SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount()) return null;
        var rows = new System.Collections.Generic.Dictionary<string, ItemInstance>();
        void Add(System.Collections.Generic.IList<ItemInstance> items, string path)
        {
            if (items == null) return;
            for (int i = 0; i < items.Count; i++)
            {
                ItemInstance item = items[i];
                if (item != null && string.IsNullOrEmpty(item.instanceId))
                {
                    int type = (int)item.itemType;
                    // Relies on enum ordering: both inclusive ranges, HumanWeapon through
                    // HumanJewelry and TankMain through TankEngine, count as equipment; other
                    // types are skipped.
                    if ((type >= (int)ItemType.HumanWeapon && type <= (int)ItemType.HumanJewelry)
                        || (type >= (int)ItemType.TankMain && type <= (int)ItemType.TankEngine))
                        rows[path + "[" + i + "]"] = item;
                }
            }
        }
        Add(save.items, "/items"); Add(save.warehouseList, "/warehouseList");
        if (save.actors != null) for (int i = 0; i < save.actors.Count; i++)
        { if (save.actors[i] != null) Add(save.actors[i].equiped, "/actors[" + i + "]/equiped"); }
        if (save.tanks != null) for (int i = 0; i < save.tanks.Count; i++)
        { TankStat tank = save.tanks[i]; if (tank == null) continue; string t = "/tanks[" + i + "]/";
          Add(tank.items, t + "items"); Add(tank.ammos, t + "ammos"); Add(tank.holes, t + "holes");
          Add(tank.computer, t + "computer"); Add(tank.engine, t + "engine"); }
        return rows;
    }

    // Mail checkpoint preparation only; the result is handed to the caller, not uploaded here.
    [UnityEngine.Scripting.Preserve]
    public static bool TryPrepareMailCheckpoint(Action captureEquipment, Action<string[]> ready, Action<string> failed)
    {
        // The result arrives later through ready or failed only when this returns true; any failed
        // precondition or exception returns false and calls neither.
        SavePlayer original = SaveManager.GetSavePlayer(); long stamp = MailReceiptOperationStamp;
        if (stamp == 0 || original == null || !SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() || System.Threading.SynchronizationContext.Current == null) return false;
        SavePlayer snapshot;
        try
        {
            // Normalization and duplicate-id repair change the live save before the snapshot is
            // taken, so the snapshot holds the repaired data.
            ActorStrengthRules.NormalizeSave(original);
            ItemInstanceIdNormalizer.RepairDuplicateInstanceIds(original);
            captureEquipment(); snapshot = SaveManager.CaptureMailLocalSnapshot(original);
        }
        catch { return false; }
        // Identity alone is insufficient: the new market hash must match this in-flight JSON exactly;
        // generation+account+zone also fence a process-static hash handle across rapid re-login.
        string input = mailCheckpointInputHash, server = mailCheckpointServerHash;
        // The pair counts only when it was produced under this generation, account and zone; it is
        // consumed on the next line whether or not it matched.
        bool matched = input != null && server != null && server.Length == 64
            && mailCheckpointGeneration == _sessionGeneration && mailCheckpointOwner == NetSession.AccountId && mailCheckpointZone == NetSession.ServerId;
        mailCheckpointServerHash = null; mailCheckpointInputHash = null;
        int generation = _sessionGeneration; long account = NetSession.AccountId; int zone = NetSession.ServerId;
        PrepareMailCheckpoint(snapshot, original, stamp, generation, account, zone,
            matched ? input : null, matched ? server : null, ready, failed);
        return true;
    }
    static async void PrepareMailCheckpoint(SavePlayer snapshot, SavePlayer original, long stamp,
        int generation, long owner, int zone, string input, string server, Action<string[]> ready, Action<string> failed)
    {
        // Serialize on the pool; an unchanged snapshot reuses the known server hash instead of
        // compressing and signing again.
        string[] result;
        // Result layout: [0] JSON, [1] reused server hash or null, [2] compressed data and [3]
        // signature (both null on reuse), [4] gold, [5] first actor level or 0, numbers in
        // invariant culture.
        try { result = await Task.Run<string[]>(delegate()
            { string json = CloudSaveSerializer.SerializePreparedSave(snapshot);
              string reused = input != null && input == MailSnapshotHash(json) ? server : null;
              return reused != null
                 ? new[]{ json, reused, null, null,
                     snapshot.gold.ToString(System.Globalization.CultureInfo.InvariantCulture),
                     (snapshot.actors != null && snapshot.actors.Count > 0 ? snapshot.actors[0].level : 0)
                        .ToString(System.Globalization.CultureInfo.InvariantCulture) }
                 : new[]{ json, null, SaveCodec.Compress(json), SaveSigner.Sign(json),
                     snapshot.gold.ToString(System.Globalization.CultureInfo.InvariantCulture),
                     (snapshot.actors != null && snapshot.actors.Count > 0 ? snapshot.actors[0].level : 0)
                        .ToString(System.Globalization.CultureInfo.InvariantCulture) }; }); }
        catch (Exception e) { failed("存档准备失败：" + e.Message); return; }
        // After the await the stamp, session, save instance and ownership are checked again; on
        // any change the prepared JSON is not stored.
        if (stamp != MailReceiptOperationStamp || generation != _sessionGeneration || owner != NetSession.AccountId
            || zone != NetSession.ServerId || original != SaveManager.GetSavePlayer()
            || !SaveManager.SaveBelongsToCurrentAccount()) { failed("登录状态已变化，请重新同步存档"); return; }
        if (result[1] != null) MailCheckpointReuses++; else if (input != null) MailCheckpointChanged++;
        // Storing the JSON with its stamp is what TryBeginCommittedMailReceipt later requires.
        preparedMailJson = result[0]; preparedMailStamp = stamp; ready(result);
    }

    /// <summary>最近一次落库失败的原因；成功上传后清空。</summary>
    public static string LastUploadError { get; private set; }

    /// <summary>When true, a save upload is queued, running, or waiting on a server reply.</summary>
    internal static bool UploadInFlight => _pushing;

    /// <summary>True while Unity RAM holds edits that still need acceptance by the server.</summary>
    public static bool LocalHasUnsyncedChanges => _dirty && !_lastPushRejected;

    /// <summary>
    /// Clear uploader memory when the logical player changes without restarting the Unity app.
    /// </summary>
    public static void ResetSessionState()
    {
        // Bumping the generation invalidates in-flight work. _pushing and operationLease are not
        // touched: an older push releases its slot in its own finally block.
        EquipmentGrantClient.ResetFinancialSession(); VerifiedIncomeClient.ResetConnection();
        _sessionGeneration++; committedMailHash = null; preparedMailJson = null;
        preparedMailStamp = verifiedMailReceiptStamp = 0; LastConfirmedArchiveHash = null;
        mailCheckpointServerHash = null; mailCheckpointInputHash = null;
        _dirty = false; _dirtyRevision = 0; _pauseCheckpointPending = false; _deferredForBattle = false;
        _immediateRevision = 0; _lastPushRejected = false; _lastPushUtc = DateTime.MinValue;
        _nextAutoPushAttemptUtc = DateTime.MinValue; LastUploadError = null; _serverZipOk = false;
    }

    /// <summary>
    /// Only these two codes set _lastPushRejected; other failure codes leave it false.
    /// </summary>
    internal static bool IsExplicitSaveRejection(int code) => code == 1301 || code == 1102;

    // Nonzero only while the current generation's operation lease owns the upload slot.
    internal static long MailReceiptOperationStamp { get {
        // Packs the generation into the high 32 bits and the lease into the low 32, e.g.
        // generation 3 with lease 5 gives 12884901893. The result is 0 when no lease is held, the
        // slot is free, or it was taken under an older generation.
        return operationLease != 0 && _pushing && _pushingGeneration == _sessionGeneration
            ? ((long)_sessionGeneration << 32) | (uint)operationLease : 0;
    } }

    [UnityEngine.Scripting.Preserve]
    public static int TryBeginOperationCheckpoint()
        => VerifiedIncomeClient.HasUnconfirmedReceipt ? 0 : TryBeginIncomeReceiptCheckpoint();

    // A second grant before this checkpoint is durable would allow two server successes from one A.
    internal static int TryBeginIncomeReceiptCheckpoint()
    {
        // Returns 0 while the slot is busy or a financial grant is pending; otherwise it takes the
        // slot and returns a fresh lease, which is also the caller's handle for
        // EndOperationCheckpoint.
        if (_pushing || EquipmentGrantClient.HasPendingFinancialGrant) return 0;
        _pushing = true; _pushingGeneration = _sessionGeneration; operationLease = ++operationSequence; return operationLease;
    }

    [UnityEngine.Scripting.Preserve]
    public static void EndOperationCheckpoint(int lease)
    {
        // A zero or outdated lease is ignored, so an earlier holder cannot release a later lease.
        if (lease == 0 || lease != operationLease) return;
        operationLease = 0; _pushing = false;
        // Prepared and verified mail state is dropped with the lease so the next operation cannot
        // use it.
        committedMailHash = null; preparedMailJson = null; preparedMailStamp = verifiedMailReceiptStamp = 0;
    }

    public static string SerializeSave(SavePlayer sp) => CloudSaveSerializer.SerializeSave(sp);

    public static SavePlayer DeserializeSave(string json) => CloudSaveSerializer.DeserializeSave(json);

    public static string SerializeTeamSnapshot(SavePlayer sp) => CloudSaveSerializer.SerializeTeamSnapshot(sp);

    /// <summary>
    /// Plain holder for the team-related lists and name maps of a save.
    /// </summary>
    public class TeamSnapshotSubset
    {
        public System.Collections.Generic.List<ActorStat> actors;
        public System.Collections.Generic.List<TankStat> tanks;
        public System.Collections.Generic.Dictionary<string, string> nameDic;
        public System.Collections.Generic.Dictionary<string, string> actorSkinDic;
    }
    /// <summary>
    /// Ok false carries a failure Message; Ok true with Exists false means the account has no cloud
    /// save yet.
    /// </summary>
    public class PullResult
    {
        public bool Ok;
        public bool Exists;
        public SavePlayer SavePlayer;
        public string Message;
    }

    [Serializable]
    private sealed class LoadedMailBaseProof
    {
        public int mailCheckpointProtocol;
        public string mailCheckpointHash;
    }

    // ---- 拉取（登录后一次）----
    public static async Task<PullResult> PullAsync()
    {
        var mgr = NetManager.Instance;
        if (mgr == null || !mgr.Connected)
            return new PullResult { Ok = false, Message = "未连接服务器" };

        int generation = _sessionGeneration;
        long account = NetSession.AccountId;
        int zone = NetSession.ServerId;
        // The checkpoint is acceptable only for the exact account/zone that returned it.
        mailCheckpointServerHash = null; mailCheckpointInputHash = null;
        _serverZipOk = false;
        NetMsg resp;
        try
        {
            // Asks for compressed data; the reply's own zip flag decides whether to decompress.
            var req = new LoadArchiveReq { zip = 1 };
            resp = await mgr.RequestAsync((int)proto.loadArchive, req, 8000);
        }
        catch (Exception e)
        { return new PullResult { Ok = false, Message = "拉取异常：" + e.Message }; }
        // Every await in this method is followed by a session check; a changed session yields a
        // failure result and leaves state untouched.
        if (!IsCurrentSession(generation, mgr, account, zone))
            return new PullResult { Ok = false, Message = "登录会话已变化，请重新同步存档" };
        if (resp.code != 0)
        {
            Debug.Log("[Cloud] Pull 失败 code=" + resp.code + " msg=" + resp.msg);
            return new PullResult { Ok = false, Message = resp.msg};
        }

        var rep = UnityEngine.JsonUtility.FromJson<LoadArchiveResult>(resp.data);
        if (rep == null)
            return new PullResult { Ok = false, Message = "服务器返回数据异常" };
        // Feature policy belongs to the loaded account, zone and logical generation.
        VerifiedIncomeClient.Configure(rep.goldIncomeProtocol, account, zone);
        // _serverZipOk is later passed to CloudSavePayload by auto-push and the quit flush.
        _serverZipOk = rep.zip == 1;   // remember for later saves
        if (!rep.exists || string.IsNullOrEmpty(rep.data))
        {
            Debug.Log("[Cloud] Pull OK: 无云存档（新账号，进入取名流程）");
            return new PullResult { Ok = true, Exists = false };
        }

        string json = rep.data;
        if (rep.zip == 1)
        {
            string text;
            string detail;
            bool ok = SaveCodec.TryDecompress(rep.data, out text, out detail);
            if (!ok)
            {
                return new PullResult { Ok = false, Message = "存档解压失败：" + detail };
            }

            json = text;
        }
        try
        {
            string deliveredJson = json;
            // NetSession values equal the captured account and zone here, because the session
            // check just passed and there is no await in between.
            json = VerifiedIncomeClient.RecoverCycleArchive(json, NetSession.AccountId, NetSession.ServerId);
            var sp = DeserializeSave(json);
            // The loaded base is accepted only with a well-formed server proof and a matching
            // snapshot, computed off the Unity main thread.
            string loadedMailHash = null;
            string serverMailHash = null;
            try
            {
                // The proof is read from the raw response data, not from the decompressed save
                // JSON.
                var proof = UnityEngine.JsonUtility.FromJson<LoadedMailBaseProof>(resp.data);
                // Accepted only for protocol 1 and exactly 64 hex digits.
                if (proof != null && proof.mailCheckpointProtocol == 1 && proof.mailCheckpointHash != null
                    && proof.mailCheckpointHash.Length == 64 && proof.mailCheckpointHash.All(Uri.IsHexDigit))
                {
                    serverMailHash = proof.mailCheckpointHash;
                    SavePlayer loadedClone = sp;
                    // Matching and hashing run on the thread pool; a null match leaves
                    // loadedMailHash null and the base rejected.
                    loadedMailHash = await Task.Run<string>(delegate()
                    {
                        string match = CloudSaveSerializer.MatchLoadedMailBase(loadedClone, deliveredJson);
                        return match == null ? null : MailSnapshotHash(match); });
                }
            }
            catch { }
            if (!IsCurrentSession(generation, mgr, account, zone))
                return new PullResult { Ok = false, Message = "登录会话已变化，请重新同步存档" };
            if (loadedMailHash != null)
            {
                mailCheckpointInputHash = loadedMailHash; mailCheckpointServerHash = serverMailHash;
                mailCheckpointOwner = account; mailCheckpointZone = zone; mailCheckpointGeneration = generation;
                LoadedMailBaseAccepted++;
            }
            else LoadedMailBaseRejected++;
            Debug.Log("[MailLoadedBase] accepted=" + (loadedMailHash != null) + " serverProof=" + (serverMailHash != null));
            // Only zone 1 loads this extra data; it is awaited, so the session is checked once
            // more.
            if (zone == 1) await EquipmentDevourOnline.LoadAsync(sp);
            if (!IsCurrentSession(generation, mgr, account, zone))
                return new PullResult { Ok = false, Message = "登录会话已变化，请重新同步存档" };
            return new PullResult { Ok = true, Exists = true, SavePlayer = sp };
        }
        catch (Exception e)
        { return new PullResult { Ok = false, Message = "存档解析失败（可能版本不符）：" + e.Message }; }
    }

    /// <summary>Explicitly save the already-verified income archive. Never a general auto-save.</summary>
    internal static Task<bool> PushConfirmedArchiveAsync()
        => PushVerifiedIncomeCheckpointAsync();

    public static async Task<bool> PushVerifiedIncomeCheckpointAsync()
    {
        // Returns false without sending while the slot is busy or any financial grant or income
        // receipt is unconfirmed.
        if (_pushing || EquipmentGrantClient.HasPendingFinancialGrant || VerifiedIncomeClient.HasUnconfirmedReceipt) return false;
        var mgr = NetManager.Instance;
        SavePlayer save = SaveManager.GetSavePlayer();
        if (!VerifiedIncomeClient.Enabled || !SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount()
            || save == null || mgr == null || !mgr.Connected || NetSession.ServerId <= 0) return false;
        int generation = _sessionGeneration; long owner = NetSession.AccountId; int zone = NetSession.ServerId;
        // The revision is captured before serializing, so an edit made during the request keeps
        // _dirty set.
        long capturedRevision = _dirtyRevision; _pushing = true; _pushingGeneration = generation;
        try
        {
            RuntimeTuning.ClampSaveToMaxLevel(save);
            PositionSync.Apply(save);
            string data = SerializeSave(save);
            int gold = save.gold;
            var payload = new CloudSavePayload(data, gold,
                save.actors != null && save.actors.Count > 0 ? save.actors[0].level : 0, false);
            NetMsg resp = await mgr.RequestAsync((int)proto.saveArchive, payload.CreateRequest(owner), 8000);
            // A response that arrives after a session or save change, or that carries a nonzero
            // code, returns false and records nothing.
            if (!IsCurrentSession(generation, mgr, owner, zone)
                || save != SaveManager.GetSavePlayer() || !SaveManager.SaveBelongsToCurrentAccount()
                || resp == null || resp.code != 0) return false;
            LastConfirmedArchiveHash = (string)JObject.Parse(resp.data)["marketCheckpointHash"];
            RememberMailCheckpoint(data, resp.data, owner, zone, generation);
            EquipmentIdAdopter.Apply(resp.data);
            EconomyAuthorityClient.SaveReceipt(resp.data, gold);
            // The local checkpoint is written only after the server accepted this exact
            // serialization.
            SaveManager.SaveLocalCheckpoint();
            _lastPushUtc = DateTime.UtcNow; _lastPushRejected = false;
            if (capturedRevision == _dirtyRevision) { _dirty = false; _immediateRevision = 0; }
            return true;
        }
        finally
        {
            // Release the slot only if no newer generation has taken it.
            if (_pushingGeneration == generation) _pushing = false;
        }
    }

    /// <summary>Persist consumed equipment choices without absorbing newer autosave '_dirty'.</summary>
    internal static async Task<string> SaveEquipmentDevourCheckpointAsync(SavePlayer save, NetManager manager)
    {
        // Requires a held operation lease but does not take _pushing and never touches _dirty or
        // the push timers.
        if (VerifiedIncomeClient.HasUnconfirmedReceipt || operationLease == 0 || manager == null || !manager.Connected
            || save != SaveManager.GetSavePlayer() || !SaveManager.SaveBelongsToCurrentAccount()) return null;
        int generation = _sessionGeneration; long account = NetSession.AccountId; int zone = NetSession.ServerId;
        PositionSync.Apply(save); string json = SerializeSave(save); int gold = save.gold;
        var payload = new CloudSavePayload(json, gold, save.actors != null && save.actors.Count > 0 ? save.actors[0].level : 0, false);
        NetMsg response = await manager.RequestAsync((int)proto.saveArchive, payload.CreateRequest(account), 8000);
        if (!IsCurrentSession(generation, manager, account, zone) || save != SaveManager.GetSavePlayer() || response == null || response.code != 0) return null;
        string archive = (string)JObject.Parse(response.data)["marketCheckpointHash"];
        RememberMailCheckpoint(json, response.data, account, zone, generation);
        EquipmentIdAdopter.Apply(response.data); EconomyAuthorityClient.SaveReceipt(response.data, gold);
        // Returns only a 64-character hash; otherwise null, even when the server accepted the
        // save.
        return archive != null && archive.Length == 64 ? archive : null;
    }

    /// <summary>读档/建档/改名/收礼/装备变动/局内基地改动后调用，自动推向服务器（防抖）。</summary>
    public static void MarkDirtyAndPushSoon()
    {
        _dirty = true;
        // Each edit gets a new revision, which is how a finished push tells whether newer edits
        // exist.
        _dirtyRevision++;
        _ = TryAutoPushAsync();
    }

    public static void PushCheckpointNow() => PushCheckpoint(false);

    public static void PushCheckpointOnPause() => PushCheckpoint(true);

    private static void PushCheckpoint(bool pausing)
    {
        // Without unsaved changes, or when offline, no checkpoint is requested.
        if (!SaveManager.OnlineMode || !_dirty)
            return;

        // Requesting this revision lets TryAutoPushAsync skip the 15-second minimum interval.
        _immediateRevision = _dirtyRevision;
        if (pausing) _pauseCheckpointPending = true;
        _ = TryAutoPushAsync();
    }

    /// <summary>
    /// Auto-saves wait while a battle is running, unless a pause checkpoint is pending.
    /// </summary>
    internal static bool DeferCombatAutosave()
    {
        // A pending pause checkpoint overrides battle deferral.
        if (_pauseCheckpointPending) return false;
        if (HotfixBridge.IsInBattle()) return true;
        GameManager manager = GameManager.GetInstance();
        return manager != null && manager.BattleSceneBusy();
    }

    internal static void TryFlushDeferredCombatSave()
    {
        // Runs only when a push was deferred for battle, the slot is free, online with a server,
        // and battle no longer defers.
        if (!_deferredForBattle || _pushing || !SaveManager.OnlineMode || NetSession.ServerId <= 0
            || DeferCombatAutosave()) return;
        _deferredForBattle = false;
        if (!_dirty) return;
        // Marked immediate so the deferred push is not held back by the minimum interval.
        _immediateRevision = _dirtyRevision;
        _ = TryAutoPushAsync();
    }

    public static void FlushBeforeQuitSync(int timeoutMs = 2500)
    {
        if (!SaveManager.OnlineMode)
            return;

        // Never clear _dirty until this exact serialized checkpoint has a positive server response.
        if (_pushing || EquipmentGrantClient.HasPendingFinancialGrant || VerifiedIncomeClient.HasUnconfirmedReceipt) return;
        try
        {
            var sp = SaveManager.GetSavePlayer();
            if (sp == null)
                return;

            if (!_dirty)
                return;

            RuntimeTuning.ClampSaveToMaxLevel(sp);
            PositionSync.Apply(sp);
            var mgr = NetManager.Instance;
            if (mgr == null || !mgr.Connected || NetSession.ServerId <= 0)
                return;

            int generation = _sessionGeneration;
            long accountId = NetSession.AccountId;
            int serverId = NetSession.ServerId;
            string json = SerializeSave(sp);
            int gold = sp.gold;
            int level = sp.actors != null && sp.actors.Count > 0 ? sp.actors[0].level : 0;
            // Level is 0 when there are no actors, the same rule as the other push paths.
            var payload = new CloudSavePayload(json, gold, level, _serverZipOk);
            // 主线程在这里阻塞等待：请求放到线程池上发、回包由收包线程直接交付，否则投递到主线程的回调要等到退出后才执行
            mgr.Client.MainThreadWaiting = true;
            // Task.Run keeps the request's continuations off the blocked main thread; the same
            // timeout bounds both the request and the wait.
            var requestTask = Task.Run(() => mgr.RequestAsync((int)proto.saveArchive, payload.CreateRequest(accountId), timeoutMs));
            bool answered;
            try { answered = requestTask.Wait(timeoutMs); }
            finally { mgr.Client.MainThreadWaiting = false; }
            if (!answered)
            {
                Debug.LogWarning("[CloudSave] 退出前同步上传超时（" + timeoutMs + "ms）⇒ 本次退出可能丢掉最后一次增量（邮件金币以服务端云档为准）");
                return;
            }

            if (!IsCurrentSession(generation, mgr, accountId, serverId))
            {
                Debug.LogWarning("[CloudSave] 退出前同步上传：会话已变化 ⇒ 不改本地状态");
                return;
            }

            NetMsg resp = null;
            try { resp = requestTask.Result; }
            catch { }
            if (resp != null && resp.code == 0)
            {
                EquipmentIdAdopter.Apply(resp.data);
                EconomyAuthorityClient.SaveReceipt(resp.data, gold);
                // Success also records the server receipt and push time, like the auto-push path.
                _dirty = false;
                _lastPushUtc = DateTime.UtcNow;
                _lastPushRejected = false;
                Debug.Log($"[CloudSave] 退出前已把存档同步落库（金币={gold}）");
            }
            else
            {
                Debug.LogWarning("[CloudSave] 退出前同步上传失败：" + (resp == null ? "无回包" : resp.code + " " + resp.msg));
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[CloudSave] 退出前同步上传异常（不影响退出）：" + e.Message);
        }
    }

    private static bool IsCurrentSession(int generation, NetManager mgr, long accountId, int serverId)
    {
        // Also compares the NetManager instance, so a reconnect that replaced the manager counts
        // as a new session.
        return generation == _sessionGeneration && mgr == NetManager.Instance
            && accountId == NetSession.AccountId && serverId == NetSession.ServerId;
    }

    public static async Task TryAutoPushAsync()
    {
        // Financial grants and income handle verified responses themselves. Return before
        // taking the shared '_pushing' slot.
        if (_pushing || EquipmentGrantClient.HasPendingFinancialGrant
            || VerifiedIncomeClient.HasUnconfirmedReceipt)
            return;

        var mgr = NetManager.Instance;
        if (!SaveManager.OnlineMode)
        {
            // Offline mode discards pending changes and immediate requests rather than queueing
            // them.
            _dirty = false;
            _immediateRevision = 0;
            return;
        }
        if (NetSession.ServerId <= 0 || mgr == null || !mgr.Connected) return;
        // Battle defers the push and flags it for TryFlushDeferredCombatSave.
        if (DeferCombatAutosave()) { _deferredForBattle = true; return; }
        DateTime now = DateTime.UtcNow;
        // After a failed attempt this blocks even immediate requests until 15 s have passed.
        if (now < _nextAutoPushAttemptUtc) return; // throttle after a recent attempt
        double elapsedSec = (now - _lastPushUtc).TotalSeconds;
        bool shouldPush = _dirty || elapsedSec > AutoPushIdleSec;
        if (!shouldPush) return;
        // Example: last success 10 s ago and _dirty set, with no immediate request, returns here;
        // PushCheckpointNow sets _immediateRevision so it proceeds.
        if (elapsedSec < MinPushIntervalSec && _immediateRevision == 0) return;

        var sp = SaveManager.GetSavePlayer();
        if (sp == null) return;

        RuntimeTuning.ClampSaveToMaxLevel(sp);
        PositionSync.Apply(sp);
        int generation = _sessionGeneration;
        long accountId = NetSession.AccountId;
        int serverId = NetSession.ServerId;
        long revision = _dirtyRevision;
        // Immediate and pause requests count as served once the slot is taken; requests arriving
        // during the push set them again.
        _immediateRevision = 0;
        _pauseCheckpointPending = false;
        _pushing = true; _pushingGeneration = generation;
        _nextAutoPushAttemptUtc = now.AddSeconds(MinPushIntervalSec);
        try
        {
            string json;
            try { json = SerializeSave(sp); }
            catch (Exception e) { Debug.LogWarning("[CloudSave] 存档序列化失败：" + e.Message); _dirty = true; return; }
            int gold = sp.gold;
            int level = sp.actors != null && sp.actors.Count > 0 ? sp.actors[0].level : 0;
            var payload = new CloudSavePayload(json, gold, level, _serverZipOk);
            payload.LogCompression();

            NetMsg resp;
            try
            { resp = await mgr.RequestAsync((int)proto.saveArchive, payload.CreateRequest(accountId), 8000); }
            catch (Exception e)
            {
                if (IsCurrentSession(generation, mgr, accountId, serverId))
                    Debug.LogWarning("[CloudSave] 上传异常：" + e.Message);
                // Transport failures return without marking a rejection; the finally decides
                // whether to retry.
                return;
            }
            if (!IsCurrentSession(generation, mgr, accountId, serverId))
                return;
            if (resp.code == 0)
            {
                LastUploadError = null;
                _nextAutoPushAttemptUtc = DateTime.MinValue;
                // Example: push sent revision 4 while edits raised _dirtyRevision to 6, so _dirty
                // stays true for a later push.
                _dirty = (revision != _dirtyRevision);
                // An immediate request made for a newer revision during the push survives so the
                // finally can follow it up.
                if (_immediateRevision <= revision) _immediateRevision = 0;
                _lastPushUtc = DateTime.UtcNow;
                _lastPushRejected = false;
                EquipmentIdAdopter.Apply(resp.data);
                EconomyAuthorityClient.SaveReceipt(resp.data, gold);
                RememberMailCheckpoint(json, resp.data, accountId, serverId, generation);
            }
            else
            {
                Debug.LogWarning("[CloudSave] 上传失败：" + resp.msg);
                LastUploadError = "进度尚未保存：" + resp.msg;
                HotfixBridge.Tip("进度尚未保存，请稍后重试");
                // Only explicit rejection codes hide the unsaved state; other failures keep
                // LocalHasUnsyncedChanges true.
                _lastPushRejected = IsExplicitSaveRejection(resp.code);
            }
        }
        finally
        {
            // An older push may finish after a relogin has started a newer generation; only the
            // owner of the slot releases it and schedules a follow-up push.
            if (_pushing && generation == _pushingGeneration)
            {
                _pushing = false;
                // Clears immediate marks the finished push already covered, so they cannot cause
                // an endless loop of follow-ups.
                if (generation == _sessionGeneration && _immediateRevision <= revision)
                    _immediateRevision = 0;   // stale queued marks from superseded results cannot spin
                if (_dirty)
                {
                    // A follow-up starts only for a newer immediate request or when the generation
                    // changed during the push; plain dirty edits wait for the next trigger.
                    if (_immediateRevision > 0 || generation != _sessionGeneration)
                        _ = TryAutoPushAsync();
                }
            }
        }
    }

}
}
