// Part of the game-server stand-in: the cloud archive. 8 load {zip} -> {exists, data, zip, gold, level, updatedAtMs,
// goldIncomeProtocol, mailCheckpointProtocol, mailCheckpointHash}; 7 save {data, gold, level, sign, zip, accountId}: the body must belong to the session's account
// and carry SaveSigner's signature of the uncompressed JSON (SaveCodec's gzip+base64 when zip = 1), else 1301;
// the reply carries marketCheckpointHash (ArchiveHash of the stored JSON) and equipmentIdPatches [{path, instanceId}]: an
// instance id issued to each piece of equipment the archive holds without one (EquipmentIdAdopter writes them back).
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        /// <summary>The verified-income protocol this server speaks (VerifiedIncomeClient accepts 2).</summary>
        const int IncomeProtocol = 2;

        void RegisterArchiveOps()
        {
            m_Ops[8] = LoadArchive;
            m_Ops[7] = SaveArchive;
        }

        internal static string SignKey { get { return Environment.GetEnvironmentVariable("PROGRAM_SAVE_SIGN_KEY") ?? "hunter-cloud-save-v1"; } }

        internal static string Sign(string json)
        {
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(SignKey)))
                return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(json))).ToLowerInvariant();
        }

        internal static string Decompress(string b64)
        {
            using (var src = new GZipStream(new MemoryStream(Convert.FromBase64String(b64)), CompressionMode.Decompress))
            using (var r = new StreamReader(src, Encoding.UTF8)) return r.ReadToEnd();
        }

        internal static string Compress(string text)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal, true)) { var b = Encoding.UTF8.GetBytes(text); gz.Write(b, 0, b.Length); }
            return Convert.ToBase64String(ms.ToArray());
        }

        Reply LoadArchive(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account.archive;
            bool wantZip = ((int?)d["zip"] ?? 0) == 1;
            if (a == null)
                return Reply.Ok(new { exists = false, data = "", zip = wantZip ? 1 : 0, gold = 0, level = 0, updatedAtMs = 0L, goldIncomeProtocol = IncomeProtocol });
            string json = a.zip == 1 ? Decompress(a.data) : a.data;
            return Reply.Ok(new
            {
                exists = true, data = wantZip ? Compress(json) : json, zip = wantZip ? 1 : 0,
                gold = a.gold, level = a.level, updatedAtMs = a.updatedAtMs, goldIncomeProtocol = IncomeProtocol,
                mailCheckpointProtocol = 1, mailCheckpointHash = ArchiveHash(json)
            });
        }

        Reply SaveArchive(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            if (((long?)d["accountId"] ?? 0) != s.Account.id) return Reply.Err(1301, "存档不属于当前账号");
            string data = (string)d["data"] ?? "";
            int zip = (int?)d["zip"] ?? 0;
            string json;
            try { json = zip == 1 ? Decompress(data) : data; }
            catch (Exception) { return Reply.Err(1301, "存档数据损坏"); }
            if (json.Length == 0 || (string)d["sign"] != Sign(json)) return Reply.Err(1301, "存档签名无效");
            s.Account.archive = new Archive { data = data, zip = zip, sign = (string)d["sign"], gold = (int?)d["gold"] ?? 0, level = (int?)d["level"] ?? 0, updatedAtMs = Store.NowMs() };
            var patches = new JArray();
            JObject save = null;
            try { save = JObject.Parse(json); } catch (Exception) { }
            foreach (var (path, item, _) in ArchiveItems(save))
            {
                string itemId = (string)item["id"];
                if (!string.IsNullOrEmpty((string)item["instanceId"]) || !Catalog.IsEquipment(Data.TypeOf(itemId))) continue;
                string id = NewInstanceId();
                RegisterInstance(s.Account, id, itemId, (string)item["affixId"], (int?)item["affixStar"] ?? 0, "checkpoint");
                patches.Add(new JObject { ["path"] = path, ["instanceId"] = id });
            }
            Save();
            return Reply.Ok(new { updatedAtMs = s.Account.archive.updatedAtMs, marketCheckpointHash = ArchiveHash(json), equipmentIdPatches = patches });
        }
    }
}
