// Part of the game-server stand-in: save recovery, asked from the login screen (no login needed).
// 110 submit SaveRecoverySubmitReq{accountId, username, displayName, level, gold, fileName, saveHash, saveJson,
//     newPassword, newPhone, contact, note, deviceId} -> SaveRecoverySubmitResult{requestId, message}: a local save
//     (SavePlayer JSON; saveHash its SHA-256 hex) to put back as the account's cloud archive.
// 111 claim SaveRecoveryClaimReq{username, displayName, newPassword, newPhone, contact, note, deviceId} -> the same
//     result: take the account back with a new password.
// 112 status SaveRecoveryStatusReq{accountIds, usernames} -> SaveRecoveryStatusResult{items:[{accountId, username,
//     status ("审核中" | "已通过" | "未通过", shown as is), note}]}, the latest request of each account asked for.
// The server decides at once when it can: a request from the device the account was registered on (and, for a claim,
// with the account's display name) is approved (已通过) — the save becomes the archive (unless the cloud archive is further
// along) and the new password is set; a request that does not match the account is refused (未通过); anything else waits
// (审核中) for someone to look at the server's state file.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const string RecoveryPending = "审核中", RecoveryApproved = "已通过", RecoveryRejected = "未通过";

        void RegisterRecoveryOps()
        {
            m_Ops[110] = (s, d) => RecoveryRequest(s, d, true);
            m_Ops[111] = (s, d) => RecoveryRequest(s, d, false);
            m_Ops[112] = RecoveryStatus;
        }

        JArray RecoveryRequests()
        {
            var r = World("recovery");
            if (!(r["requests"] is JArray l)) r["requests"] = l = new JArray();
            return l;
        }

        static bool GoodPassword(string p) { return p.Length >= 6 && p.Any(char.IsLetter) && p.Any(char.IsDigit); }

        Reply RecoveryRequest(Session s, JToken d, bool withSave)
        {
            string username = ((string)d["username"] ?? "").Trim(), device = (string)d["deviceId"] ?? "";
            string password = (string)d["newPassword"] ?? "", displayName = ((string)d["displayName"] ?? "").Trim();
            long accountId = withSave ? (long?)d["accountId"] ?? 0 : 0;
            if (password.Length > 0 && !GoodPassword(password)) return Reply.Err(1003, "新密码需 6 位以上，含字母和数字");
            var acct = accountId > 0 ? m_Store.ById(accountId) : m_Store.ByName(username);
            string saveJson = (string)d["saveJson"] ?? "";
            string status = RecoveryPending, note = "等待人工审核";
            if (acct == null) { status = RecoveryRejected; note = "账号不存在"; }
            else if (username.Length > 0 && !string.Equals(username, acct.username, StringComparison.OrdinalIgnoreCase)) { status = RecoveryRejected; note = "账号与编号不符"; }
            else if (withSave && (saveJson.Length == 0 || !string.Equals((string)d["saveHash"] ?? "", ArchiveHash(saveJson), StringComparison.OrdinalIgnoreCase)))
            { status = RecoveryRejected; note = "存档校验失败"; }
            else if (withSave && !IsJsonObject(saveJson)) { status = RecoveryRejected; note = "存档格式无法识别"; }
            else if (Online.Any(x => x.Account?.id == acct.id)) { status = RecoveryRejected; note = "该账号正在线上，请先下线"; }
            else if (device.Length > 0 && device == acct.deviceId && (withSave || (displayName.Length > 0 && displayName == acct.displayName)))
            {
                int level = (int?)d["level"] ?? 0;
                if (withSave && acct.archive != null && acct.archive.level > level) { status = RecoveryRejected; note = "云端存档进度更高，未覆盖"; }
                else
                {
                    status = RecoveryApproved;
                    note = withSave ? "存档已恢复" : "账号已找回";
                    if (withSave)
                        acct.archive = new Archive
                        {
                            data = saveJson, zip = 0, sign = Sign(saveJson),
                            gold = (int)Math.Clamp((long?)JObject.Parse(saveJson)["gold"] ?? (long?)d["gold"] ?? 0, 0, int.MaxValue),
                            level = level, updatedAtMs = Store.NowMs()
                        };
                    if (password.Length > 0)
                    {
                        acct.salt = Store.NewToken();
                        acct.passwordHash = Store.Hash(password, acct.salt);
                        note += "，新密码已生效";
                    }
                }
            }
            var list = RecoveryRequests();
            long requestId = ((long?)World("recovery")["nextId"] ?? 1);
            World("recovery")["nextId"] = requestId + 1;
            list.Add(new JObject
            {
                ["requestId"] = requestId, ["kind"] = withSave ? "save" : "claim", ["accountId"] = acct?.id ?? accountId,
                ["username"] = acct?.username ?? username, ["status"] = status, ["note"] = note, ["atMs"] = Store.NowMs(),
                ["fileName"] = (string)d["fileName"] ?? "", ["contact"] = (string)d["contact"] ?? "", ["newPhone"] = (string)d["newPhone"] ?? "",
                ["userNote"] = (string)d["note"] ?? "", ["deviceId"] = device,
                // a pending request keeps what an operator needs to finish it
                ["saveJson"] = status == RecoveryPending ? saveJson : ""
            });
            if (status == RecoveryPending && password.Length > 0)
            {
                var salt = Store.NewToken();
                var row = (JObject)list.Last;
                row["newSalt"] = salt;
                row["newPasswordHash"] = Store.Hash(password, salt);
            }
            while (list.Count > 1000) list.RemoveAt(0);
            Save();
            return Reply.Ok(new { requestId, message = status == RecoveryRejected ? "未通过：" + note : note });
        }

        static bool IsJsonObject(string s)
        {
            try { return JToken.Parse(s) is JObject; }
            catch (Exception) { return false; }
        }

        Reply RecoveryStatus(Session s, JToken d)
        {
            var ids = (d["accountIds"] as JArray)?.Select(x => (long)x).ToList() ?? new System.Collections.Generic.List<long>();
            var names = (d["usernames"] as JArray)?.Select(x => (string)x ?? "").ToList() ?? new System.Collections.Generic.List<string>();
            var items = RecoveryRequests()
                .Where(r => ids.Contains((long)r["accountId"]) || names.Any(n => string.Equals(n, (string)r["username"], StringComparison.OrdinalIgnoreCase)))
                .GroupBy(r => (long)r["accountId"] + "/" + ((string)r["username"]).ToLowerInvariant())
                .Select(g => g.Last())
                .Select(r => new JObject { ["accountId"] = r["accountId"], ["username"] = r["username"], ["status"] = r["status"], ["note"] = r["note"] });
            return Reply.Ok(new JObject { ["items"] = new JArray(items) });
        }
    }
}
