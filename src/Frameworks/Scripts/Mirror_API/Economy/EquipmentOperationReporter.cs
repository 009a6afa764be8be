/*
 * Records equipment operations in online mode and delivers them to the server one at a time. Begin
 * captures the item's state before an operation. Complete fills in the after state and costs,
 * appends the report to a queue bound to the current account and server, writes that queue to a
 * JSON file named after that server and account, and starts sending. Update keeps draining the
 * head of the queue while the economy client is Ready. A report leaves the queue and the file once
 * the server replies with a non-negative code.
 */
using System; using System.Collections.Generic; using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia
{
    [Serializable] public sealed class EquipmentOperationReport
    {
        public string reqId, op, instanceId, itemId, affixBefore, affixAfter, note;
        public int starBefore, starAfter, costStone; public long costGold, costLegend, costDiamond;
        public string[] consumed;
    }

    // Tied to the selected account and server; pending reports are kept on disk until the server answers.
    public sealed class EquipmentOperationReporter : MonoBehaviour
    {
        private static EquipmentOperationReporter instance;
        /// <summary>
        /// owner and zone name the loaded queue, sending blocks overlapping Drain calls, and next
        /// is the earliest real time at which Update may send again.
        /// </summary>
        private long owner; private int zone; private bool sending; private float next;
        private string path; private readonly List<EquipmentOperationReport> pending = new List<EquipmentOperationReport>();
        private void Awake() { instance = this; }
        private void OnDestroy() { if (instance == this) instance = null; }
        /// <summary>
        /// Offline always passes. Online, an item without an instanceId is refused: a save and a
        /// checkpoint push are started and the player is asked to retry.
        /// </summary>
        public static bool Ready(ItemInstance item)
        {
            if (!SaveManager.OnlineMode) return true;
            if (item != null && !string.IsNullOrEmpty(item.instanceId)) return true;
            SaveManager.Save();
            CloudSaveManager.PushCheckpointNow();
            HotfixBridge.Tip("装备数据正在同步，请稍后再试");
            return false;
        }
        public static EquipmentOperationReport Begin(string op, ItemInstance item)
        {
            // Returns null when offline or without an item, and Complete ignores a null report;
            // each report gets a fresh GUID-based reqId.
            if (!SaveManager.OnlineMode || item == null) return null;
            return new EquipmentOperationReport
            { reqId = "eo-" + Guid.NewGuid().ToString("N"), op = op, instanceId = item.instanceId,
              itemId = item.id, starBefore = item.affixStar, affixBefore = item.affixId,
              consumed = new string[0], note = "" };
        }
        public static void Complete(EquipmentOperationReport r, ItemInstance item,
            long gold, long legend, string[] consumed = null)
        {
            // item must be non-null here because its after state is read.
            if (r == null || instance == null) return;
            r.starAfter = item.affixStar; r.affixAfter = item.affixId;
            r.costGold = gold; r.costLegend = legend; if (consumed != null) r.consumed = consumed;
            // Bind runs first so the report joins the current account's queue, and Persist runs
            // before sending so the report is reloaded after a restart.
            instance.Bind(); instance.pending.Add(r); instance.Persist();
            // Resetting next lets Update send on its next frame if the Drain below is skipped.
            instance.next = 0f;
            if (EconomyAuthorityClient.Ready && !instance.sending) _ = instance.Drain();
        }
        private void Bind()
        {
            // Switching account or server discards the in-memory queue and loads the other pair's
            // file; if that file fails to parse, the queue stays empty and the error is logged.
            if (owner == NetSession.AccountId && zone == NetSession.ServerId) return;
            owner = NetSession.AccountId; zone = NetSession.ServerId; pending.Clear();
            path = System.IO.Path.Combine(Application.persistentDataPath,
                "equipment-operations-" + zone + "-" + owner + ".json");
            if (System.IO.File.Exists(path)) try { pending.AddRange(
                    JsonConvert.DeserializeObject<List<EquipmentOperationReport>>(System.IO.File.ReadAllText(path)) ?? new List<EquipmentOperationReport>()); }
                catch (Exception e) { Debug.LogError("[装备上报] 待确认记录无法读取：" + e.Message); }
        }
        private void Persist()
        {
            try {
                // The queue is written to a temp file first, then swapped or moved into place, so
                // an interrupted write leaves the earlier file whole.
                var tmp = path + ".tmp"; System.IO.File.WriteAllText(tmp, JsonConvert.SerializeObject(pending));
                if (System.IO.File.Exists(path)) System.IO.File.Replace(tmp, path, null); else System.IO.File.Move(tmp, path);
            } catch (Exception e) { Debug.LogError("[装备上报] 记录保存失败：" + e.Message); }
        }
        private void Update()
        {
            if (!EconomyAuthorityClient.Ready || sending) return; Bind();
            if (pending.Count > 0 && Time.realtimeSinceStartup >= next) _ = Drain();
        }
        private async Task Drain()
        {
            // Only the head is sent. next is set before the await, so after any attempt the
            // following one waits ten seconds unless Complete resets it.
            sending = true; var r = pending[0]; long o = owner; int z = zone; next = Time.realtimeSinceStartup + 10f;
            try {
                var rsp = await NetManager.Instance.RequestAsync(94, r, 8000);
                // Ignore the answer if the account or server changed while it was in flight.
                if (o != NetSession.AccountId || z != NetSession.ServerId) return;
                // A null reply or a negative code keeps the report for a retry; any other code
                // removes it, and a nonzero code is logged as an error.
                if (rsp == null || rsp.code < 0) return;
                if (rsp.code != 0) Debug.LogError("[装备上报] 服务端拒绝：" + rsp.msg);
                pending.Remove(r); Persist();
            } catch (Exception e) { Debug.LogWarning("[装备上报] 等待重试：" + e.Message); }
            finally { sending = false; }
        }
    }
}
