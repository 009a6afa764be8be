/*
 * Validates a server response for one income entry and applies the granted gold to the save
 * exactly once. Parse checks that the single granted item and the receipt agree with the entry,
 * and keeps the gold delta and fee revision. TryApply uses a revision counter stored in eventDic.
 * It adds the delta only when the receipt carries the next revision, and reports success again for
 * revisions already applied.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

internal readonly struct VerifiedIncomeReceipt {
    readonly long delta;
    readonly int revision;
    const string RevisionKey = "__market_fee_revision_v1";
    VerifiedIncomeReceipt(long delta, int revision) { this.delta = delta; this.revision = revision; }
    /// <summary>
    /// Accepts only JSON integer tokens; strings, floats or missing fields throw.
    /// </summary>
    static long Number(JObject json, string field) {
        if (json == null || json[field]?.Type != JTokenType.Integer) throw new InvalidDataException("收益回执格式不完整");
        return json[field].Value<long>();
    }
    internal static VerifiedIncomeReceipt Parse(VerifiedIncomeClient.Entry entry, JObject response) {
        // With acceptCanonical 1, a server-chosen amount passes if canonicalGold is 1 and the
        // grant is non-negative; otherwise reported and granted gold must both equal the entry's
        // gold. A non-empty rejected array also fails.
        if (!(response?["granted"] is JArray granted) || granted.Count != 1 || !(granted[0] is JObject e) ||
            (string)e["src"] != entry.src ||
            (entry.acceptCanonical != 1 && Number(e, "reportedGold") != entry.gold) ||
            (entry.acceptCanonical != 1 && Number(e, "grantedGold") != entry.gold) ||
            (entry.acceptCanonical == 1 && (Number(e, "canonicalGold") != 1 || Number(e, "grantedGold") < 0)) ||
            (response["rejected"] is JArray rejected && rejected.Count != 0))
            throw new InvalidDataException("金币收益尚未完整核对");
        if (!(response["verifiedIncomeReceipt"] is JObject receipt) || Number(receipt, "incomeProtocol") != 2 ||
            (string)receipt["reqId"] != entry.reqId || Number(receipt, "goldDelta") != Number(e, "grantedGold") ||
            Number(receipt, "balanceAfter") < 0 || Number(receipt, "balanceAfter") > int.MaxValue)
            throw new InvalidDataException("收益回执与原请求不一致");
        long delta = Number(e, "grantedGold");
        // checked throws if the revision exceeds int range; revision 0 is accepted only with zero
        // delta.
        int revision = checked((int)Number(receipt, "feeRevision"));
        if (revision < 0 || (delta > 0 && revision == 0)) throw new InvalidDataException("收益回执序号不可用");
        return new VerifiedIncomeReceipt(delta, revision);
    }
    internal bool TryApply(SavePlayer save) {
        int current = 0;
        if (save.eventDic != null) save.eventDic.TryGetValue(RevisionKey, out current);
        // Example with stored revision 4 and gold 100: revision 5 with delta 30 gives gold 130 and
        // stores 5, and applying it again returns true unchanged. Revision 7 returns false, as
        // does a zero delta with a newer revision.
        if (delta == 0 && revision > current) return false;
        if (revision > current) {
            if (revision != current + 1) return false;
            long next = checked(save.gold + delta);
            if (next < 0 || next > int.MaxValue) return false;
            save.eventDic = save.eventDic ?? new System.Collections.Generic.Dictionary<string, int>();
            save.gold = (int)next;
            save.eventDic[RevisionKey] = revision;
        }
        return true;
    }
}
