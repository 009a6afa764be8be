/*
 * Caches the current account's diamond tank purchase receipts as reported by the server, and
 * rebuilds a tank in the local save when a receipt is flagged recoverable. Scope wipes the cache
 * and bumps the generation whenever the account or server id changes, and every public entry point
 * calls it first. Sync requests the full receipt list through a chat send to a reserved target,
 * replaces the cache, then delivers recoverable tanks. ApplyReceipt merges one receipt JSON.
 * Deliver checks the receipt's slots against a freshly built TankStat before adding the tank to
 * the save at the player's tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia
{
    /// <summary>Server-authoritative diamond tank purchase receipts for the current role.</summary>
    public static class DiamondTankPurchaseState
    {
        [Serializable] public sealed class Slot
        { public string container, id, instanceId, affixId; public int index, affixStar; }
        [Serializable] public sealed class Receipt
        {
            public string goods, tankId, receiptId;
            public int owned, recoverable, charged, price;
            public Slot[] slots;
        }
        [Serializable] private sealed class Catalog { public Receipt[] purchases; }

        /// <summary>
        /// These sentinel values cannot match a real session, so the first Scope call always
        /// resets. generation is bumped by every reset and every Sync, and replies are matched
        /// against it.
        /// </summary>
        static long account = long.MinValue;
        static int zone = -1, generation;
        static bool synced;
        static readonly Dictionary<string, Receipt> records = new Dictionary<string, Receipt>();

        static void Scope()
        {
            if (account == NetSession.AccountId && zone == NetSession.ServerId) return;
            account = NetSession.AccountId; zone = NetSession.ServerId;
            generation++; synced = false; records.Clear();
        }

        public static bool Synced { get { Scope(); return synced; } }
        public static string Message { get; private set; } = "正在同步购买状态……";
        public static bool Purchased(string id) { Scope(); return records.ContainsKey(id); }
        /// <summary>
        /// A tank can be bought only once receipts are synced, when no receipt exists for it, and
        /// when the player does not already hold it.
        /// </summary>
        public static bool CanBuy(string id)
        { return Synced && !Purchased(id) && !HotfixBridge.HasTank(id); }

        public static void Sync(Action refreshed)
        {
            Scope();
            // Each call claims a new version, so an older in-flight reply is dropped. For example,
            // after two Syncs the first reply carries 1 while generation is 2.
            int version = ++generation;
            synced = false;
            Message = "正在同步购买状态……";
            // Invoking refreshed here lets the UI show the syncing message before the network
            // round trip.
            refreshed?.Invoke();
            var net = NetManager.Instance;
            if (net == null || !net.Connected || account <= 0 || zone <= 0)
            { Message = "购买状态未同步，请联网后重新打开图鉴。"; refreshed?.Invoke(); return; }
            // Captured so the reply can tell whether the session changed while the request was
            // pending.
            long owner = account; int server = zone;
            net.Client.Send(46, new ChatSendReq
            {
                channel = 0, target = "__diamond_catalog__", content = "status"
            }, delegate (NetMsg reply)
            {
                // If the account switched mid-request, Scope bumps generation and the stale-reply
                // check below discards the reply.
                Scope();
                if (version != generation || account != owner || zone != server) return;
                try
                {
                    if (reply == null || reply.code != 0)
                        throw new InvalidOperationException(reply?.msg ?? "未收到购买状态");
                    var catalog = JsonConvert.DeserializeObject<Catalog>(reply.data);
                    if (catalog?.purchases == null) throw new InvalidOperationException("服务器未返回购买记录");
                    records.Clear();
                    // Records are keyed by goods, so a duplicate goods entry overwrites the
                    // earlier one. Any record that fails Validate aborts the loop with synced left
                    // false.
                    foreach (var rec in catalog.purchases) { Validate(rec); records[rec.goods] = rec; }
                    synced = true; Message = "购买状态已同步";
                    // A failed delivery only changes the message and leaves synced true.
                    foreach (var rec in records.Values)
                        if (rec.recoverable == 1 && !Deliver(rec))
                            Message = "已购买，战车待同步，请重登后重新打开图鉴。";
                }
                catch (Exception ex)
                {
                    synced = false;
                    Message = "购买状态未同步，请重新打开图鉴。";
                    Debug.LogWarning("[DiamondTank] " + ex.Message);
                }
                // Reached on success and failure, but not for stale replies.
                refreshed?.Invoke();
            });
        }

        static void Validate(Receipt rec)
        {
            if (rec == null || rec.owned != 1 || !DiamondTankPresentation.IsDiamond(rec.goods) || string.IsNullOrEmpty(rec.receiptId))
                throw new InvalidOperationException("无效购买记录");
        }

        public static bool ApplyReceipt(string expected, string json)
        {
            Scope();
            try
            {
                var rec = JsonConvert.DeserializeObject<Receipt>(json);
                Validate(rec);
                // A receipt for different goods is rejected without being stored.
                if (rec.goods != expected) return false;
                records[rec.goods] = rec;
                return rec.recoverable != 1 || Deliver(rec);
            }
            catch (Exception ex) { Debug.LogWarning("[DiamondTank] 接收购买回执失败: " + ex.Message); return false; }
        }

        static bool Deliver(Receipt rec)
        {
            if (rec.recoverable != 1) return true;
            var save = SaveManager.GetSavePlayer(); var game = GameManager.GetInstance();
            // Delivery is refused while a battle manager instance exists.
            if (save == null || game == null || BattleManager.GetInstance() != null) return false;
            // A saved tank with the same chassis counts as already delivered only if its id
            // matches the receipt.
            var existing = save.tanks.FirstOrDefault(t => t.dipanId == rec.goods);
            if (existing != null)
            {
                if (existing.id != rec.tankId) return false;
                SaveManager.Save(); return true;
            }
            if (!DiamondTankCatalogPanel.Ready(rec.goods) || string.IsNullOrEmpty(rec.tankId) || rec.slots == null)
                return false;
            var stat = new TankStat(rec.goods, false);
            stat.id = rec.tankId;
            var instances = new HashSet<string>();
            // The receipt must supply one slot per non-null default part. For example, 2 holes, 1
            // computer and 1 engine require exactly 4 slots.
            int expected = stat.holes.Count(x => x != null) + stat.computer.Count(x => x != null)
                + stat.engine.Count(x => x != null);
            if (rec.slots.Length != expected) return false;
            foreach (var slot in rec.slots)
            {
                var part = slot.container == "holes" ? stat.holes
                    : slot.container == "computer" ? stat.computer
                    : slot.container == "engine" ? stat.engine : null;
                // Each slot must name an existing default part with a matching id, and carry a
                // unique instance id starting with "EQ-" and a star value from 0 to 10.
                if (part == null || slot.index < 0 || slot.index >= part.Length || part[slot.index]?.id != slot.id
                    || string.IsNullOrEmpty(slot.instanceId) || !slot.instanceId.StartsWith("EQ-")
                    || !instances.Add(slot.instanceId) || slot.affixStar < 0 || slot.affixStar > 10) return false;
                var inst = part[slot.index];
                inst.instanceId = slot.instanceId; inst.affixId = slot.affixId; inst.affixStar = slot.affixStar;
            }
            Vector3 pos = game.player != null ? game.player.transform.position : Vector3.zero;
            // Floor plus .5 centres the tank on the player's tile: x 3.7 becomes 3.5, and -0.2
            // becomes -0.5.
            stat.locId = game.activeGameSceneId; stat.locX = Mathf.Floor(pos.x) + .5f; stat.locY = Mathf.Floor(pos.y) + .5f;
            stat.directionRecord = "Down";
            save.tanks.Add(stat); save.nameDic[stat.id] = HotfixBridge.GetTankDisplayName(rec.goods);
            // The game is notified with the same position and facing that were stored in the save.
            game.OnDownFromTank(new Vector3(stat.locX, stat.locY, 0), stat.id, stat.dipanId, stat.directionRecord);
            SaveManager.Save(); return true;
        }
    }
}
