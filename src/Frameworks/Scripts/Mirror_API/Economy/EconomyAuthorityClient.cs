/*
 * Keeps the local save's gold in line with economy snapshots from the server. Update watches
 * readiness, the account, server and save identity, and the active scene id, and queues queries
 * that start at least two seconds apart. Snapshots from Query, SaveReceipt and Push all go through
 * Apply, which uses TryGold to compute the new purse, writes a local checkpoint and raises
 * Changed. Requests carry the gold value read when they were sent, so a reply can keep spending
 * made in the meantime and a stale reply can be refused. A corrected receipt is held briefly so
 * that the matching push which follows is skipped.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TorsaVia
{
    [Serializable]
    public sealed class EconomyAuthoritySnapshot
    {
        /// <summary>
        /// Apply and TryGold treat a zero mode as no authority; gold is used only when goldAuth is
        /// set and gold is present and within 0 to int.MaxValue.
        /// </summary>
        public int mode;
        public bool goldAuth, corrected;
        public long? gold;
        /// <summary>
        /// Shown to the player only on corrected snapshots, and not again while it matches the last
        /// reason shown.
        /// </summary>
        public string reason;
    }
    [Serializable]
    public sealed class EconomyAuthorityEnvelope
    {
        public EconomyAuthoritySnapshot authority;
        /// <summary>
        /// Push copies this outer reason into the snapshot when the snapshot's own reason is empty.
        /// </summary>
        public string reason;
    }

    // Active while a server is selected. Holding the player reference detects a swapped save object.
    public sealed class EconomyAuthorityClient : MonoBehaviour
    {
        /// <summary>
        /// Apply sets this from every snapshot it sees, even a rejected one; Update resets it when
        /// Ready fails or the identity changes.
        /// </summary>
        public static bool GoldAuthoritative { get; private set; }
        private static EconomyAuthorityClient instance;
        public static event Action Changed;
        /// <summary>
        /// This is the identity Update last saw; a mismatch with the session or the current save
        /// object clears the cached state and forces a new query.
        /// </summary>
        private long account; private int zone; private SavePlayer player;
        /// <summary>
        /// querying blocks overlapping Query calls, again marks a pending request, and nextQuery is
        /// the earliest real time at which Update may start one.
        /// </summary>
        private bool querying, again; private float nextQuery;
        private string lastReason, lastMap;
        /// <summary>
        /// The last corrected receipt and its arrival time; Push drops a push that matches it
        /// within five seconds.
        /// </summary>
        private EconomyAuthoritySnapshot pairedReceipt; private float pairedAt;

        [Serializable]
        private sealed class SaleReceipt
        {
            public long fee;
            public int feeCurrency;
            public long? balanceAfter;
        }

        /// <summary>
        /// Only a positive fee in currency 0 changes gold. With authority, for example sentGold
        /// 1000, local gold now 950 and balanceAfter 800, the delta is min(0, -50) = -50 and gold
        /// becomes 750. Without authority the fee is subtracted from local gold and clamped at
        /// zero. A null receipt or a negative fee returns before the closing query request.
        /// </summary>
        public static void MarketSale(string json, int sentGold)
        {
            if (!Ready) return;
            var receipt = JsonConvert.DeserializeObject<SaleReceipt>(json);
            if (receipt == null || receipt.fee < 0L) return;

            var save = SaveManager.GetSavePlayer();
            if (receipt.feeCurrency == 0 && receipt.fee > 0L)
            {
                if (GoldAuthoritative && receipt.balanceAfter is long authoritative &&
                    authoritative >= 0L && authoritative <= int.MaxValue)
                {
                    // The receipt belongs to the server balance sent in the request. If local gold has dropped
                    // since then, keep that spending on top of the server balance and clamp at zero.
                    var concurrentDelta = Math.Min(0L, (long)save.gold - sentGold);
                    save.gold = (int)Math.Max(0L, authoritative + concurrentDelta);
                }
                else save.gold = (int)Math.Max(0L, save.gold - receipt.fee);
                Changed?.Invoke();
            }
            RequestQuery();
        }
        public static void PersistMarketSale() { if (Ready) SaveManager.Save(); }
        /// <summary>
        /// The most recently awoken component becomes the instance that the static entry points
        /// use, and every scene load queues a query.
        /// </summary>
        private void Awake() { instance = this; SceneManager.sceneLoaded += SceneLoaded; }
        /// <summary>
        /// Clears instance only when it still points here, so a newer component stays registered.
        /// </summary>
        private void OnDestroy() { SceneManager.sceneLoaded -= SceneLoaded; if (instance == this) instance = null; }
        private void SceneLoaded(Scene s, LoadSceneMode m) { RequestQuery(); }
        /// <summary>
        /// Most entry points do nothing unless the game is online, the save belongs to this
        /// account, a server is chosen, the connection is up and not reconnecting, and a save
        /// exists.
        /// </summary>
        internal static bool Ready => SaveManager.OnlineMode && SaveManager.SaveBelongsToCurrentAccount() &&
            NetSession.ServerId > 0 && NetManager.Instance != null &&
            NetManager.Instance.Connected && !NetManager.Instance.IsReconnecting &&
            SaveManager.GetSavePlayer() != null;

        private void Update()
        {
            // Zeroing account and player makes the identity check below fire once Ready holds
            // again, so every reconnect resets state and queues a query.
            if (!Ready) { account = 0L; player = null; GoldAuthoritative = false; return; }
            var save = SaveManager.GetSavePlayer();
            if (account != NetSession.AccountId || zone != NetSession.ServerId || player != save)
            { account = NetSession.AccountId; zone = NetSession.ServerId; player = save;
              lastReason = null; pairedReceipt = null; GoldAuthoritative = false; again = true; nextQuery = 0f; }
            var game = GameManager.GetInstance();
            var map = game == null ? null : game.activeGameSceneId;
            // A change of active scene id queues a fresh query; an empty id leaves lastMap as it
            // was.
            if (!string.IsNullOrEmpty(map) && map != lastMap)
            { lastMap = map; again = true; }
            // again is cleared before the call; a Query that defers because of unsynced changes
            // sets it back.
            if (again && !querying && Time.realtimeSinceStartup >= nextQuery)
            { again = false; _ = Query(false); }
        }
        public static void RequestQuery() { if (instance != null) instance.again = true; }
        /// <summary>
        /// Starts the sync form at once, bypassing again and the two-second spacing, though Query
        /// still refuses while another query is running.
        /// </summary>
        public static void Resume() { if (instance != null) _ = instance.Query(true); }
        private async System.Threading.Tasks.Task Query(bool sync)
        {
            if (!Ready || querying) return;
            // nextQuery moves two seconds ahead even when the query is then deferred, which spaces
            // out the retries.
            querying = true; nextQuery = Time.realtimeSinceStartup + 2f;
            // Account, server, save and gold are captured before the await so that Current can
            // drop a reply meant for another session or save, and Apply can compare against the
            // sent gold.
            long owner = NetSession.AccountId; int server = NetSession.ServerId;
            var save = SaveManager.GetSavePlayer(); int sent = save.gold;
            try
            {
                // While local changes are still unsynced, defer the query and try again later.
                if (CloudSaveManager.LocalHasUnsyncedChanges) { again = true; return; }
                // The sync form sends the captured gold; the other form sends an empty object.
                var rsp = await NetManager.Instance.RequestAsync(sync ? 96 : 95, sync ? (object)new ValueBox<int>(sent) : new object(), 8000);
                // A null reply or a nonzero code is ignored and queues no retry by itself; the
                // finally block always clears querying.
                if (rsp != null && rsp.code == 0 && Current(owner, server, save))
                    Apply(JsonConvert.DeserializeObject<EconomyAuthoritySnapshot>(rsp.data), save, sent);
            }
            catch (Exception e) { Debug.LogWarning($"[金币对账] {e.Message}"); }
            finally { querying = false; }
        }
        private static bool Current(long owner, int server, SavePlayer save) =>
            Ready && owner == NetSession.AccountId && server == NetSession.ServerId && save == SaveManager.GetSavePlayer();

        // Every accepted mutation response/push is a complete authority state.
        public static void SaveReceipt(string data, int sentGold)
        {
            // Passing sentGold lets Apply keep concurrent spending and refuse a stale purse. A
            // missing authority passes null, which clears GoldAuthoritative and changes no gold.
            if (!Ready || string.IsNullOrEmpty(data)) return;
            try
            {
                var env = JsonConvert.DeserializeObject<EconomyAuthorityEnvelope>(data);
                Apply(env?.authority, SaveManager.GetSavePlayer(), sentGold);
                if (instance != null && env != null && env.authority?.corrected == true)
                { instance.pairedReceipt = env.authority; instance.pairedAt = Time.realtimeSinceStartup; }
            }
            catch (Exception e) { Debug.LogWarning($"[金币回执] {e.Message}"); }
        }
        /// <summary>
        /// Pushes carry no sent gold, so TryGold adds no concurrent delta and Apply skips the
        /// stale-purse check.
        /// </summary>
        public static void Push(string data)
        {
            if (!Ready) return;
            try
            {
                var env = JsonConvert.DeserializeObject<EconomyAuthorityEnvelope>(data);
                if (env?.authority != null)
                {
                    var paired = instance == null ? null : instance.pairedReceipt;
                    // A push with the same gold and mode as a corrected receipt seen within five
                    // seconds counts as its echo: it is dropped and the pairing is used up, so the
                    // reason tip is not shown twice.
                    if (paired != null && Time.realtimeSinceStartup - instance.pairedAt < 5f
                        && paired.gold == env.authority.gold && paired.mode == env.authority.mode)
                    { instance.pairedReceipt = null; return; }
                    if (string.IsNullOrEmpty(env.authority.reason)) env.authority.reason = env.reason;
                    Apply(env.authority, SaveManager.GetSavePlayer());
                }
            }
            catch (Exception e) { Debug.LogWarning($"[金币推送] {e.Message}"); }
        }
        // Pure money policy.
        internal static bool TryGold(EconomyAuthoritySnapshot x, int current, int? sent, out int value)
        {
            // Returns false and leaves value at current unless the snapshot qualifies. When sent
            // is given, any drop in local gold since the send is subtracted: gold 500, current 480
            // and sent 520 give a delta of -40 and a value of 460. A rise is ignored, and the
            // result is clamped at zero.
            value = current;
            if (x == null || x.mode == 0 || !x.goldAuth || x.gold is not long gold ||
                gold < 0L || gold > int.MaxValue) return false;
            var concurrentDelta = sent is int sentValue ? Math.Min(0L, (long)current - sentValue) : 0L;
            value = (int)Math.Max(0L, gold + concurrentDelta); return true;
        }
        private static void Apply(EconomyAuthoritySnapshot x, SavePlayer save, int? sent = null)
        {
            // This updates before the null and range checks, so it tracks every snapshot even when
            // no gold is written.
            GoldAuthoritative = x != null && x.mode != 0 && x.goldAuth && x.gold.HasValue;
            if (save == null || !TryGold(x, save.gold, sent, out var gold)) return;
            // A stale response cannot overwrite a purse that changed since the request was sent.
            if (sent is int expected && !x.corrected && save.gold != expected)
            { RequestQuery(); return; }
            // Reached only when the purse still equals the sent gold or the snapshot is corrected.
            // Otherwise a fresh query is requested instead. The checkpoint and Changed fire only
            // when the value actually moves.
            bool chg=save.gold != gold; save.gold = gold;
            // Only a local checkpoint here; no cloud write.
            if (chg) { SaveManager.SaveLocalCheckpoint(); Changed?.Invoke(); }
            // lastReason is cleared when the account, server or save changes, so the same reason
            // can show again after a switch.
            if (x.corrected && !string.IsNullOrEmpty(x.reason) && instance != null && instance.lastReason != x.reason)
                { instance.lastReason = x.reason; HotfixBridge.Tip(x.reason); }
        }
    }
}
