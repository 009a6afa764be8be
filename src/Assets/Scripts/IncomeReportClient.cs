/*
 * Queues gold and legend income into a journal kept per account and zone, saves it to disk on
 * every change, and sends it in batches as request op 58. Report adds a pending entry and sets a
 * flush time. Update starts FlushRoutine when that time passes, or when enough entries pile up
 * while no request is in flight. Pausing or quitting saves the journal and starts a send at once.
 * FlushRoutine merges pending entries into one active request with a fixed id, saves it, and tries
 * to send it twice; the static _busy flag keeps a second routine from starting while one runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorsaVia;

/// <summary>
/// 客户端收入累积与节流上报（0.6s 延迟或满 10 条即刷，金币≥5万/传说≥2万立即刷）。
/// 协议：op58。失败时保留同一请求，待下次重发。
/// </summary>
public class IncomeReportClient : MonoBehaviour
{
    const int OpIncomeReport = 58;

    static IncomeReportClient _inst;
    /// <summary>
    /// Returns the cached instance, then one found in the scene, and otherwise builds a GameObject
    /// that survives scene loads; Awake also records the instance, so the component added by that
    /// constructor is cached either way.
    /// </summary>
    public static IncomeReportClient GetInstance()
    {
        if (_inst != null) return _inst;
        _inst = UnityEngine.Object.FindObjectOfType<IncomeReportClient>();
        if (_inst != null) return _inst;
        var go = new GameObject("IncomeReportClient", new Type[] { typeof(IncomeReportClient) });
        UnityEngine.Object.DontDestroyOnLoad(go);
        return _inst = go.GetComponent<IncomeReportClient>();
    }
    void Awake() { _inst = this; }

    void OnDestroy()
    {
        // Only the registered instance resets the shared state. Clearing the static _busy flag
        // lets a later instance start sending if this object's routine stops before reaching its
        // finally block.
        if (_inst == this)
        {
            _inst = null;
            _busy = false;
        }
    }

    /// <summary>
    /// Cache keyed "account-zone". Once a journal is loaded or created, this in-memory object is
    /// used and the file is not read again.
    /// </summary>
    static readonly Dictionary<string, Journal> Journals = new Dictionary<string, Journal>();

    void OnApplicationPause(bool paused)
    {
        if (paused) FlushNow();
    }

    void OnApplicationQuit()
    {
        FlushNow();
    }

    /// <summary>
    /// Checks only items with positive gold. The first granted row with the same src must report
    /// and grant exactly the item's gold. For example, gold 300 granted as 250 returns false.
    /// Legend amounts and the rejected rows are not examined, and a missing reply body throws.
    /// </summary>
    static bool GoldFullyAuthorized(Req request, string data)
    {
        var auth = JsonUtility.FromJson<Authorization>(data);
        if (auth == null) throw new System.IO.InvalidDataException("收入授权回执缺失");
        foreach (var item in request.items)
        {
            if (item.gold <= 0) continue;
            Grant row = null;
            if (auth.granted != null)
                foreach (var grant in auth.granted)
                    if (grant.src == item.src) { row = grant; break; }
            if (row == null || row.reportedGold != item.gold || row.grantedGold != item.gold) return false;
        }
        return true;
    }

    static string JournalPath(long account, int zone)
    {
        // For account 123 and zone 4, this gives persistentDataPath/income-reports/123-4.json.
        return System.IO.Path.Combine(Application.persistentDataPath, "income-reports", account + "-" + zone + ".json");
    }

    static void Persist(Journal state)
    {
        // hasActive is set just before serializing, so the saved flag always matches the active
        // field.
        state.hasActive = state.active != null;
        var path = JournalPath(state.account, state.zone);
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        // Writes to a .tmp file and flushes it to disk before swapping it in, so an interrupted
        // write leaves the previous journal file in place.
        var temp = path + ".tmp";
        var bytes = new System.Text.UTF8Encoding(false).GetBytes(JsonUtility.ToJson(state));
        using (var stream = new System.IO.FileStream(temp, System.IO.FileMode.Create,
            System.IO.FileAccess.Write, System.IO.FileShare.None))
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush(true);
        }
        if (System.IO.File.Exists(path)) System.IO.File.Replace(temp, path, null);
        else System.IO.File.Move(temp, path);
    }

    static Journal Current()
    {
        // Returns null when offline, when the save belongs to another account, or when either id
        // is not positive; callers treat null as "nothing to do".
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount())
            return null;
        long account = NetSession.AccountId;
        int zone = NetSession.ServerId;
        if (account <= 0 || zone <= 0)
            return null;
        var key = account + "-" + zone;
        Journal state;
        if (Journals.TryGetValue(key, out state))
            return state;

        var path = JournalPath(account, zone);
        if (System.IO.File.Exists(path))
        {
            state = JsonUtility.FromJson<Journal>(System.IO.File.ReadAllText(path));
            // Drops the placeholder object that JsonUtility restores when no request was active.
            if (state != null && !state.hasActive) state.active = null;
            // An unreadable or mismatched file throws without caching anything. Because of this,
            // Persist never overwrites the file, and every later call fails the same way and gets
            // logged.
            if (state == null || state.version != 2 || state.account != account || state.zone != zone ||
                state.pending == null ||
                (state.hasActive && (state.active == null || string.IsNullOrEmpty(state.active.reqId) ||
                                     state.active.items == null)))
                throw new System.IO.InvalidDataException("收入待确认记录需要核对，未覆盖原记录");
        }
        else
        {
            state = new Journal { account = account, zone = zone };
        }
        Journals.Add(key, state);
        return state;
    }

    // 异步完成时存档/账号/区服都可能已经变化，只有日志仍属于当前账号和区服时才可写入。
    static bool Owns(Journal state)
    {
        // Compares against the live session ids, so a routine started before an account or zone
        // switch stops at its next check without touching the journal.
        return state != null && SaveManager.OnlineMode &&
               SaveManager.SaveBelongsToCurrentAccount() &&
               state.account == NetSession.AccountId &&
               state.zone == NetSession.ServerId;
    }

    void FlushNow()
    {
        try
        {
            var state = Current();
            if (state == null) return;
            Persist(state);
            // Saves the journal even when nothing is due, and ignores flushAt so a pause or quit
            // sends at once.
            if (!_busy && (state.active != null || state.pending.Count > 0))
                StartCoroutine(FlushRoutine(state));
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收入上报] 待确认记录保留：" + e.Message);
        }
    }
    public const string SrcBattle = "battle";
    public const string SrcTask = "task";
    public const string SrcBounty = "bounty";
    public const string SrcStory = "story";
    public const string SrcDecompose = "decompose";
    public const string SrcGarvimex = "garvimex";
    public const string SrcEvent = "event";

    [Serializable]
    private sealed class Pending
    {
        /// <summary>
        /// One raw Report call. The battle id is captured at report time, not at send time.
        /// </summary>
        public string src;
        public long gold;
        public long legend;
        public string note;
        public string battleId;
    }

    [Serializable]
    private sealed class Grant
    {
        public string src;
        public long reportedGold;
        public long grantedGold;
    }

    [Serializable]
    private sealed class Authorization
    {
        public Grant[] granted;
        public Grant[] rejected;
    }

    [Serializable]
    private sealed class Journal
    {
        public long account;
        public int zone;
        public int version = 2;
        public Req active;
        public List<Pending> pending = new List<Pending>();
        /// <summary>
        /// Holds requests whose reply did not grant the full gold; this class only appends to it
        /// and never resends them.
        /// </summary>
        public List<Req> review = new List<Req>();
        // JsonUtility 不能把 object 字段写成 null。hasActive=false 时 active 视为 null。
        public bool hasActive;
        /// <summary>
        /// Not saved, so a journal reloaded from disk starts at 0 and its pending entries are due
        /// on the first Update.
        /// </summary>
        [NonSerialized] public float flushAt;
    }
    /// <summary>
    /// MaxBatch forces an early send only while no request is active.
    /// </summary>
    const int MaxBatch = 10;
    const float FlushDelay = 0.6f;
    const long ImmediateGold = 50000;
    const long ImmediateLegend = 20000;
    const int TimeoutMs = 12000;

    static bool _busy;

    [Serializable]
    public class Item
    {
        public string src;
        public long gold;
        public long legend;
        public string note;
        public List<string> battleIds;
    }

    [Serializable]
    public class Req
    {
        public string reqId;
        public List<Item> items;
        // 请求协议版本。
        public int incomeProtocol = 1;
    }

    /// <summary>
    /// 在持久化日志里排队一笔收入；金额巨大或节流到期时下一次 Update 送出。
    /// src 取上方常量。
    /// </summary>
    public static void Report(string src, long gold, long legend, string note = null)
    {
        // Calls where both amounts are not positive are ignored. A negative amount is stored as 0,
        // so gold 100 with legend -5 queues gold 100 and legend 0.
        if (string.IsNullOrEmpty(src) || (gold <= 0 && legend <= 0)) return;
        try
        {
            var inst = GetInstance();
            if (inst == null) return;
            var state = Current();
            if (state == null) return;
            state.pending.Add(new Pending
            {
                src = src,
                gold = Math.Max(0, gold),
                legend = Math.Max(0, legend),
                note = note,
                battleId = src == SrcBattle ? ServerBattleDropClient.BattleId : null,
            });
            // The entry reaches disk before any send can be scheduled.
            Persist(state);
            // The timer is armed only if it is not already set, so a stream of reports cannot keep
            // pushing the send back. A report at 3.0 sets 3.6, and a report at 3.4 keeps 3.6. A
            // large single amount sets 0, which is due at once.
            if (state.flushAt <= 0) state.flushAt = Time.unscaledTime + FlushDelay;
            if (gold >= ImmediateGold || legend >= ImmediateLegend)
                state.flushAt = 0;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收入上报] 待确认记录未能保存：" + e.Message);
        }
    }

    void Update()
    {
        if (_busy) return;
        try
        {
            var state = Current();
            if (state == null || (state.active == null && state.pending.Count == 0)) return;
            // While a request is active, only the timer triggers a send, because new pending
            // entries are not merged until that request clears.
            if (Time.unscaledTime >= state.flushAt || (state.active == null && state.pending.Count >= MaxBatch))
                StartCoroutine(FlushRoutine(state));
        }
        catch (Exception e)
        {
            Debug.LogWarning("[收入上报] 待确认记录需要核对：" + e.Message);
        }
    }

    static void PrepareBatch(Journal state)
    {
        // An unanswered request is reused unchanged, and pending entries wait behind it.
        if (state.active != null) return;
        // Merges entries by src in first-seen order, keeping the first note and each distinct
        // battle id. For example, battle 100 (b1), task 50, battle 30 (b1) becomes battle 130
        // [b1], task 50.
        var byKey = new Dictionary<string, Item>(StringComparer.Ordinal);
        var order = new List<string>();
        foreach (var pending in state.pending)
        {
            Item item;
            if (!byKey.TryGetValue(pending.src, out item))
            {
                item = new Item { src = pending.src, note = pending.note };
                byKey.Add(pending.src, item);
                order.Add(pending.src);
            }
            // checked makes an overflowing sum throw before any active request is set, so pending
            // stays intact.
            item.gold = checked(item.gold + pending.gold);
            item.legend = checked(item.legend + pending.legend);
            if (!string.IsNullOrEmpty(pending.battleId))
            {
                if (item.battleIds == null) item.battleIds = new List<string>();
                if (!item.battleIds.Contains(pending.battleId)) item.battleIds.Add(pending.battleId);
            }
        }
        var items = new List<Item>();
        foreach (var src in order) items.Add(byKey[src]);
        // 一份请求身份只对应一份不可变金额，重发时逐字复用。
        state.active = new Req { reqId = "ir-" + Guid.NewGuid().ToString("N"), items = items };
        state.pending.Clear();
    }

    System.Collections.IEnumerator FlushRoutine(Journal state)
    {
        _busy = true;
        // 投递期间推迟下一次触发。
        state.flushAt = Time.unscaledTime + 10f;
        try
        {
            // If the journal no longer belongs to the session, the routine exits and leaves the
            // journal untouched in the cache.
            if (!Owns(state)) yield break;
            PrepareBatch(state);
            // An empty merge is cleared instead of sent.
            if (state.active.items.Count == 0)
            {
                state.active = null;
                Persist(state);
                yield break;
            }
            // The request id and amounts are saved before sending, so a restart resends the
            // identical request.
            Persist(state);

            var request = state.active;
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                if (!Owns(state)) yield break;
                System.Threading.Tasks.Task<NetMsg> task = null;
                // A throw here is logged and counted as a failed attempt.
                try { task = NetManager.Instance.RequestAsync(OpIncomeReport, request, TimeoutMs); }
                catch (Exception e) { Debug.LogWarning("[收入上报] 请求保留：" + e.Message); }

                if (task != null)
                {
                    while (!task.IsCompleted) yield return null;
                    // Success needs a completed task, a non-null reply and code 0. Any other code,
                    // a fault or a timeout counts as a failed attempt.
                    bool sent = task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion
                                && task.Result != null && task.Result.code == 0;
                    if (sent)
                    {
                        // An exception from parsing the grant reply propagates out of the routine
                        // with active still set, so the request is retried later.
                        if (!GoldFullyAuthorized(request, task.Result.data))
                        {
                            if (state.review == null) state.review = new List<Req>();
                            // 授权不完整时原请求移入待核对列表，不再作为可重投的 active；
                            // 后续收入进入新请求。
                            state.review.Add(request);
                            state.active = null;
                            Persist(state);
                            state.flushAt = Time.unscaledTime + FlushDelay;
                            Debug.LogWarning("[收入上报] 金币授权不完整，原请求已保留待核对：" + request.reqId);
                            yield break;
                        }
                        state.active = null;
                        Persist(state);
                        state.flushAt = Time.unscaledTime + FlushDelay;
                        Debug.Log("[收入上报] 已上报 reqId=" + request.reqId);
                        yield break;
                    }
                }
                // Waits 1.2 real seconds only between the two attempts.
                if (attempt == 1 && Owns(state))
                    yield return new WaitForSecondsRealtime(1.2f);
                task = null;
            }

            // 结果未知：不合并下一批，不改金额；等待 10 秒后重发同一 request。
            state.flushAt = Time.unscaledTime + 10f;
            Debug.LogWarning("[收入上报] 结果待确认，已保留同一请求号：" + request.reqId);
        }
        finally
        {
            // Runs on every exit path, including yield break and exceptions, so the next Update or
            // FlushNow can start again.
            _busy = false;
        }
    }
}
