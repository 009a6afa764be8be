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
    /// 领取一封邮件（WorldBossEnergyScene 的礼物宝箱调 Claim(mailId, done)）。按 CloudSaveManager 为邮件回执备好的流程走：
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
        const int OpMailClaim = 36;
        const int TimeoutMs = 8000;

        public static void Claim(long mailId, Action<bool> done)
        {
            ClaimAsync(mailId, done);
        }

        static async void ClaimAsync(long mailId, Action<bool> done)
        {
            bool ok = false;
            int lease = 0;
            try
            {
                NetManager net = NetManager.Instance;
                if (mailId <= 0 || net == null || !net.Connected) throw new InvalidOperationException("未连接服务器");
                lease = await TakeLease();
                if (lease == 0) throw new InvalidOperationException("存档正在同步，请稍后再试");

                Dictionary<string, ItemInstance> missing = null;
                var prepared = new TaskCompletionSource<string[]>();
                if (!CloudSaveManager.TryPrepareMailCheckpoint(
                        () => missing = CloudSaveManager.CaptureMissingMailEquipment(),
                        result => prepared.TrySetResult(result),
                        why => prepared.TrySetException(new InvalidOperationException(why))))
                    throw new InvalidOperationException("存档检查点未就绪");
                string[] checkpoint = await prepared.Task;

                NetMsg reply = await net.RequestAsync(OpMailClaim, ClaimBody(mailId, checkpoint), TimeoutMs);
                if (reply == null || reply.code != 0)
                    throw new InvalidOperationException(reply == null ? "无回包" : reply.code + " " + reply.msg);

                var applied = new TaskCompletionSource<bool>();
                Action apply = () => ApplyReceipt(reply.data, missing, applied);
                if (!CloudSaveManager.TryBeginCommittedMailReceipt(apply)) apply();   // 邮件在服务器已领走：核对不了也照样入账
                ok = await applied.Task;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Hotfix] 领取邮件 " + mailId + " 失败：" + ex.Message);
            }
            finally
            {
                if (lease != 0)
                {
                    CloudSaveManager.EndOperationCheckpoint(lease);
                    if (ok) CloudSaveManager.PushCheckpointNow();
                }
            }
            done?.Invoke(ok);
        }

        /// <summary>上传槽被自动存档占着时等它一会儿（最多 5 秒）。</summary>
        static async Task<int> TakeLease()
        {
            for (int i = 0; i < 50; i++)
            {
                int lease = CloudSaveManager.TryBeginOperationCheckpoint();
                if (lease != 0) return lease;
                await Task.Delay(100);
            }
            return 0;
        }

        /// <summary>checkpoint = TryPrepareMailCheckpoint 的结果：[json, 沿用的服务器存档哈希, 压缩体, 签名, 金币, 等级]。</summary>
        static string ClaimBody(long mailId, string[] checkpoint)
        {
            var body = new JObject { ["id"] = mailId };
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

        static void ApplyReceipt(string data, Dictionary<string, ItemInstance> missing, TaskCompletionSource<bool> applied)
        {
            IDisposable batch = null;
            try
            {
                SavePlayer save = Native.Save();
                if (save == null) throw new InvalidOperationException("存档已关闭");
                CloudSaveManager.SetCommittedMailReceipt(data);
                batch = SaveManager.BeginMailReceiptLocalBatch();
                JObject receipt = JObject.Parse(data);
                AdoptEquipmentIds(data, missing);
                long gold = (long?)receipt["gold"] ?? 0, legend = (long?)receipt["legend"] ?? 0;
                save.gold = (int)Math.Clamp(save.gold + gold, 0L, int.MaxValue);
                save.legend = (int)Math.Clamp(save.legend + legend, 0L, int.MaxValue);
                foreach (JToken token in receipt["items"] as JArray ?? new JArray())
                {
                    string json = token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
                    ItemInstance item = JsonConvert.DeserializeObject<ItemInstance>(json);
                    if (item != null) ItemGrant.GrantToBagOrWarehouse(item);
                }
                // 回执里的金币权威值就是领完之后的余额
                EconomyAuthorityClient.SaveReceipt(data, save.gold);
                SaveManager.Save();
            }
            catch (Exception ex)
            {
                batch?.Dispose();
                Debug.LogWarning("[Hotfix] 邮件回执入账失败：" + ex.Message);
                applied.TrySetResult(false);
                return;
            }
            if (batch == null || !SaveManager.TryCompleteMailReceiptLocalBatch(batch,
                    () => applied.TrySetResult(true),
                    why => { Debug.LogWarning("[Hotfix] 邮件回执落盘失败：" + why); applied.TrySetResult(false); }))
            {
                batch?.Dispose();
                applied.TrySetResult(true);
            }
        }

        /// <summary>回执若带 equipmentIdPatches（路径同 EquipmentIdAdopter），只写给检查点那一刻缺实例 ID 的那几件。</summary>
        static void AdoptEquipmentIds(string data, Dictionary<string, ItemInstance> missing)
        {
            if (missing == null || missing.Count == 0) return;
            var patches = JsonUtility.FromJson<EquipmentIdAdopter.PatchResp>(data);
            if (patches == null || patches.equipmentIdPatches == null) return;
            foreach (EquipmentIdAdopter.Patch p in patches.equipmentIdPatches)
            {
                ItemInstance item;
                if (p == null || string.IsNullOrEmpty(p.path) || string.IsNullOrEmpty(p.instanceId) || !missing.TryGetValue(p.path, out item)) continue;
                item.instanceId = p.instanceId;
                if (!string.IsNullOrEmpty(p.affixId)) item.affixId = p.affixId;
                if (p.affixStar >= 0) item.affixStar = p.affixStar;
            }
        }
    }
}
