/*
 * Watches the player save for changes and pushes it to the cloud, exchanges chat messages with the
 * server, asks the server to grant equipment, and writes server-sent instance IDs back into the
 * save. AutoSaveController.Tick builds a text fingerprint of the save, compares it with the last
 * one it stored, and asks CloudSaveManager to push soon at most once per 15-second window. The
 * quit and pause hooks save locally before flushing to the cloud. EquipmentGrantClient sends each
 * grant request from a coroutine on one scene component and returns ItemInstance objects that
 * carry instanceIds; GrantTankEquipment puts these into a tank's slot arrays. Shop, autosell and
 * atm grants are tied to the session and save that were current when sent, and their results are
 * dropped if that has changed.
 */
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using TorsaVia;

public static class AutoSaveController
{
    private const double TickMinIntervalSec = 15.0;
    /// <summary>
    /// The fingerprint from the last tick that requested a push; it starts empty, so the first
    /// fingerprint of a real save will differ from it.
    /// </summary>
    private static string _lastFingerprint = "";
    /// <summary>
    /// Starts at MinValue, so the first detected change is never held back by the 15-second window.
    /// </summary>
    private static DateTime _lastChangeUtc = DateTime.MinValue;
    /// <summary>
    /// Meant to be called repeatedly. It does nothing unless the game is online, a server is
    /// selected and the save belongs to the current account.
    /// </summary>
    public static void Tick()
    {
        if (!SaveManager.OnlineMode) return;
        if (NetSession.ServerId <= 0) return;
        if (SaveManager.OnlineMode && !SaveManager.SaveBelongsToCurrentAccount())
            return;
        SavePlayer sp = SaveManager.GetSavePlayer();
        if (sp == null) return;
        // Position is written into the save before the fingerprint is taken, so movement counts as
        // a change.
        PositionSync.Apply(sp);
        string fp = Fingerprint(sp);
        if (fp == _lastFingerprint) return;
        // When a change falls inside the window, neither field is updated, so the same difference
        // is found again on a later tick once the window has passed.
        if (DateTime.UtcNow - _lastChangeUtc < TimeSpan.FromSeconds(TickMinIntervalSec)) return;
        _lastChangeUtc = DateTime.UtcNow;
        _lastFingerprint = fp;
        CloudSaveManager.MarkDirtyAndPushSoon();
    }
    /// <summary>
    /// Each step has its own try so a failure in one does not skip the others. The order is battle
    /// snapshot first, then the local save, then the blocking cloud flush with the 2500 argument.
    /// </summary>
    public static void FlushOnQuit()
    {
        try { BattleSnapshotFeature.FlushOnQuit(); } catch { }
        try { if (SaveManager.OnlineMode && SaveManager.GetSavePlayer() != null) SaveManager.Save(); } catch { }
        try { CloudSaveManager.FlushBeforeQuitSync(2500); } catch { }
    }
    /// <summary>
    /// Saves locally and pushes a checkpoint, under the same online, server and account checks as
    /// Tick.
    /// </summary>
    public static void FlushOnPause()
    {
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0) return;
        if (!SaveManager.SaveBelongsToCurrentAccount()) return;
        if (SaveManager.GetSavePlayer() == null) return;
        SaveManager.Save();
        CloudSaveManager.PushCheckpointOnPause();
    }
    /// <summary>
    /// Only some fields feed the fingerprint. Tasks and events add only their counts, so a change
    /// inside them that keeps the count the same does not alter the result. The result starts with
    /// gold, legend, location ID, the X,Y position, gameZhoumu and killedEnmeyNum, separated by
    /// bars.
    /// </summary>
    private static string Fingerprint(SavePlayer sp)
    {
        StringBuilder b = new StringBuilder(256);
        b.Append(sp.gold).Append('|').Append(sp.legend).Append('|').Append(sp.locId)
         .Append('|').Append(sp.locX).Append(',').Append(sp.locY)
         .Append('|').Append(sp.gameZhoumu).Append('|').Append(sp.killedEnmeyNum);
        if (sp.actors != null)
        {
            foreach (ActorStat a in sp.actors)
            {
                // One entry per actor, e.g. "A7:3,120,45;" for id 7, level 3, exp 120, hp 45,
                // followed by its equipped slots as "E<slot>=<id>x<num>;".
                b.Append("A").Append(a.id).Append(':').Append(a.level).Append(',').Append(a.exp)
                 .Append(',').Append(a.hp).Append(';');
                if (a.equiped != null)
                {
                    for (int s = 0; s < a.equiped.Length; s++)
                    {
                        ItemInstance it = a.equiped[s];
                        if (it != null) b.Append("E").Append(s).Append('=').Append(it.id).Append('x').Append(it.num).Append(';');
                    }
                }
            }
        }
        AppendBag(b, sp.items);
        // The bar keeps the carried bag and the warehouse bag apart, so moving an item between
        // them changes the string.
        b.Append('|');
        AppendBag(b, sp.warehouseList);
        if (sp.tanks != null)
        {
            foreach (TankStat t in sp.tanks)
            {
                b.Append("T").Append(t.id).Append(':').Append(t.sp).Append(';');
                if (t.holes != null)
                    foreach (ItemInstance it in t.holes)
                        if (it != null) b.Append("H").Append(it.id).Append('x').Append(it.num)
                            .Append('/').Append(it.ammoNum).Append(';');
                if (t.items != null) AppendBag(b, t.items);
                if (t.ammos != null) AppendBag(b, t.ammos);
            }
        }
        if (sp.tasks != null) b.Append("task").Append(sp.tasks.Count).Append(';');
        if (sp.eventDic != null) b.Append("evt").Append(sp.eventDic.Count).Append(';');
        return b.ToString();
    }
    /// <summary>
    /// Writes the count, including null entries, and then each non-null item. For example, items
    /// "a"×2, null and "b"×1 give "B3:ax2,bx1,". A null list adds nothing at all.
    /// </summary>
    private static void AppendBag(StringBuilder sb, System.Collections.Generic.List<ItemInstance> list)
    {
        if (list == null) return;
        sb.Append("B").Append(list.Count).Append(':');
        foreach (ItemInstance it in list)
            if (it != null) sb.Append(it.id).Append('x').Append(it.num).Append(',');
    }
}
/// <summary>
/// Handles client-side chat. Results and failures reach subscribers only through the three events,
/// never as return values.
/// </summary>
public static class ChatLogic
{
    public static event Action<ChatMessage> OnMessage;
    public static event Action<string> OnError;
    public static event Action<int, System.Collections.Generic.List<ChatMessage>> OnHistory;
    /// <summary>
    /// Maps channel numbers 1 to 5 to display names. Any other number gets the fallback name.
    /// </summary>
    public static string ChannelName(int channel)
    {
        switch (channel)
        {
            case 1: return "世界";
            case 2: return "区服";
            case 3: return "队伍";
            case 4: return "军团";
            case 5: return "私聊";
            default: return "未知";
        }
    }
    /// <summary>
    /// Checks the input in order: empty after trimming, longer than 200 characters, private channel
    /// 5 without a target, then channels 3 and 4, which are refused locally. Each failure raises
    /// OnError and sends nothing. A sent message is not echoed through OnMessage here.
    /// </summary>
    public static async void SendMessage(int channel, string content, string targetName = null)
    {
        string text = (content ?? "").Trim();
        if (text.Length == 0) { if (OnError != null) OnError("消息不能为空"); return; }
        if (text.Length > 200) { if (OnError != null) OnError("消息过长（上限 200 字）"); return; }
        if (channel == 5 && string.IsNullOrEmpty(targetName))
        { if (OnError != null) OnError("请选择或输入私聊对象的名字"); return; }
        if (channel == 3 || channel == 4)
        { if (OnError != null) OnError("队伍/军团频道将在对应系统上线后开放"); return; }
        NetManager net = NetManager.Instance;
        if (net == null || !net.Connected) { if (OnError != null) OnError("未连接服务器"); return; }
        ChatSendReq req = new ChatSendReq();
        req.channel = channel;
        // Only private messages carry a target, trimmed. Other channels send null.
        req.target = (channel == 5) ? (targetName ?? "").Trim() : null;
        req.content = text;
        // Request code 9 with the 6000 timeout argument. A nonzero code passes the server's
        // message to OnError.
        NetMsg resp = await net.RequestAsync(9, req, 6000);
        if (resp.code != 0)
            if (OnError != null) OnError(resp.msg);
    }
    /// <summary>
    /// Fetches one channel's history with request code 10 and passes it to OnHistory. A missing or
    /// null message list becomes an empty list, so subscribers never get null.
    /// </summary>
    public static async void RequestHistory(int channel)
    {
        NetManager net = NetManager.Instance;
        if (net == null || !net.Connected) { if (OnError != null) OnError("未连接服务器"); return; }
        ChatHistoryReq req = new ChatHistoryReq();
        req.channel = channel;
        NetMsg resp = await net.RequestAsync(10, req, 6000);
        if (resp.code != 0)
        { if (OnError != null) OnError("拉取历史失败：" + resp.msg); return; }
        ChatHistoryResult res = JsonUtility.FromJson<ChatHistoryResult>(resp.data);
        System.Collections.Generic.List<ChatMessage> msgs = (res != null && res.messages != null)
            ? new System.Collections.Generic.List<ChatMessage>(res.messages)
            : new System.Collections.Generic.List<ChatMessage>();
        if (OnHistory != null) OnHistory(channel, msgs);
    }
    /// <summary>
    /// Handles a server push. A payload that parses to null is ignored, and a parse exception is
    /// logged and does not reach subscribers.
    /// </summary>
    public static void HandlePush(NetMsg msg)
    {
        try
        {
            ChatMessage m = JsonUtility.FromJson<ChatMessage>(msg.data);
            if (m == null) return;
            if (OnMessage != null) OnMessage(m);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ChatLogic] 解析推送失败：" + e.Message);
        }
    }
}
public class EquipmentGrantClient : MonoBehaviour
{
    /// <summary>
    /// Shop, autosell and atm grants that are still in flight. Run adds each one when sending and
    /// removes it when the wrapped callback finally runs.
    /// </summary>
    private static readonly System.Collections.Generic.List<PendingPurchase> FinancialPurchases = new System.Collections.Generic.List<PendingPurchase>();
    /// <summary>
    /// True while any in-flight purchase still belongs to the current session and save.
    /// </summary>
    public static bool HasPendingFinancialGrant
    {
        get
        {
            foreach (PendingPurchase purchase in FinancialPurchases)
                if (purchase.Owns) return true;
            return false;
        }
    }
    /// <summary>
    /// Empties the list. Callbacks still pending after this still run, but their Remove finds
    /// nothing.
    /// </summary>
    internal static void ResetFinancialSession()
    {
        FinancialPurchases.Clear();
    }
    private sealed class PendingPurchase
    {
        internal long account;
        internal int zone;
        internal string resume;
        internal SavePlayer save;
        internal bool done;
        /// <summary>
        /// All of these must hold: VerifiedIncomeClient is enabled, and the account, server ID and
        /// resume token match the values stored at send time. The save must also be the same object
        /// by reference, so loading another save object makes the purchase lose ownership even when
        /// the IDs match.
        /// </summary>
        internal bool Owns
        {
            get
            {
                return VerifiedIncomeClient.Enabled
                    && account == NetSession.AccountId
                    && zone == NetSession.ServerId
                    && resume == NetSession.ResumeToken
                    && ReferenceEquals(save, SaveManager.GetSavePlayer());
            }
        }
    }
    private const int OpEquipmentGrant = 61;
    private const int TimeoutMs = 8000;
    /// <summary>
    /// Cached component that owns the coroutines. Awake or GetInstance sets it.
    /// </summary>
    private static EquipmentGrantClient _inst;
    private static bool _supported;
    private static int _seq;

    public static bool Supported { get { return _supported; } }
    /// <summary>
    /// True only when grants are marked supported, the game is online and a NetManager exists and
    /// is connected.
    /// </summary>
    public static bool Available
    {
        get
        {
            return _supported && SaveManager.OnlineMode && NetManager.Instance != null && NetManager.Instance.Connected;
        }
    }
    public static void SetSupported(bool value)
    {
        _supported = value;
    }

    /// <summary>
    /// Returns the cached component, else one found in the scene, else a new GameObject, placed
    /// under "Canvas" when one exists. If creation throws, the error is logged and the result may
    /// be null.
    /// </summary>
    public static EquipmentGrantClient GetInstance()
    {
        if (_inst != null)
            return _inst;
        _inst = UnityEngine.Object.FindObjectOfType<EquipmentGrantClient>();
        if (_inst != null)
            return _inst;
        try
        {
            GameObject go = new GameObject("EquipmentGrantClient", typeof(EquipmentGrantClient));
            GameObject canvas = GameObject.Find("Canvas");
            if (canvas != null)
                go.transform.SetParent(canvas.transform, false);
            _inst = go.GetComponent<EquipmentGrantClient>();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[装备签发] 自建实例失败：" + e.Message);
        }
        return _inst;
    }

    private void Awake()
    {
        _inst = this;
    }

    /// <summary>
    /// Wraps a single item into a one-entry list for the list overload.
    /// </summary>
    public static void Grant(string src, string itemId, int num, Action<System.Collections.Generic.List<ItemInstance>> onDone)
    {
        string capturedSrc = src;
        var asks = new System.Collections.Generic.List<Ask>();
        asks.Add(new Ask(itemId, num));
        Grant(capturedSrc, asks, onDone);
    }

    public sealed class Ask
    {
        public string itemId;
        public int num = 1;
        public string mode = "";
        public string affixId = "";
        public int affixStar;
        public int enemyLevel;
        public int enemyLegend;
        public bool dungeon;
        /// <summary>
        /// The count is clamped to at least 1, so new Ask("x", 0) asks for one.
        /// </summary>
        public Ask(string id, int n) { itemId = id; num = Mathf.Max(1, n); }
    }
    /// <summary>
    /// If onDone is null, nothing is sent at all. When grants are unavailable, the list is empty or
    /// there is no instance, onDone(null) runs at once, during this call. Otherwise the result
    /// arrives later from the coroutine, and it is either null or a non-empty list.
    /// </summary>
    public static void Grant(string src, System.Collections.Generic.List<Ask> asks, Action<System.Collections.Generic.List<ItemInstance>> onDone)
    {
        if (onDone == null)
            return;
        if (!Available || asks == null || asks.Count == 0)
        {
            onDone(null);
            return;
        }
        EquipmentGrantClient inst = GetInstance();
        if (inst == null)
        {
            onDone(null);
            return;
        }
        inst.StartCoroutine(inst.Run(src, asks, onDone));
    }
    /// <summary>
    /// Asks the server for instance IDs for every item in the tank's holes, computer and engine
    /// arrays whose type needs one, then swaps the granted items into those same slots. All three
    /// arrays must be non-null. complete(true) means every slot was filled, or that none needed
    /// filling.
    /// </summary>
    internal static void GrantTankEquipment(TankStat tank, Action<bool> complete, bool rollUnconfigured = false)
    {
        var slots = new System.Collections.Generic.List<(ItemInstance[], int)>();
        var asks = new System.Collections.Generic.List<Ask>();
        var arrays = new[] { tank.holes, tank.computer, tank.engine };
        foreach (ItemInstance[] arr in arrays)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                ItemInstance item = arr[i];
                if (item == null || !ItemInstance.NeedsInstanceId(item.itemType))
                    continue;
                slots.Add((arr, i));
                // Mode "design" keeps an existing affix (star above 0). Otherwise "roll" is used
                // when rollUnconfigured is set and the item is not TankArmor, and an empty mode in
                // every other case.
                asks.Add(new Ask(item.id, 1)
                {
                    mode = item.affixStar > 0 ? "design" : (rollUnconfigured && item.itemType != ItemType.TankArmor ? "roll" : ""),
                    affixId = item.affixId ?? "",
                    affixStar = item.affixStar
                });
            }
        }
        if (slots.Count == 0)
        {
            complete(true);
            return;
        }
        // Any failure, including unavailability (granted is null) or a count mismatch, reports
        // false and leaves every slot untouched.
        Grant("tank", asks, granted =>
        {
            if (granted == null || granted.Count != slots.Count)
            {
                complete(false);
                return;
            }
            System.Collections.Generic.List<ItemInstance> remaining = new System.Collections.Generic.List<ItemInstance>(granted);
            System.Collections.Generic.HashSet<string> grantedIds = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
            System.Collections.Generic.List<ItemInstance> ordered = new System.Collections.Generic.List<ItemInstance>(slots.Count);
            // Goes through the slots in the order they were collected. ordered grows by one per
            // slot, so asks[ordered.Count] is the ask made for this slot. Each match is removed
            // from remaining, so two identical slots take two different granted items.
            foreach ((ItemInstance[] target, int index) in slots)
            {
                ItemInstance expected = target[index];
                bool rolled = asks[ordered.Count].mode == "roll";
                // A rolled slot accepts any single item with the same id, star 1 and a non-empty
                // affix. Other slots need the affix ID and star to equal the existing item's.
                int match = remaining.FindIndex(item => item != null && item.id == expected.id && item.num == 1 &&
                    (rolled ? item.affixStar == 1 && !string.IsNullOrEmpty(item.affixId)
                            : (item.affixId ?? "") == (expected.affixId ?? "") && item.affixStar == expected.affixStar));
                // Fails when no item matches, when its instanceId is empty, or when that
                // instanceId was already used for an earlier slot.
                if (match < 0 || string.IsNullOrEmpty(remaining[match].instanceId) || !grantedIds.Add(remaining[match].instanceId))
                {
                    complete(false);
                    return;
                }
                ItemInstance picked = remaining[match];
                ordered.Add(picked);
                remaining.RemoveAt(match);
            }
            // The slots are written only after every one has matched, so a failure partway leaves
            // the tank unchanged.
            for (int i = 0; i < slots.Count; i++)
                slots[i].Item1[slots[i].Item2] = ordered[i];
            complete(true);
        });
    }
    /// <summary>
    /// Request item sent to the server. It copies an Ask, with null mode and affix turned into
    /// empty strings.
    /// </summary>
    [Serializable]
    public class ReqItem
    {
        public string itemId;
        public int num = 1;
        public string mode;
        public string affixId;
        public int affixStar;
        public int enemyLevel;
        public int enemyLegend;
        public bool dungeon;
    }

    [Serializable]
    public class Req
    {
        public string reqId;
        public string src;
        public System.Collections.Generic.List<ReqItem> items;
    }

    [Serializable]
    public class RespItem
    {
        public string itemId;
        public int num;
        public string itemJson;
        public string instanceId;
        public string affixId;
        public int affixStar;
    }

    /// <summary>
    /// Server reply. Run reads only granted.
    /// </summary>
    [Serializable]
    public class Resp
    {
        public System.Collections.Generic.List<RespItem> granted;
        public System.Collections.Generic.List<string> rejected;
        public int replay;
    }

    /// <summary>
    /// The coroutine behind Grant. onDone is called once per run, with null on every failure path,
    /// including when every granted entry is skipped.
    /// </summary>
    private System.Collections.IEnumerator Run(
        string src, System.Collections.Generic.List<Ask> asks, Action<System.Collections.Generic.List<ItemInstance>> onDone)
    {
        // For shop, autosell and atm sources, the session and save are captured now and onDone is
        // wrapped. The wrapper runs only once, forwards the items only if ownership still holds,
        // and always removes the purchase. It requests a cloud push only while ownership holds,
        // and still removes the purchase if the callback throws.
        if (VerifiedIncomeClient.Enabled && (src == "shop" || src == "autosell" || src == "atm"))
        {
            PendingPurchase purchase = new PendingPurchase
            {
                account = NetSession.AccountId,
                zone = NetSession.ServerId,
                resume = NetSession.ResumeToken,
                save = SaveManager.GetSavePlayer()
            };
            FinancialPurchases.Add(purchase);
            Action<System.Collections.Generic.List<ItemInstance>> original = onDone;
            onDone = items =>
            {
                if (purchase.done) return;
                purchase.done = true;
                try { if (purchase.Owns) original(items); }
                finally
                {
                    FinancialPurchases.Remove(purchase);
                    if (purchase.Owns) CloudSaveManager.MarkDirtyAndPushSoon();
                }
            };
        }
        // The request ID is built from "eg-", the current UTC ticks and a counter that increases
        // on every request, so two requests within the same tick still differ.
        Req body = new Req
        {
            reqId = "eg-" + DateTime.UtcNow.Ticks + "-" + (++_seq),
            src = src,
            items = new System.Collections.Generic.List<ReqItem>()
        };
        foreach (Ask a in asks)
            body.items.Add(new ReqItem
            {
                itemId = a.itemId, num = a.num, mode = a.mode ?? "", affixId = a.affixId ?? "",
                affixStar = a.affixStar, enemyLevel = a.enemyLevel, enemyLegend = a.enemyLegend, dungeon = a.dungeon
            });
        System.Threading.Tasks.Task<NetMsg> task = null;
        // A throw while sending, for example when NetManager.Instance is null, is logged, and the
        // null task then leads to onDone(null).
        try { task = NetManager.Instance.RequestAsync(OpEquipmentGrant, body, TimeoutMs); }
        catch (Exception e) { Debug.LogWarning("[装备签发] 发送失败：" + e.Message); }
        if (task == null)
        {
            onDone(null);
            yield break;
        }
        // Checks the task once per frame instead of blocking the main thread.
        while (!task.IsCompleted)
            yield return null;
        if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
        {
            Debug.LogWarning("[装备签发] 请求未正常完成：" + task.Status);
            onDone(null);
            yield break;
        }
        NetMsg resp = task.Result;
        if (resp == null || resp.code != 0)
        {
            Debug.LogWarning("[装备签发] 服务端未签发：" + (resp == null ? "无回包" : ("code=" + resp.code + " " + resp.msg)));
            onDone(null);
            yield break;
        }
        System.Collections.Generic.List<ItemInstance> grantedItems = new System.Collections.Generic.List<ItemInstance>();
        try
        {
            Resp r = string.IsNullOrEmpty(resp.data) ? null : JsonUtility.FromJson<Resp>(resp.data);
            if (r != null && r.granted != null)
            {
                foreach (RespItem g in r.granted)
                {
                    // Entries without an itemId or instanceId are skipped. A count below 1 is
                    // raised to 1, and a star is applied only when an affix ID is present, with a
                    // minimum of 1.
                    if (g == null || string.IsNullOrEmpty(g.itemId) || string.IsNullOrEmpty(g.instanceId))
                        continue;
                    ItemInstance item = new ItemInstance(g.itemId, Mathf.Max(1, g.num));
                    item.instanceId = g.instanceId;
                    if (!string.IsNullOrEmpty(g.affixId))
                    {
                        item.affixId = g.affixId;
                        item.affixStar = Mathf.Max(1, g.affixStar);
                    }
                    grantedItems.Add(item);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[装备签发] 回包解析失败：" + e.Message);
        }
        if (grantedItems.Count == 0)
        {
            onDone(null);
            yield break;
        }
        onDone(grantedItems);
    }
}
/// <summary>
/// Applies server patches that set instance IDs and affixes on items inside the current save,
/// located by field paths.
/// </summary>
public static class EquipmentIdAdopter
{
    [Serializable]
    public class Patch
    {
        public string path;
        public string instanceId;
        public string affixId;
        /// <summary>
        /// A value below zero means the patch leaves the item's star as it is.
        /// </summary>
        public int affixStar = -1;
    }
    [Serializable]
    public class PatchResp
    {
        public Patch[] equipmentIdPatches;
    }
    /// <summary>
    /// Every exception is caught and logged, so a bad payload cannot stop the caller. Paths that
    /// cannot be resolved are counted and skipped. Items that already match the patch are skipped
    /// without being counted.
    /// </summary>
    public static void Apply(string respData)
    {
        try
        {
            if (string.IsNullOrEmpty(respData)) return;
            PatchResp w = JsonUtility.FromJson<PatchResp>(respData);
            if (w == null || w.equipmentIdPatches == null || w.equipmentIdPatches.Length == 0) return;
            SavePlayer sp = SaveManager.GetSavePlayer();
            if (sp == null) return;
            int n = 0, miss = 0;
            foreach (Patch p in w.equipmentIdPatches)
            {
                if (p == null || string.IsNullOrEmpty(p.path) || string.IsNullOrEmpty(p.instanceId)) continue;
                ItemInstance it = Resolve(sp, p.path);
                if (it == null) { miss++; continue; }
                // A patch without an affix ID or with a negative star does not compare that part,
                // and also does not write it below.
                if (it.instanceId == p.instanceId && (p.affixStar < 0 || it.affixStar == p.affixStar)
                    && (string.IsNullOrEmpty(p.affixId) || it.affixId == p.affixId)) continue;
                it.instanceId = p.instanceId;
                if (!string.IsNullOrEmpty(p.affixId)) it.affixId = p.affixId;
                if (p.affixStar >= 0) it.affixStar = p.affixStar;
                n++;
            }
            if (n > 0 || miss > 0)
                Debug.Log("[装备ID] 采纳服务端补丁：写回 " + n + " 件" + (miss > 0 ? "（" + miss + " 条路径没找到，忽略）" : ""));
        }
        catch (Exception e)
        {
            Debug.LogWarning("[装备ID] 采纳服务端补丁失败（不影响存档）：" + e.Message);
        }
    }
    /// <summary>
    /// Follows a path of field names separated by slashes, each optionally followed by [index].
    /// Fields are read by reflection, public or not. For "actors[0]/equiped[2]" it reads field
    /// actors, takes entry 0, reads its equiped field and takes entry 2. It returns null on an
    /// unknown field, an unclosed bracket, a non-numeric or out-of-range index, or a final value
    /// that is not an ItemInstance.
    /// </summary>
    private static ItemInstance Resolve(object root, string path)
    {
        object cur = root;
        int i = 0;
        while (i < path.Length && cur != null)
        {
            if (path[i] == '/') { i++; continue; }
            int s = i;
            while (i < path.Length && path[i] != '/' && path[i] != '[') i++;
            string fieldName = path.Substring(s, i - s);
            int idx = -1;
            if (i < path.Length && path[i] == '[')
            {
                int rb = path.IndexOf(']', i);
                if (rb < 0) return null;
                if (!int.TryParse(path.Substring(i + 1, rb - i - 1), out idx)) return null;
                i = rb + 1;
            }
            // A segment such as "[3]" with no name indexes the current object directly.
            if (!string.IsNullOrEmpty(fieldName))
            {
                FieldInfo fi = cur.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi == null) return null;
                cur = fi.GetValue(cur);
            }
            if (idx >= 0)
            {
                // Arrays and lists both implement IList, so the same indexing works for
                // ItemInstance[] slots and List bags.
                System.Collections.IList list = cur as System.Collections.IList;
                if (list == null || idx < 0 || idx >= list.Count) return null;
                cur = list[idx];
            }
        }
        return cur as ItemInstance;
    }
}
