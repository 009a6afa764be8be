/*
 * Keeps an on-disk journal, one per account and server, of battle settlement requests the server
 * has not yet confirmed, and resends them until it does. TrackDrop and TrackBoss record a request
 * before it goes out. The journal writes every change to a temp file and swaps it in, and it
 * undoes the in-memory change if the write throws. While the game is idle and connected, Update
 * resends one pending entry at most every five seconds, taking them in turn, with an eight-second
 * timeout after which late replies are ignored. A confirmed drop reply goes through
 * ApplyConfirmed, which snapshots the save, grants and marks each missing item, and restores the
 * snapshot if anything throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using TorsaVia;

/// <summary>
/// op is 60 or 78, the only values the journal accepts; json is the serialized request body, resent
/// unchanged on every retry.
/// </summary>
[Serializable]
internal sealed class BattleSettlementIntent { public int op; public string id; public string json; }
[Serializable]
internal sealed class BattleSettlementState { public long account; public int zone; public List<BattleSettlementIntent> pending = new List<BattleSettlementIntent>(); }
/// <summary>
/// Track and Complete are the only methods here that change pending, and both persist the whole
/// state after each change.
/// </summary>
internal sealed class BattleSettlementJournal {
    internal readonly BattleSettlementState State;
    readonly Action<BattleSettlementState> persist;
    /// <summary>
    /// A null state starts an empty journal; a loaded one whose owner, zone or entries do not match
    /// is rejected with an exception rather than discarded.
    /// </summary>
    internal BattleSettlementJournal(long owner, int zone, BattleSettlementState state, Action<BattleSettlementState>save) {
        State = state ?? new BattleSettlementState { account = owner, zone = zone };
        if (owner <= 0 || zone <= 0 || State.account != owner || State.zone != zone || State.pending == null
            || State.pending.Any(x => x == null || string.IsNullOrEmpty(x.id) || (x.op != 60 && x.op != 78) || string.IsNullOrEmpty(x.json)))
            throw new InvalidDataException("战斗结算记录与账号不符");
        // Each op+id pair may appear once, and the id must equal the json's battleId for op 60 or
        // its sessionId for op 78; for example, op 60 with id "b1" needs {"battleId":"b1",...}.
        if (State.pending.GroupBy(x => x.op + ":" + x.id).Any(g => g.Count() != 1) || State.pending.Any(x => (string)JObject.Parse(x.json)[x.op == 60 ? "battleId" : "sessionId"] != x.id)) throw new InvalidDataException("战斗结算编号不符");
        persist = save;
    }
    /// <summary>
    /// For zone 3 and owner 1001 the file is &lt;root&gt;/BattleSettlements/3_1001.json, with root
    /// defaulting to Application.persistentDataPath.
    /// </summary>
    internal static BattleSettlementJournal Open(long owner, int zone, string root = null) {
        var dir = Path.Combine(root ?? Application.persistentDataPath, "BattleSettlements");
        var path = Path.Combine(dir, zone + "_" + owner + ".json");
        var state = File.Exists(path) ? JsonConvert.DeserializeObject<BattleSettlementState>(File.ReadAllText(path)) : null;
        // A file that exists but deserializes to null throws instead of being treated as empty, so
        // pending entries are not lost silently.
        if (File.Exists(path) && state == null) throw new InvalidDataException("战斗结算记录无法读取");
        return new BattleSettlementJournal(owner, zone, state, s => {
            // File.Replace needs the destination to exist, so the first write moves the temp file
            // into place instead; later writes keep the previous file as .bak.
            Directory.CreateDirectory(dir); var temp = path + ".tmp"; File.WriteAllText(temp, JsonConvert.SerializeObject(s));
            if (File.Exists(path)) File.Replace(temp, path, path + ".bak"); else File.Move(temp, path);
        });
    }
    /// <summary>
    /// Repeating the same op, id and serialized request returns the stored entry without a write;
    /// the same key with a different body throws, so a retry never sends changed parameters.
    /// </summary>
    internal BattleSettlementIntent Track(int op, string id, object request) {
        var json = JsonConvert.SerializeObject(request);
        var existing = State.pending.FirstOrDefault(x => x.op == op && x.id == id);
        if (existing != null) { if (existing.json != json) throw new InvalidOperationException("本场结算参数已变化，请保留原记录"); return existing; }
        var item = new BattleSettlementIntent { op = op, id = id, json = json };
        // If the write fails the entry is taken back out, so memory never holds an entry the file
        // lacks.
        State.pending.Add(item); try { persist(State); } catch { State.pending.Remove(item); throw; }
        return item;
    }
    internal void Complete(BattleSettlementIntent item) {
        // IndexOf matches by reference here, so the item must be the instance taken from pending;
        // an unknown item is a no-op, and a failed write puts it back at the same index.
        var index = State.pending.IndexOf(item); if (index < 0) return; State.pending.RemoveAt(index);
        try { persist(State); } catch { State.pending.Insert(index, item); throw; }
    }
}
/// <summary>把尚未得到服务端确认的战斗结算（掉落 op 60、世界 Boss op 78）记在本地，
/// 空闲时定期重发，收到确认后把掉落写入存档并移除记录。</summary>
public sealed class BattleSettlementRecovery : MonoBehaviour {
    /// <summary>
    /// Marker plus an instanceId flags one granted drop, and BattleMarker plus a battle id flags a
    /// fully applied battle; both are stored as event stats in the save.
    /// </summary>
    const string Marker = "battle_drop_received_", BattleMarker = "battle_settlement_received_";
    static BattleSettlementJournal journal;
    internal static Func<long, int, BattleSettlementJournal> OpenJournal = (owner, zone) => BattleSettlementJournal.Open(owner, zone);
    static BattleSettlementJournal Current() {
        // Throws unless the game is online, the save belongs to the current account and its
        // account id matches the session's, and a server id is set; a cached journal for another
        // account or zone is swapped for a newly opened one.
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() || SaveManager.OnlineAccountId != NetSession.AccountId || NetSession.ServerId <= 0) throw new InvalidOperationException("战斗结算存档归属尚未确认");
        if (journal == null || journal.State.account != NetSession.AccountId || journal.State.zone != NetSession.ServerId) journal = OpenJournal(NetSession.AccountId, NetSession.ServerId);
        return journal;
    }
    internal static void TrackDrop(BattleClientSettleReq request) { Current().Track(60, request.battleId, request); }
    internal static void ConfirmDeliveredDrop(BattleClientSettleResult result) {
        var j = Current(); var pending = j.State.pending.FirstOrDefault(x => x.op == 60 && x.id == result.battleId); if (pending == null) return;
        // An empty drops array means there is nothing to grant, so the entry is finished at once.
        if (result.drops != null && result.drops.Length == 0) { j.Complete(pending); return; }
        var save = SaveManager.GetSavePlayer();
        // If drops is null, or any drop is neither flagged nor found in the inventory, it returns
        // early and the entry stays for Update to resend.
        if (result.drops == null || result.drops.Any(x => x == null || (save.GetEventStat(Marker + x.instanceId) <= 0 && !Inventory(save).Any(i => i != null && i.instanceId == x.instanceId)))) return;
        ApplyConfirmed(j, pending, save, result, () => TorsaVia.WorldBoss.WorldBossReceiptCheckpoint.Save(save));
    }
    internal static object TrackBoss(string id, int rounds, TorsaVia.WorldBoss.WbAccountDamage[] damage) {
        // Offline, the request is only built and returned; online, it is journaled under op 78
        // with sessionId as its id, which the journal constructor checks.
        var request = new { sessionId = id, battleRounds = rounds, damageByAccount = damage, endSig = "end-" + id, expect = 1 };
        if (SaveManager.OnlineMode) Current().Track(78, id, request);
        return request;
    }
    internal static void ConfirmBoss(string id) { if (!SaveManager.OnlineMode) return; var j = Current(); var p = j.State.pending.FirstOrDefault(x => x.op == 78 && x.id == id); if (p != null) j.Complete(p); }
    internal static void MarkReceived(ItemInstance item) {
        // Reads the cached journal without calling Current, so it never opens a file or throws;
        // the flag is set only while that journal matches the session and holds at least one op 60
        // entry.
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() || SaveManager.OnlineAccountId != NetSession.AccountId || item == null || string.IsNullOrEmpty(item.instanceId) || string.IsNullOrEmpty(item.dropToken)
            || journal == null || journal.State.account != NetSession.AccountId || journal.State.zone != NetSession.ServerId || !journal.State.pending.Any(x => x.op == 60)) return;
        SaveManager.GetSavePlayer().UpdateEventStat(Marker + item.instanceId, 1);
    }
    static IEnumerable<ItemInstance> Inventory(SavePlayer save) {
        // Lazily walks the bag, warehouse, each actor's equipment and each tank's holes, items and
        // ammo; null lists, actors and tanks are skipped, but null items can still be yielded.
        foreach (var item in save.items ?? new List<ItemInstance>()) yield return item;
        foreach (var item in save.warehouseList ?? new List<ItemInstance>()) yield return item;
        foreach (var actor in save.actors ?? new List<ActorStat>()) foreach (var item in actor?.equiped ?? new ItemInstance[0]) yield return item;
        foreach (var tank in save.tanks ?? new List<TankStat>()) {
            foreach (var item in tank?.holes ?? new ItemInstance[0]) yield return item;
            foreach (var item in tank?.items ?? new List<ItemInstance>()) yield return item;
            foreach (var item in tank?.ammos ?? new List<ItemInstance>()) yield return item;
        }
    }
    internal static void ApplyConfirmed(BattleSettlementJournal j, BattleSettlementIntent pending, SavePlayer save, BattleClientSettleResult result, Action checkpoint) {
        // Throws when the session, account, zone or save instance no longer match the journal,
        // leaving the entry for later.
        if (!SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount() || SaveManager.OnlineAccountId != j.State.account || NetSession.AccountId != j.State.account || NetSession.ServerId != j.State.zone || !ReferenceEquals(SaveManager.GetSavePlayer(), save)) throw new InvalidOperationException("掉落回执存档归属已变化");
        // Every drop needs an instanceId, a dropToken, num above 0 and a known itemId, and the
        // instanceIds must be distinct; otherwise it throws and the entry stays.
        if (result == null || result.battleId != pending.id || result.drops == null || result.drops.Any(x => x == null || string.IsNullOrEmpty(x.instanceId) || string.IsNullOrEmpty(x.dropToken) || x.num <= 0 || !DataUtil.itemDataDic.TryGetValue(x.itemId, out var d) || d == null)
            || result.drops.Select(x => x.instanceId).Distinct().Count() != result.drops.Length) throw new InvalidDataException("掉落回执不完整，保留原记录待确认");
        // The battle was already fully applied by an earlier attempt, so only the journal entry is
        // removed.
        if (save.GetEventStat(BattleMarker + pending.id) > 0) { j.Complete(pending); return; }
        var items = save.items.ToList(); var warehouse = save.warehouseList.ToList();
        // Each item's num is saved too, so changes to existing instances are rolled back along
        // with list membership.
        var counts = items.Concat(warehouse).Where(x => x != null).Distinct().ToDictionary(x => x, x => x.num);
        var events = new Dictionary<string, int>(save.eventDic); var items2 = save.tujianItems.ToList(); var affixes = save.tujianAffixs.ToList();
        try {
            // Drops already flagged, or whose instanceId is already in the inventory, are not
            // granted again; each is flagged once it is handled.
            foreach (var dto in result.drops) { var id = Marker + dto.instanceId; if (save.GetEventStat(id) > 0) continue; if (!Inventory(save).Any(x => x != null && x.instanceId == dto.instanceId)) ItemGrant.GrantToBagOrWarehouse(ServerBattleDropClient.BuildItem(dto)); save.UpdateEventStat(id, 1); }
            // The battle flag is set before the checkpoint, so if the checkpoint throws the catch
            // below rolls back both the items and the flags.
            save.UpdateEventStat(BattleMarker + pending.id, 1); checkpoint();
        } catch {
            // Restores the bag, warehouse, item counts, event stats and both tujian lists from the
            // snapshot, then rethrows.
            save.items.Clear(); save.items.AddRange(items); save.warehouseList.Clear(); save.warehouseList.AddRange(warehouse);
            foreach (var pair in counts) pair.Key.num = pair.Value; save.eventDic.Clear(); foreach (var item in events) save.eventDic.Add(item.Key, item.Value);
            save.tujianItems.Clear(); save.tujianItems.AddRange(items2); save.tujianAffixs.Clear(); save.tujianAffixs.AddRange(affixes);
            throw;
        }
        HotfixBridge.RequestEvent("battleDropReceived", JsonConvert.SerializeObject(new { account = j.State.account, zone = j.State.zone, battleId = pending.id, drops = result.drops }));
        // If Complete throws, the battle flag remains, so the next reply only completes the entry;
        // afterwards the per-drop flags are removed and the battle flag stays in the save.
        j.Complete(pending); foreach (var item in result.drops) save.eventDic.Remove(Marker + item.instanceId);
    }
    /// <summary>
    /// A nonzero ticket means a request is in flight; generation invalidates callbacks from earlier
    /// sends; cursor rotates through pending; next and deadline are realtime seconds.
    /// </summary>
    long ticket; int generation, cursor; float next, deadline;

    void Update() {
        var net = NetManager.Instance;
        // On timeout the generation is bumped so a late reply is ignored, the request is
        // cancelled, and the next send waits five seconds.
        if (ticket != 0) { if (Time.realtimeSinceStartup >= deadline) { generation++; net?.Client?.CancelPending(ticket, "settlement recovery timeout"); ticket = 0; next = Time.realtimeSinceStartup + 5f; } return; }
        if (Time.realtimeSinceStartup < next || net == null || !net.Connected || !SaveManager.OnlineMode || !SaveManager.SaveBelongsToCurrentAccount()) return;
        // Resending waits while a battle scene is busy, the game is paused, or
        // ServerBattleDropClient is waiting on or needs its own settlement.
        var g = GameManager.GetInstance(); if (g == null || g.BattleSceneBusy() || g.isPause || ServerBattleDropClient.Waiting || ServerBattleDropClient.NeedServerSettlement) return;
        next = Time.realtimeSinceStartup + 5f;
        try {
            // Round robin: with three entries, successive sends pick indexes 0, 1, 2, 0.
            var j = Current(); if (j.State.pending.Count == 0) return; var pending = j.State.pending[cursor++ % j.State.pending.Count];
            var save = SaveManager.GetSavePlayer(); var request = ++generation; deadline = Time.realtimeSinceStartup + 8f;
            ticket = net.Client.SendTracked(pending.op, pending.json, reply => {
                // A reply from an older send is dropped; only the matching reply clears ticket.
                if (request != generation) return; ticket = 0;
                // If the account, zone or save instance changed while waiting, the reply is
                // ignored and the entry stays pending.
                if (!SaveManager.OnlineMode || NetSession.AccountId != j.State.account || NetSession.ServerId != j.State.zone || !ReferenceEquals(SaveManager.GetSavePlayer(), save) || !SaveManager.SaveBelongsToCurrentAccount()) return;
                if (reply == null || reply.code != 0) return;
                try {
                    // An op 78 entry is completed only when the reply parses to a WbEnd with
                    // settled set; exceptions are logged and the entry stays.
                    if (pending.op == 60) ApplyConfirmed(j, pending, save, JsonConvert.DeserializeObject<BattleClientSettleResult>(reply.data), () => TorsaVia.WorldBoss.WorldBossReceiptCheckpoint.Save(save));
                    else { var end = JsonConvert.DeserializeObject<TorsaVia.WorldBoss.WbEnd>(reply.data); if (end == null || !end.settled) return; j.Complete(pending); }
                } catch (Exception ex) { Debug.LogWarning("[BattleSettlement] 回执保留待重试：" + ex.Message); }
            });
        } catch (Exception exception) { Debug.LogWarning("[BattleSettlement] 暂未恢复：" + exception.Message); next = Time.realtimeSinceStartup + 30f; }
    }
}
