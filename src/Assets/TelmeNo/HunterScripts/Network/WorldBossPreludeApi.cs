/*
 * Serializable request and response shapes for the prelude ("Dz") server calls, plus a thin client
 * that sends each call by message id through a WorldBossClient. Methods that take arguments check
 * their ranges before sending. Two static helpers read server receipts: one checks a battle result
 * against the local win flag, and one removes the consumed amount of a submitted item from the
 * local save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorsaVia.WorldBoss {
    [Serializable]
    public sealed class DzActivity { public bool enabled, inWindow; public int stage, weaponAttrCount, humanWeaponNeed, tankWeaponNeed, rewardItemNum; public string stageName, notice, rewardItemId; public long startAt, endAt; }

    [Serializable]
    public sealed class DzProgress {
        public bool hospitalClue; public int storyFlowVersion; public long inventoryRevision; public DzBagItem[] bagItems;
        public ItemInstance[] grantedInstances;
        public int step, weaponHave, weaponNeed, shardCount, humanHave, humanNeed, tankHave, tankNeed, rewardItemNum;
        public string stepName, objective, needSubmitItemId, humanAttrs, tankAttrs, rewardItemId;
        public bool hasPowerless, hasAnger, canClaim, claimed;
    }

    [Serializable]
    public sealed class DzShadow { public int index, shard, state, respawnInSec; public string mapId; public float x, y; }
    [Serializable]
    public sealed class DzShadows { public int stage; public DzShadow[] shadows; }
    [Serializable]
    public sealed class DzEngage { public bool ok; public string token, message; }
    [Serializable]
    public sealed class DzResult {
        public bool treasureClaimed; public int storyFlowVersion; public long inventoryRevision; public DzBagItem[] bagItems;
        public ItemInstance[] grantedInstances;
        public long goldGranted, expGranted;
        public bool replay, ok; public string dropItemId, dropToken, resultToken, message; public int step;
    }

    [Serializable]
    public sealed class DzStep {
        public int storyFlowVersion; public long inventoryRevision; public DzBagItem[] bagItems;
        public bool ok; public int step, consumedNum, humanHave, humanNeed, tankHave, tankNeed; public string stepName, message, consumedItemId;
        public ItemInstance[] grantedInstances;
    }
    [Serializable]
    public sealed class DzCollection {
        public int need, have, step, humanHave, humanNeed, tankHave, tankNeed, source;
        public string[] attrs, humanAttrs, humanMissing, tankAttrs, tankMissing;
        public bool complete;
    }
    [Serializable]
    public sealed class DzReward { public bool ok; public string rewardItemId, message; public int rewardItemNum; }
    [Serializable]
    public sealed class DzRed { public bool red; public int step; }
    [Serializable]
    public sealed class DzBagItem { public string id, location; public int num; }

    public sealed class WorldBossPreludeApi {
        private readonly WorldBossClient wire;
        /// <summary>
        /// A client is required; a null one fails here instead of on the first call.
        /// </summary>
        public WorldBossPreludeApi(WorldBossClient client) { wire = client ?? throw new ArgumentNullException(nameof(client)); }

        public System.Threading.Tasks.Task<DzActivity> Activity() => wire.Call<DzActivity>(WbMessageId.DzActivityReq);
        public System.Threading.Tasks.Task<DzProgress> Progress() => wire.Call<DzProgress>(WbMessageId.DzProgressReq);
        public System.Threading.Tasks.Task<DzStep> Step(int step, string from) {
            // Only story steps 1 to 7 can be sent.
            if (step < 1 || step > 7) throw new ArgumentOutOfRangeException(nameof(step));
            return wire.Call<DzStep>(WbMessageId.DzStepReq, new { step = step, from = from });
        }
        public System.Threading.Tasks.Task<DzShadows> Shadows() => wire.Call<DzShadows>(WbMessageId.DzShadowsReq, new { stage = 0 });
        public System.Threading.Tasks.Task<DzEngage> Engage(int index) {
            // Indexes 0 and 1 are the only ones accepted.
            if (index < 0 || index > 1) throw new ArgumentOutOfRangeException(nameof(index));
            return wire.Call<DzEngage>(WbMessageId.DzEngageReq, new { index = index });
        }
        public System.Threading.Tasks.Task<DzResult> Result(int index, string token, bool win, int rounds) {
            // A result needs the engage token and at least one round.
            if (index < 0 || index > 1 || string.IsNullOrEmpty(token) || rounds < 1) throw new ArgumentException("调查战回执不完整");
            return wire.Call<DzResult>(WbMessageId.DzResultReq, new { index = index, token = token, win = win, rounds = rounds });
        }
        private static string[] PropertyKeys(IEnumerable<AttackProperty> properties) {
            // Keys are indexed by the property's integer value, so "normal" at index 0 is never
            // sent.
            string[] keys = { "normal", "fire", "ice", "electric", "sound", "gas", "laser" };
            return (properties ?? Enumerable.Empty<AttackProperty>())
                .Where(p => (int)p >= 1 && (int)p <= 6).Distinct().OrderBy(p => (int)p).Select(p => keys[(int)p]).ToArray();
        }
        public System.Threading.Tasks.Task<DzCollection> Collection(IEnumerable<AttackProperty> human, IEnumerable<AttackProperty> tank)
            => wire.Call<DzCollection>(WbMessageId.DzCollectReq, new { human = PropertyKeys(human), tank = PropertyKeys(tank) });
        public System.Threading.Tasks.Task<DzCollection> Collection(string[] confirmedPropertyIds) {
            if (confirmedPropertyIds == null || confirmedPropertyIds.Any(string.IsNullOrWhiteSpace)) throw new ArgumentException("属性编码未确认");
            // Blank ids are rejected and duplicates removed before sending.
            return wire.Call<DzCollection>(WbMessageId.DzCollectReq, new { properties = confirmedPropertyIds.Distinct().ToArray() });
        }
        public System.Threading.Tasks.Task<DzReward> Claim() => wire.Call<DzReward>(WbMessageId.DzClaimReq);
        public System.Threading.Tasks.Task<DzRed> Red() => wire.Call<DzRed>(WbMessageId.DzRedReq);

        /// <summary>
        /// A win needs ok from the server, while a loss is valid only when nothing dropped.
        /// </summary>
        public static bool ValidBattleResult(bool won, DzResult result) => result != null &&
            (won ? result.ok : string.IsNullOrEmpty(result.dropItemId));

        public static int ConsumeSubmittedItem(SavePlayer save, DzStep receipt, int requestedStep, string expectedItem) {
            // Nothing is removed unless the receipt is ok, matches the requested step and names
            // the expected item with a positive amount.
            if (save == null || receipt == null || !receipt.ok || receipt.step != requestedStep ||
                receipt.consumedNum <= 0 || string.IsNullOrEmpty(expectedItem) || receipt.consumedItemId != expectedItem) return 0;
            int remaining = receipt.consumedNum;
            // Walking backwards keeps the indexes of unvisited entries valid after RemoveAt and
            // takes from the last stacks first.
            for (int i = save.items.Count - 1; i >= 0 && remaining > 0; i--) {
                ItemInstance item = save.items[i];
                if (item == null || item.id != expectedItem || item.num <= 0) continue;
                // For example, 5 consumed against stacks of 3 then 4 takes 4 from the last stack
                // and 1 from the first, leaving 2.
                int cut = Math.Min(remaining, item.num);
                item.num -= cut; remaining -= cut;
                if (item.num == 0) save.items.RemoveAt(i);
            }
            // Returns the amount actually removed; with only 3 owned and 5 consumed it returns 3.
            return receipt.consumedNum - remaining;
        }
    }
}
