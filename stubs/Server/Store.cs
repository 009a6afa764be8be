// Part of the game-server stand-in: what the server keeps (accounts, tokens, archives, names, per-account and
// world state), saved as one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    class Account
    {
        public long id;
        public string username, passwordHash, salt, inviteCode, invitedBy, displayName = "", deviceId;
        public int inviteeCount;
        public long createdMs;
        public Archive archive;
        /// <summary>Per-feature state of this account (wallets, grants, world boss, Solu chapter ...).</summary>
        public JObject state = new JObject();
    }

    class Archive
    {
        public string data, sign;
        public int zip, gold, level;
        public long updatedAtMs;
    }

    class Store
    {
        public long nextAccountId = 10001;
        public List<Account> accounts = new List<Account>();
        /// <summary>Server-wide state (world boss, chat history, market ...).</summary>
        public JObject world = new JObject();
        /// <summary>Login tokens (token -> account) and resume tokens (token -> account, expiry).</summary>
        public Dictionary<string, long> tokens = new Dictionary<string, long>();
        public Dictionary<string, (long account, long until)> resume = new Dictionary<string, (long, long)>();

        [JsonIgnore] string m_Path;
        [JsonIgnore] public readonly object Lock = new object();

        public static Store Load(string path)
        {
            var s = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
            s.m_Path = path;
            return s;
        }

        public void Save()
        {
            lock (Lock) File.WriteAllText(m_Path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public Account ByName(string username) { return accounts.FirstOrDefault(a => string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase)); }
        public Account ById(long id) { return accounts.FirstOrDefault(a => a.id == id); }
        public Account ByInvite(string code) { return accounts.FirstOrDefault(a => a.inviteCode == code); }
        public Account ByDisplayName(string name) { return accounts.FirstOrDefault(a => a.displayName == name); }

        public static string NewToken() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(); }

        public static string Hash(string password, string salt)
        {
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password))).ToLowerInvariant();
        }

        public static long NowMs() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }
}
