/*
 * Carries out server-side changes to the player's balance that must match the local save. Commit
 * holds an upload lease, prepares a save checkpoint, and sends the op with that checkpoint
 * attached. It then writes the receipt into the save inside a local batch and finally releases the
 * lease. Claim and ClaimAll call Commit with Credit as the receipt step; other callers pass their
 * own. Callback-based CloudSaveManager steps are wrapped in TaskCompletionSource, so the flow can
 * be awaited in order. done receives null on success or an error message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;

namespace GameHotfix
{
    /// <summary>
    /// 领取一封邮件（WorldBossEnergyScene 的礼物宝箱、邮件窗口调 Claim(mailId, done)）。按 CloudSaveManager 为邮件回执备好的流程走
    /// （交易行的改账也走同一流程，见 Commit）：
    ///   1. 占存档上传槽（CloudSaveManager.TryBeginOperationCheckpoint），备好这一刻的存档检查点（TryPrepareMailCheckpoint，
    ///      同时记下缺实例 ID 的装备 CaptureMissingMailEquipment）；
    ///   2. op 36 MailOpReq{id} 带上检查点：存档没变时 "archiveHash"，否则 "checkpoint":{data(压缩),zip:1,sign,gold,level,accountId}；
    ///   3. 回执 MailClaimResult{claimed,gold,legend,diamond,items:[ItemInstance JSON],unclaimed,authority[,equipmentIdPatches][,mailCommit]}
    ///      经 TryBeginCommittedMailReceipt 核对存档仍是检查点那一份后入账：金币/传说因子加到存档、物品进背包或仓库，
    ///      在 BeginMailReceiptLocalBatch 里存盘，TryCompleteMailReceiptLocalBatch 落盘后 done(true)；
    ///   4. 放开上传槽，存档尽快整份上传。任何一步失败 done(false)。
    /// 服务端须知：checkpoint 同 op 7 存档体；钻石只在服务端记账，这里不入存档。
    /// </summary>
    public static class MailFeature
    {
        const int OpMailClaim = 36, OpMailClaimAll = 37;
        const int TimeoutMs = 8000;

        public static void Claim(long mailId, Action<bool> done)
        {
            // A mail id of 0 or less fails at once without any request.
            if (mailId <= 0) { done?.Invoke(false); return; }
            // The error string becomes a bool: null means success.
            Commit(OpMailClaim, new JObject { ["id"] = mailId }, Credit, why => done?.Invoke(why == null));
        }

        /// <summary>一键领取（op 37，page 0 = 全部未领的）；done(null) 成功，否则是原因。</summary>
        public static void ClaimAll(Action<string> done)
        {
            Commit(OpMailClaimAll, new JObject { ["page"] = 0 }, Credit, done);
        }

        /// <summary>
        /// 带存档检查点的一次改账请求（领邮件、交易行上架 / 购买 / 下架 / 领货款都走这里）：body 补上检查点发 op，
        /// 回执交给 credit 记进存档（在邮件回执的本地批次里，之后存盘）；done(null) 成功，否则是原因。
        /// </summary>
        internal static async void Commit(int op, JObject body, Action<string> credit, Action<string> done)
        {
            string error = null;
            bool ok = false;
            // 0 means no lease is held; finally releases only a lease that was actually taken.
            int lease = 0;
            try
            {
                NetManager net = NetManager.Instance;
                if (net == null || !net.Connected) throw new InvalidOperationException("未连接服务器");
                lease = await TakeLease();
                if (lease == 0) throw new InvalidOperationException("存档正在同步，请稍后再试");

                // missing is filled by the capture callback during checkpoint preparation. If that
                // callback never runs it stays null, and AdoptEquipmentIds then does nothing.
                Dictionary<string, ItemInstance> missing = null;
                var prepared = new TaskCompletionSource<string[]>();
                // A false return means preparation could not start. Otherwise the result or error
                // arrives through the callbacks and becomes the task's result or exception.
                if (!CloudSaveManager.TryPrepareMailCheckpoint(
                        () => missing = CloudSaveManager.CaptureMissingMailEquipment(),
                        result => prepared.TrySetResult(result),
                        why => prepared.TrySetException(new InvalidOperationException(why))))
                    throw new InvalidOperationException("存档检查点未就绪");
                // Awaiting rethrows a preparation failure, which ends in the catch below.
                string[] checkpoint = await prepared.Task;

                NetMsg reply = await net.RequestAsync(op, WithCheckpoint(body, checkpoint), TimeoutMs);
                if (reply == null || reply.code != 0)
                    throw new InvalidOperationException(reply == null ? "无回包" : reply.msg);

                // applied finishes with true once the receipt is written and saved, or with false
                // when writing fails.
                var applied = new TaskCompletionSource<bool>();
                Action apply = () => ApplyReceipt(reply.data, missing, credit, applied);
                // Whether CloudSaveManager runs apply or it runs right here, Commit then waits on
                // applied.
                if (!CloudSaveManager.TryBeginCommittedMailReceipt(apply)) apply();   // 在服务器已记账：核对不了也照样入账
                ok = await applied.Task;
                if (!ok) error = "入账失败";
            }
            catch (Exception ex)
            {
                // Every failure ends here: no connection, no lease, checkpoint, reply or parse
                // errors. The message becomes done's argument.
                error = ex.Message;
                Debug.LogWarning("[Hotfix] op " + op + " 改账失败：" + ex.Message);
            }
            finally
            {
                // The lease is released on every path that took one, and the checkpoint is pushed
                // at once only after a successful write.
                if (lease != 0)
                {
                    CloudSaveManager.EndOperationCheckpoint(lease);
                    if (ok) CloudSaveManager.PushCheckpointNow();
                }
            }
            // done is called exactly once, after the lease has been released.
            done?.Invoke(error);
        }

        /// <summary>上传槽被自动存档占着时等它一会儿（最多 5 秒）。</summary>
        static async Task<int> TakeLease()
        {
            // 50 tries 100 ms apart give about 5 seconds; 0 is returned if no lease is granted.
            for (int i = 0; i < 50; i++)
            {
                int lease = CloudSaveManager.TryBeginOperationCheckpoint();
                if (lease != 0) return lease;
                await Task.Delay(100);
            }
            return 0;
        }

        /// <summary>checkpoint = TryPrepareMailCheckpoint 的结果：[json, 沿用的服务器存档哈希, 压缩体, 签名, 金币, 等级]。</summary>
        static string WithCheckpoint(JObject body, string[] checkpoint)
        {
            // If a server save hash can be reused, only the hash is sent; otherwise the full
            // compressed save is sent with its sign, gold and level. A non-numeric gold or level
            // throws and fails the Commit.
            if (checkpoint[1] != null)
                body["archiveHash"] = checkpoint[1];
            else
                body["checkpoint"] = new JObject
                {
                    ["data"] = checkpoint[2], ["zip"] = 1, ["sign"] = checkpoint[3],
                    ["gold"] = int.Parse(checkpoint[4]), ["level"] = int.Parse(checkpoint[5]), ["accountId"] = NetSession.AccountId
                };
            return body.ToString(Formatting.None);
        }

        static void ApplyReceipt(string data, Dictionary<string, ItemInstance> missing, Action<string> credit, TaskCompletionSource<bool> applied)
        {
            IDisposable batch = null;
            try
            {
                // Nothing is written when no save is open.
                if (Native.Save() == null) throw new InvalidOperationException("存档已关闭");
                // The order matters: the receipt is recorded, the batch opened, equipment IDs
                // adopted, then credit and save run inside the batch.
                CloudSaveManager.SetCommittedMailReceipt(data);
                batch = SaveManager.BeginMailReceiptLocalBatch();
                AdoptEquipmentIds(data, missing);
                credit(data);
                SaveManager.Save();
            }
            catch (Exception ex)
            {
                // On failure the open batch is disposed and false is reported.
                batch?.Dispose();
                Debug.LogWarning("[Hotfix] 回执入账失败：" + ex.Message);
                applied.TrySetResult(false);
                return;
            }
            // Completion of the batch reports through the callbacks. If there is no batch, or
            // completion cannot start, the batch is disposed and success is still reported, since
            // credit has already run.
            if (batch == null || !SaveManager.TryCompleteMailReceiptLocalBatch(batch,
                    () => applied.TrySetResult(true),
                    why => { Debug.LogWarning("[Hotfix] 回执落盘失败：" + why); applied.TrySetResult(false); }))
            {
                batch?.Dispose();
                applied.TrySetResult(true);
            }
        }

        /// <summary>回执 {gold, legend, items:[物品 JSON], itemJson} 记进存档：金币/传说因子加上，物品进背包或仓库，金币再按回执里的权威值对齐。</summary>
        internal static void Credit(string data)
        {
            SavePlayer save = Native.Save();
            JObject receipt = JObject.Parse(data);
            // Missing gold or legend counts as 0, and each result is clamped to 0..int.MaxValue:
            // 100 gold with -150 in the receipt gives 0.
            long gold = (long?)receipt["gold"] ?? 0, legend = (long?)receipt["legend"] ?? 0;
            save.gold = (int)Math.Clamp(save.gold + gold, 0L, int.MaxValue);
            save.legend = (int)Math.Clamp(save.legend + legend, 0L, int.MaxValue);
            // A missing items array counts as empty, and a single itemJson is added as one more
            // item.
            var items = receipt["items"] as JArray ?? new JArray();
            if (receipt["itemJson"] != null) items.Add(receipt["itemJson"]);
            foreach (JToken token in items)
            {
                // An item may come as a JSON string or as an inline object; both are deserialised
                // from text.
                string json = token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
                ItemInstance item = JsonConvert.DeserializeObject<ItemInstance>(json);
                // Items that deserialise to null are skipped.
                if (item != null) ItemGrant.GrantToBagOrWarehouse(item);
            }
            // 回执里的金币权威值就是这一笔之后的余额
            EconomyAuthorityClient.SaveReceipt(data, save.gold);
        }

        /// <summary>回执若带 equipmentIdPatches（路径同 EquipmentIdAdopter），只写给检查点那一刻缺实例 ID 的那几件。</summary>
        static void AdoptEquipmentIds(string data, Dictionary<string, ItemInstance> missing)
        {
            // With no equipment captured as missing, patches are ignored.
            if (missing == null || missing.Count == 0) return;
            var patches = JsonUtility.FromJson<EquipmentIdAdopter.PatchResp>(data);
            if (patches == null || patches.equipmentIdPatches == null) return;
            foreach (EquipmentIdAdopter.Patch p in patches.equipmentIdPatches)
            {
                ItemInstance item;
                // A patch is used only if it has a path and an instanceId and its path was
                // captured as missing.
                if (p == null || string.IsNullOrEmpty(p.path) || string.IsNullOrEmpty(p.instanceId) || !missing.TryGetValue(p.path, out item)) continue;
                item.instanceId = p.instanceId;
                // Affix fields are overwritten only when given: an empty affixId or a negative
                // affixStar keeps the current value.
                if (!string.IsNullOrEmpty(p.affixId)) item.affixId = p.affixId;
                if (p.affixStar >= 0) item.affixStar = p.affixStar;
            }
        }
    }
}
