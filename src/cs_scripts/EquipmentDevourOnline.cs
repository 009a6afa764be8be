/*
 * Holds server-backed equipment devour state for the current online account and runs the upgrade
 * request. LoadAsync fetches protocol-2 status, writes levels and step paths into every item of
 * the save, and records the owning save and account. Owns ties all later use to that save, that
 * account and server 1. UpgradeAsync checks local balances, saves a checkpoint, reloads status,
 * sends the request, and accepts the receipt only if it matches both the request and the save.
 * When the outcome can't be confirmed, it sets needsSync, which keeps Active false until the next
 * LoadAsync. EquipmentDevourParty keeps per-room party rights and a weak map from items to owner
 * accounts; Find returns a synced entry only when the room, zone, recipient and growth path all
 * check out.
 */
using Hunter.Core.Services;
using TorsaVia;
using TorsaVia.WorldBoss;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

internal static partial class EquipmentDevourOnline {
    /// <summary>
    /// The same operation code serves the status read, sent with an empty JSON object, and the
    /// upgrade submission, sent with the request payload.
    /// </summary>
    private const int Op = 153;
    /// <summary>
    /// A reply with this code is treated like a negative code: the outcome is unknown.
    /// </summary>
    private const int Uncertain = 1817;
    /// <summary>
    /// This key in save.eventDic holds a revision counter; a receipt must carry exactly that value
    /// plus one.
    /// </summary>
    private const string RevisionKey = "__market_fee_revision_v1";
    /// <summary>
    /// Items with this id are counted as stones in the local balance check.
    /// </summary>
    private const string StoneId = "tjs_0001";
    private static SavePlayer owner;
    private static long account;
    private static Status state;
    /// <summary>
    /// Set when an upgrade result can't be confirmed, and cleared only by LoadAsync. It blocks
    /// Active but not BonusesActive, so combat bonuses still apply while upgrades are blocked.
    /// </summary>
    private static bool needsSync;

    internal static bool Active => !needsSync && BonusesActive;

    internal static bool BonusesActive => state?.protocol == 2 && Owns(owner);

    internal static int Stones => state?.stones ?? 0;

    internal static long Diamonds => state?.diamonds ?? 0;

    /// <summary>
    /// Items listed as unavailable can't be used as materials. With no status or no list, every
    /// item is available.
    /// </summary>
    internal static bool MaterialAvailable(ItemInstance item) => state?.unavailable == null || !Array.Exists(state.unavailable, id => id == item.instanceId);

    private static bool Owns(SavePlayer save) => save != null && SaveManager.OnlineMode && SaveManager.SaveBelongsToCurrentAccount() && save == SaveManager.GetSavePlayer() && account > 0 && account == NetSession.AccountId && NetSession.ServerId == 1;

    /// <summary>
    /// All state is cleared first, so any early return or failure leaves the feature inactive.
    /// </summary>
    internal static async Task LoadAsync(SavePlayer save) {
        owner = null;
        state = null;
        needsSync = false;
        if (save == null || NetSession.ServerId != 1 || NetSession.AccountId <= 0) {
            return;
        }
        var net = NetManager.Instance;
        if (net == null || !net.Connected) {
            return;
        }
        var expected = NetSession.AccountId;
        try {
            var reply = await net.RequestAsync(Op, "{}", 2500);
            // The account is captured before the await. If the session changed or the server moved
            // meanwhile, the reply is dropped.
            if (expected != NetSession.AccountId || NetSession.ServerId != 1 || reply.code != 0) {
                return;
            }
            var received = JsonConvert.DeserializeObject<Status>(reply.data);
            // Replies on another protocol, or missing levels or steps, are ignored.
            if (received == null || received.protocol != 2 || received.levels == null || received.steps == null) {
                return;
            }
            // Owner, account and state are stored only after progress is applied. If ApplyProgress
            // throws, the catch below logs it and state stays null.
            ApplyProgress(save, received.levels, received.steps);
            owner = save;
            account = expected;
            state = received;
        } catch (Exception exception) {
            Debug.LogWarning("[EquipmentDevour] 状态读取失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Reads the arenaDevour object from the snapshot JSON. A missing key or missing levels changes
    /// nothing; steps may be null.
    /// </summary>
    internal static void ApplyArenaProgress(SavePlayer save, string snapshot) {
        if (save == null || string.IsNullOrEmpty(snapshot)) {
            return;
        }
        var status = JObject.Parse(snapshot)["arenaDevour"]?.ToObject<Status>();
        if (status?.levels != null) {
            ApplyProgress(save, status.levels, status.steps);
        }
    }

    internal static void ApplyLevels(SavePlayer save, Dictionary<string, int> levels) => ApplyProgress(save, levels, null);

    /// <summary>
    /// Visits every item in the stores, actor equipment and tank holes, computers and engines. An
    /// item missing from levels gets level 0 and null steps. For a supported item with an invalid
    /// level and steps pair, it throws before that item changes, while earlier items keep their new
    /// values. Levels are clamped to 0..10, so 12 becomes 10.
    /// </summary>
    private static void ApplyProgress(
        SavePlayer save,
        Dictionary<string, int> levels,
        Dictionary<string, int[][]> steps) {
        var instances = EquipmentDevourRules.Stores(save)
            .SelectMany(store => store)
            .Concat(save.actors.SelectMany(actor => actor.equiped))
            .Concat(save.tanks.SelectMany(tank =>
                tank.holes.Concat(tank.computer).Concat(tank.engine)))
            .Where(item => item != null && !string.IsNullOrEmpty(item.instanceId));
        foreach (var item in instances) {
            int level;
            var next = levels.TryGetValue(item.instanceId, out level) ? level : 0;
            int[][] path;
            var nextSteps = steps != null &&
                            steps.TryGetValue(item.instanceId, out path)
                ? path
                : null;
            if (EquipmentDevourRules.Supported(item) &&
                !EquipmentDevourGrowth.Valid(
                    (int)item.itemType,
                    next,
                    nextSteps)) {
                throw new InvalidOperationException(
                    "装备强化记录尚未同步");
            }
            item.devourLevel = Mathf.Clamp(next, 0, 10);
            item.devourSteps = nextSteps;
        }
    }

    /// <summary>
    /// Returns whether the request completed, whether the upgrade succeeded, and a message that is
    /// null on success.
    /// </summary>
    internal static async Task<(bool, bool, string)> UpgradeAsync(SavePlayer save, ItemInstance main, IReadOnlyCollection<ItemInstance> materials, bool paid) {
        if (!Active || save != owner || main == null) {
            return (false, false, "请重新登录后再试");
        }
        // A checkpoint of 0 means another sync is running. Every later path ends the checkpoint in
        // the finally block.
        var localCheckpoint = CloudSaveManager.TryBeginOperationCheckpoint();
        if (localCheckpoint == 0) {
            return (false, false, "存档正在同步，请稍后再试");
        }
        var requestId = Guid.NewGuid().ToString("N");
        var client = NetManager.Instance;
        var sent = false;
        try {
            var before = main.devourLevel;
            // Level 10 is the cap; the cost is quoted for the next level.
            if (before < 0 || before >= 10) {
                return (false, false, "装备强化等级已变化");
            }
            var quote = EquipmentDevourRules.Cost(before + 1);
            var selected = materials.Select(item => item.instanceId).ToArray();
            // Stones are summed over all stores, so stacks of 3 and 4 give 7, which is compared
            // with quote.Stones.
            if (!EquipmentDevourRules.CanAfford(save, quote, paid) ||
                EquipmentDevourRules.Stores(save).SelectMany(store => store)
                .Where(item => item?.id == StoneId && item.num > 0)
                .Sum(item => (long)item.num) < quote.Stones) {
                return (false, false, "余额尚未同步或资源不足");
            }
            var oldGold = save.gold;
            var oldLegend = save.legend;
            // Gold and legend are captured before the await; any change during the checkpoint save
            // aborts the upgrade.
            var hash = await CloudSaveManager.SaveEquipmentDevourCheckpointAsync(save, client);
            if (string.IsNullOrEmpty(hash) || !Owns(save) ||
                oldGold != save.gold || oldLegend != save.legend) {
                return (false, false, "强化前存档未同步，请重试");
            }
            // Reloads so the server's level for main is used. If that level differs, the user must
            // pick materials again.
            await LoadAsync(save);
            if (!Active || !Owns(save)) {
                return (false, false, "强化信息同步失败，请稍后重试");
            }
            if (main.devourLevel != before) {
                return (false, false, "已同步为 +" + main.devourLevel + "，请重新选择材料");
            }
            var request = SerializeRequest(requestId, hash, main.instanceId, before, selected, paid);
            // Set before the await: from here on an exception returns Unknown, because the server
            // may already have applied the upgrade.
            sent = true;
            var reply = await client.RequestAsync(Op, request, 8500);
            if (!Owns(save)) {
                return (false, false, "登录状态已变化，请重新登录核对");
            }
            // No reply, a negative code, or the Uncertain code leaves the result unknown.
            if (reply == null || reply.code < 0 || reply.code == Uncertain) {
                return Unknown();
            }
            if (reply.code != 0) {
                // This particular message triggers a reload, so local levels catch up before the
                // error is shown.
                if (reply.msg != null && reply.msg.Contains("强化等级已变化")) {
                    await LoadAsync(save);
                }
                return (false, false, reply.msg);
            }
            var receipt = JsonConvert.DeserializeObject<Receipt>(reply.data);
            // Every field must match. Before 3 with success needs after 4 and one more step;
            // before 3 with failure needs after 3 and the same steps. Paid requests must succeed.
            // Gold must equal the old gold less quote.Gold, and revision must be one higher. Apply
            // is evaluated last and runs only after all other checks pass.
            if (receipt == null ||
                receipt.requestId != requestId ||
                receipt.target != main.instanceId ||
                receipt.before != before ||
                receipt.after !=
                    before + (receipt.success ? 1 : 0) ||
                (paid && !receipt.success) ||
                !ValidReceiptSteps(main, receipt) ||
                receipt.materials == null ||
                !new HashSet<string>(selected)
                    .SetEquals(receipt.materials) ||
                oldGold != save.gold || oldLegend != save.legend ||
                receipt.gold != oldGold - quote.Gold ||
                receipt.legend != oldLegend - quote.Factors ||
                receipt.revision != Revision(save) + 1 ||
                receipt.stones < 0 || receipt.diamonds < 0 ||
                !Apply(save, main, materials, receipt)) {
                return Unknown();
            }
            return (true, receipt.success, null);
        } catch (Exception exception) {
            Debug.LogWarning("[EquipmentDevour] 提交：" + exception.Message);
            // A failure before sending returns a retry message. After sending, while this account
            // still owns the save, the result is unknown.
            return sent && Owns(save)
                ? Unknown()
                : (false, false, "提交前存档未同步，请重试");
        } finally {
            CloudSaveManager.EndOperationCheckpoint(localCheckpoint);
        }
    }

    /// <summary>
    /// The payload is sent as version 2 and includes the checkpoint hash alongside the target,
    /// level, materials and paid flag.
    /// </summary>
    internal static string SerializeRequest(
        string id,
        string hash,
        string target,
        int level,
        string[] materials,
        bool paid) {
        return JsonConvert.SerializeObject(new {
            version = 2,
            requestId = id,
            saveHash = hash,
            target,
            before = level,
            materials,
            paid,
        });
    }

    /// <summary>
    /// Steps must be valid for the new level, and the old steps must be an exact prefix. For
    /// example, 2 old steps and a success need 3 new steps whose first 2 are identical.
    /// </summary>
    private static bool ValidReceiptSteps(
        ItemInstance item,
        Receipt receipt) {
        if (!EquipmentDevourGrowth.Valid(
            (int)item.itemType,
            receipt.after,
            receipt.steps)) {
            return false;
        }
        var old = item.devourSteps ?? Array.Empty<int[]>();
        var next = receipt.steps ?? Array.Empty<int[]>();
        return next.Length == old.Length +
            (receipt.success ? 1 : 0) &&
            old.Zip(next, (left, right) =>
                left.SequenceEqual(right)).All(equal => equal);
    }

    /// <summary>
    /// Blocks Active until the next LoadAsync, so no further upgrade goes out while the last one is
    /// unconfirmed.
    /// </summary>
    private static (bool, bool, string) Unknown() {
        needsSync = true;
        return (false, false, "强化结果待同步，请重新登录核对");
    }

    /// <summary>
    /// A missing event dictionary or key counts as revision 0.
    /// </summary>
    private static int Revision(SavePlayer save) {
        int value;
        return save.eventDic != null && save.eventDic.TryGetValue(RevisionKey, out value) ? value : 0;
    }

    /// <summary>
    /// Status fields are filled by Newtonsoft.Json, matching the JSON by field name.
    /// </summary>
    private sealed class Status {
        public int protocol, stones;
        public long diamonds;
        public Dictionary<string, int> levels;
        public Dictionary<string, int[][]> steps;
        public string[] unavailable;
    }

    private sealed class Receipt {
        public string requestId;
        public string target;
        public bool success;
        public int before, after, gold, legend, stones, revision;
        public long diamonds;
        public string[] materials;
        public int[][] steps;
    }
}

internal static class EquipmentDevourParty {
    internal const int RightsOp = 9152;

    /// <summary>
    /// Players are keyed by account id, then by item instance id.
    /// </summary>
    private sealed class Rights {
        public int version, zoneId;
        public long recipient, roomId;
        public Dictionary<long, Dictionary<string, Part>> players;
    }

    internal sealed class Part {
        public string model;
        public int level;
        public int[][] steps;
    }

    private sealed class Owner {
        internal long Account;
    }

    /// <summary>
    /// A weak table, so tracking doesn't keep items alive. Each item maps to the account that
    /// brought it into battle.
    /// </summary>
    private static readonly ConditionalWeakTable<ItemInstance, Owner> owners = new ConditionalWeakTable<ItemInstance, Owner>();
    private static Rights rights;

    /// <summary>
    /// Requires host mode, no world boss battle, and rights issued for this room, this server and
    /// this account.
    /// </summary>
    internal static bool Active => TeamBattleClient.IsHostMode && !WorldBossBattle.Active && rights != null && rights.roomId == TeamBattleClient.CurrentRoomId && rights.zoneId == NetSession.ServerId && rights.recipient == NetSession.AccountId;

    /// <summary>
    /// Accepts only version 1 for zone 1 on the current server, for this account, with a positive
    /// room and a player map. A rejected or malformed payload leaves the earlier rights in place.
    /// </summary>
    internal static void Accept(string json) {
        try {
            var candidate = JsonConvert.DeserializeObject<Rights>(json);
            if (candidate?.version != 1 ||
                candidate.zoneId != 1 ||
                candidate.zoneId != NetSession.ServerId ||
                candidate.recipient <= 0 ||
                candidate.recipient != NetSession.AccountId ||
                candidate.roomId <= 0 || candidate.players == null) {
                return;
            }
            rights = candidate;
        } catch (JsonException exception) {
            Debug.LogWarning("[EquipmentDevour] 组队强化回执格式错误：" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Clearing rights makes Active false, so Find returns null for every item.
    /// </summary>
    internal static void Reset() => rights = null;

    /// <summary>
    /// Only online, non-PvP player units are tracked. Each call binds the unit's items to the
    /// account, overwriting any earlier binding.
    /// </summary>
    internal static void Track(Battler unit, long account) {
        if (!SaveManager.OnlineMode || BattleRules.PvpMode || unit.battlerTeam != BattlerTeam.Player) {
            return;
        }
        void Bind(IEnumerable<ItemInstance> items) {
            if (items == null) {
                return;
            }
            foreach (var item in items) {
                if (item != null && !string.IsNullOrEmpty(item.instanceId)) {
                    owners.GetValue(item, _ => new Owner()).Account = account;
                }
            }
        }
        Bind(unit.actorStat?.equiped);
        var tank = unit.tankStat;
        if (tank == null) {
            return;
        }
        Bind(tank.holes);
        Bind(tank.computer);
        Bind(tank.engine);
        Bind(tank.items);
    }

    /// <summary>
    /// Needs Active, a tracked item, an entry under its owner's account whose model equals the item
    /// id, and a valid growth path. Any miss returns null, which Level treats as 0.
    /// </summary>
    internal static Part Find(ItemInstance item) {
        if (!Active || item == null || string.IsNullOrEmpty(item.instanceId) ||
            !owners.TryGetValue(item, out var owner) ||
            !rights.players.TryGetValue(owner.Account, out var parts) ||
            parts == null || !parts.TryGetValue(item.instanceId, out var value) ||
            value == null || value.model != item.id ||
            !EquipmentDevourGrowth.Valid(
                (int)item.itemType,
                value.level,
                value.steps)) {
            return null;
        }
        return value;
    }
}
