using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>Restores world-boss prelude story items and reward weapons from a server receipt.</summary>
    public static class WorldBossPreludeInventory
    {
        static readonly string[] LegacyManaged =
        {
            "wb_remnant_weak","wb_remnant_anger","wb_residue_detector","wb_shadow_treasure_map"
        };
        const string Revision = "wb_prelude_bag_revision";

        public static bool Apply(SavePlayer save, int version, long revision, DzBagItem[] bag, ItemInstance[] instances)
        {
            // Receipts below flow version 2 are left to the caller's legacy path, so returning
            // false means nothing was touched.
            if (version < 2) return false;
            // Version 2 manages the four legacy ids and version 3 adds three more, so a version 3
            // bag must carry exactly seven rows.
            string[] Managed = version >= 3
                ? LegacyManaged.Concat(new[] { "wb_negative_collector", "wb_phase2_intel", "wb_phase2_wanted" }).ToArray()
                : LegacyManaged;
            // All checks run before any mutation, so a malformed receipt throws and leaves the
            // save unchanged. The bag must hold one row per managed id, with no duplicates and num
            // 0 or 1. Revision is capped at int.MaxValue because it is stored as an int event
            // stat.
            if (save == null || revision <= 0 || revision > int.MaxValue || bag == null
                || bag.Length != Managed.Length
                || bag.Any(x => x == null || !Managed.Contains(x.id) || x.num < 0 || x.num > 1
                    || (version >= 3 && x.location != "bag" && x.location != "warehouse"))
                || bag.Select(x => x.id).Distinct().Count() != Managed.Length)
                throw new WbException(-3, "剧情物品回执不完整，请重新查询任务");
            // A stale revision is ignored. An equal revision is reapplied, which is harmless
            // because rows replace rather than add.
            if (revision < save.GetEventStat(Revision)) return false;
            // Weapon instances are also fully validated before the first write, keeping the update
            // all-or-nothing.
            foreach (ItemInstance i in instances ?? Array.Empty<ItemInstance>())
                if (i == null || i.id != "tb_wb_sonic" || i.num != 1 || string.IsNullOrEmpty(i.instanceId)
                    || string.IsNullOrEmpty(i.affixId) || i.affixStar != 1)
                    throw new WbException(-3, "协会武器回执不完整");
            save.items ??= new(); save.warehouseList ??= new();
            foreach (DzBagItem row in bag)
            {
                // Every existing stack of the id is purged from both the warehouse and the bag, so
                // the save ends up mirroring the server row. For example, a row with num 0 simply
                // deletes the item.
                save.warehouseList.RemoveAll(i => i != null && i.id == row.id);
                save.items.RemoveAll(i => i != null && i.id == row.id);
                // Before version 3 the location field is ignored and items always go to the bag.
                if (row.num > 0) (version >= 3 && row.location == "warehouse" ? save.warehouseList : save.items)
                    .Add(new ItemInstance(row.id, row.num, false, 0, 0));
            }
            // Instances already present anywhere by instanceId are skipped, so reapplying the same
            // receipt never duplicates a weapon.
            foreach (ItemInstance instance in instances ?? Array.Empty<ItemInstance>())
                if (!Owned(save, instance.instanceId))
                    ItemGrant.GrantToBagOrWarehouse(new ItemInstance(instance));
            // The revision is recorded last, so a throw earlier in the method does not advance it.
            save.UpdateEventStat(Revision, (int)revision);
            return true;
        }

        /// <summary>
        /// 调查战结算回执：新流程（storyFlowVersion≥2）按服务端背包回执还原剧情物品；
        /// 旧流程在本地发放掉落（无力／愤怒之残念，愤怒残念附带藏宝图）。经验与金币按回执记一次，
        /// 有改动就写检查点。同一张回执（receipt）重复应用不会重复发放。
        /// </summary>
        public static bool ApplyBattle(SavePlayer save, DzResult result, string receipt, Action checkpoint)
        {
            if (save == null || result == null || string.IsNullOrEmpty(receipt))
                throw new WbException(-3, "调查结算回执不完整，请重新查询任务");
            bool changed = false;
            // A story flow version of 2 or higher delegates to Apply with the server bag. Older
            // flows grant the single drop locally, guarded by a marker kept per receipt.
            if (result.storyFlowVersion >= 2)
                changed = Apply(save, result.storyFlowVersion, result.inventoryRevision, result.bagItems, result.grantedInstances);
            else if (!string.IsNullOrEmpty(result.dropItemId) && save.GetEventStat("wb_prelude_drop_" + receipt) == 0)
            {
                save.items ??= new();
                // An anger remnant whose treasure is unclaimed also yields the treasure map. Any
                // other drop yields only itself.
                foreach (string id in result.dropItemId == "wb_remnant_anger" && !result.treasureClaimed
                    ? new[] { result.dropItemId, "wb_shadow_treasure_map" } : new[] { result.dropItemId })
                    if (!save.items.Any(i => i != null && i.id == id && i.num > 0)) save.items.Add(new ItemInstance(id, 1, false, 0, 0));
                // Setting the marker keeps a replayed receipt from granting the drop again.
                save.UpdateEventStat("wb_prelude_drop_" + receipt, 1);
                changed = true;
            }
            // When ApplyExperience reports a change, the method returns true straight away. The
            // checkpoint delegate is handed to it instead of being invoked below.
            if (result.ok && (result.expGranted > 0 || result.goldGranted > 0)
                && WorldBossReceiptCheckpoint.ApplyExperience(save, result, receipt, checkpoint)) return true;
            if (changed) checkpoint?.Invoke();
            return changed;
        }

        /// <summary>
        /// Ownership covers the bag, the warehouse, actors' equipment and every tank slot list,
        /// matched by instanceId.
        /// </summary>
        static bool Owned(SavePlayer save, string id) =>
            save.items.Concat(save.warehouseList).Any(i => i != null && i.instanceId == id)
            || save.actors.Any(a => a != null && a.equiped.Any(i => i != null && i.instanceId == id))
            || save.tanks.Any(t => t != null && t.holes.Concat(t.computer).Concat(t.engine).Concat(t.items)
                .Any(i => i != null && i.instanceId == id));
    }

    [Serializable]
    public sealed class WbPreludeIntent
    {
        public long account, windowStart;
        public int zone;
        public bool hospitalVisited;
        public string token;
        public int index, rounds;
        public bool resultRecorded, win;
    }

    /// <summary>Per-account prelude progress, battle outcome and retry state kept on disk.</summary>
    public sealed class WorldBossPreludeJournal
    {
        readonly string path;
        public WbPreludeIntent State { get; private set; }

        /// <summary>
        /// One journal file exists per zone and account. It lives under the persistent data path
        /// unless a directory is supplied.
        /// </summary>
        public WorldBossPreludeJournal(long account, int zone, string directory = null)
        {
            if (account <= 0 || zone <= 0) throw new ArgumentException("调查账号不完整");
            path = Path.Combine(directory ?? Path.Combine(Application.persistentDataPath, "WorldBossRequests"),
                "prelude_" + zone + "_" + account + ".json");
            // A missing file yields a fresh state that is not written until the first mutating
            // call.
            State = File.Exists(path) ? JsonConvert.DeserializeObject<WbPreludeIntent>(File.ReadAllText(path))
                : new WbPreludeIntent { account = account, zone = zone };
            // A file whose contents name another account or zone is rejected rather than
            // overwritten.
            if (State == null || State.account != account || State.zone != zone)
                throw new WbException(-3, "调查记录与账号不符，请保留记录并联系管理员");
        }

        public void Window(long start)
        {
            // Calling again for the same window does nothing. A new window resets the hospital
            // visit and the battle, and ClearBattle persists that reset.
            if (State.windowStart == start) return;
            State.windowStart = start; State.hospitalVisited = false; ClearBattle();
        }
        public void VisitHospital() { State.hospitalVisited = true; Save(); }
        public void Begin(int index, string token)
        {
            // Only indices 0 and 1 are accepted.
            if (index < 0 || index > 1 || string.IsNullOrEmpty(token))
                throw new ArgumentException("调查凭据不完整");
            State.index = index; State.token = token; State.resultRecorded = false;
            State.win = false; State.rounds = 1; Save();
        }
        public void Result(bool win, int rounds)
        {
            // Rounds are clamped to at least 1, so a reported 0 is stored as 1.
            State.resultRecorded = true; State.win = win; State.rounds = Math.Max(1, rounds); Save();
        }
        public void ClearBattle() { State.token = null; State.resultRecorded = false; State.win = false; State.rounds = 0; Save(); }
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The state is written to a temp file first and then swapped in, keeping the previous
            // file as a .bak copy. The first save has nothing to replace, so it just moves the
            // temp file.
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(State));
            if (File.Exists(path)) File.Replace(temp, path, path + ".bak");
            else File.Move(temp, path);
        }
    }

    public static class WorldBossRuntimeRecovery
    {
        /// <summary>
        /// These fields are static and live only in memory, so a pending interruption does not
        /// survive a restart.
        /// </summary>
        static long account;
        static bool interrupted, hospital;
        public static bool IsNonRestorable(string tag, string enemies) =>
            tag == "worldboss-prelude" || tag == "worldboss-energy" || tag == "world-boss-presence"
            || (enemies ?? "").Contains("WB_PRELUDE_MARSH_V2") || (enemies ?? "").Contains("WB_PRELUDE_HOSPITAL_V2")
            || (enemies ?? "").Contains("WB_ENERGY_SHADOW") || (enemies ?? "").Contains("WORLD_BOSS_RUNTIME");
        public static void Interrupted(string enemies)
        {
            account = NetSession.AccountId; interrupted = true; hospital = (enemies ?? "").Contains("WB_PRELUDE_HOSPITAL_V2");
        }
        public static bool Consume(long owner, out bool wasHospital)
        {
            wasHospital = false;
            // A pending interruption is reported only to the account that recorded it, and only
            // once. Consuming it clears both flags.
            if (!interrupted || owner != account) return false;
            wasHospital = hospital; interrupted = hospital = false;
            return true;
        }
    }
}
