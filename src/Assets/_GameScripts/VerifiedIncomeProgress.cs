/*
 * Saves and replays the save-file progress behind a single-proof income entry. Capture reads the
 * proof id, of the form income-{src}-{cycle}:{id}, and records the matching finished task,
 * gold-claimed bounty or set of positive event flags as compact JSON. It returns null for entries
 * it does not handle and throws when the progress is not yet in the save. Restore parses that
 * snapshot, checks it still matches the entry and the current cycle, and merges it back without
 * undoing progress the save already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static class VerifiedIncomeProgress {
    internal static string Capture(VerifiedIncomeClient.Entry entry, SavePlayer save) {
        if (entry.proofIds.Length != 1 || save == null) return null;
        // Example: src task, cycle 2 and proof income-task-2:q7 give id q7; a proof from another
        // cycle or source fails the prefix test and returns null.
        string prefix = "income-" + entry.src + "-" + save.gameZhoumu + ":";
        if (!entry.proofIds[0].StartsWith(prefix, StringComparison.Ordinal)) return null;
        string id = entry.proofIds[0].Substring(prefix.Length);
        JObject snapshot = new JObject { ["cycle"] = save.gameZhoumu, ["source"] = entry.src, ["id"] = id };
        if (entry.src == "task") {
            // A missing finished task throws, unlike the null returns for unsupported entries.
            TaskInstance value = save.tasks?.FirstOrDefault(x => x.id == id && x.taskStat == TaskStat.Finished);
            if (value == null) throw new InvalidOperationException("任务完成进度尚未保存");
            snapshot["task"] = JObject.FromObject(value);
        } else if (entry.src == "bounty") {
            WantedRecord value = save.wantedRecords?.FirstOrDefault(x => x.wantedId == id && x.receiveGold);
            if (value == null) throw new InvalidOperationException("赏金领取进度尚未保存");
            snapshot["wanted"] = JObject.FromObject(value);
        } else if (entry.src == "event") {
            JObject events = new JObject();
            foreach (var pair in save.eventDic) {
                // Copies every positive flag except keys starting with __, market, mail or
                // battle_settlement_; the __ rule keeps the receipt revision counter out of the
                // snapshot.
                if (pair.Value > 0 && !pair.Key.StartsWith("__", StringComparison.Ordinal) &&
                    !pair.Key.StartsWith("market", StringComparison.Ordinal) &&
                    !pair.Key.StartsWith("mail", StringComparison.Ordinal) &&
                    !pair.Key.StartsWith("battle_settlement_", StringComparison.Ordinal))
                    events[pair.Key] = pair.Value;
            }
            // The snapshot is valid only if the entry's own event id is among the copied positive
            // flags.
            if (events[id] == null || (int)events[id] <= 0) throw new InvalidOperationException("宝箱进度尚未保存");
            snapshot["events"] = events;
        } else return null;
        return snapshot.ToString(Formatting.None);
    }
    internal static void Restore(VerifiedIncomeClient.Entry entry, SavePlayer save) {
        if (string.IsNullOrEmpty(entry.progressSnapshot)) return;
        JObject snapshot = JObject.Parse(entry.progressSnapshot);
        int cycle = (int)snapshot["cycle"];
        string source = (string)snapshot["source"];
        string id = (string)snapshot["id"];
        // The proof id is rebuilt from the snapshot and must equal the entry's; on any mismatch it
        // throws, and the message says the pending record is kept.
        if (cycle != save.gameZhoumu || source != entry.src || entry.proofIds.Length != 1 ||
            entry.proofIds[0] != "income-" + source + "-" + cycle + ":" + id)
            throw new InvalidDataException("待入账进度与当前周目不一致，原记录已保留");
        if (source == "task") {
            TaskInstance value = snapshot["task"].ToObject<TaskInstance>();
            if (value.id != id || value.taskStat != TaskStat.Finished) throw new InvalidDataException("任务进度记录不完整");
            save.tasks = save.tasks ?? new List<TaskInstance>();
            // A missing task is added, and one below Finished is replaced; an existing Finished or
            // later task is left unchanged.
            int index = save.tasks.FindIndex(x => x.id == id);
            if (index < 0) { save.tasks.Add(value); return; }
            if (save.tasks[index].taskStat < TaskStat.Finished) { save.tasks[index] = value; return; }
        } else if (source == "bounty") {
            WantedRecord value = snapshot["wanted"].ToObject<WantedRecord>();
            if (value.wantedId != id || !value.receiveGold) throw new InvalidDataException("赏金进度记录不完整");
            save.wantedRecords = save.wantedRecords ?? new List<WantedRecord>();
            WantedRecord current = save.wantedRecords.FirstOrDefault(x => x.wantedId == id);
            // An existing record only gets receiveGold set, keeping its other fields.
            if (current == null) save.wantedRecords.Add(value);
            else current.receiveGold = true;
        } else if (source == "event") {
            save.eventDic = save.eventDic ?? new Dictionary<string, int>();
            foreach (var pair in (JObject)snapshot["events"]) {
                // Applies the same prefix filter as Capture to keys read back from the snapshot.
                if (pair.Key.StartsWith("__", StringComparison.Ordinal) ||
                    pair.Key.StartsWith("market", StringComparison.Ordinal) ||
                    pair.Key.StartsWith("mail", StringComparison.Ordinal) ||
                    pair.Key.StartsWith("battle_settlement_", StringComparison.Ordinal)) continue;
                int value = (int)pair.Value;
                // A missing key reads as 0, and only a larger value is written, so a restore never
                // lowers a flag.
                save.eventDic.TryGetValue(pair.Key, out int current);
                if (value > current) save.eventDic[pair.Key] = value;
            }
        }
    }
}
