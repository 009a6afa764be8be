// Part of the game-server stand-in: what the server knows of the game's data (item prices and types, affix pools,
// enemy gold/exp/drop lists, tank part layouts) and of the players' cloud archives.
// The game data is read from the same places the game reads it: the resources folder (PROGRAM_SERVER_RESOURCES, else
// UNITY_RESOURCES, else src/Assets/Resources of this checkout: Prefab/Item, Prefab/AffixConfig, Prefab/EnemyConfig and
// Prefab/TankConfig prefabs as JSON views) and HotConfig.json of the patch package (items, enemies, affixes override
// or add). Item types and affix ids seen in the players' archives are added to what is known, so an item the data
// folders lack still has a type. Prices, enemy gold and drop lists come only from the game data: an item without a
// price is quoted as unknown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    class Catalog
    {
        /// <summary>ItemType as the client numbers it (ILRuntimeScript BaseSystem/Common/ItemEnum.cs).</summary>
        public static readonly string[] ItemTypes =
        {
            "HumanNormal", "HumanImportant", "HumanTool", "HumanRecover", "HumanBattle", "HumanWeapon", "HumanHelmet",
            "HumanArmor", "HumanCloth", "HumanGlove", "HumanShoe", "HumanJewelry", "TankArmor", "TankTool", "TankMain",
            "TankSecond", "TankSpecial", "TankComputer", "TankEngine", "TankAmmo"
        };
        public const int HumanWeapon = 5, HumanJewelry = 11, TankMain = 14, TankSpecial = 16, TankComputer = 17, TankEngine = 18;

        public class Item { public string id; public int type = -1; public int gold = -1; public int legendDropLevel = 1; }
        public class Enemy { public string id; public int level, gold, exp; public List<(string id, float rate)> drops = new List<(string, float)>(); }
        public class Tank { public string id; public string[] holes = new string[0], computer = new string[0], engine = new string[0]; public int[] holesAffixStar = new int[0]; }

        public readonly Dictionary<string, Item> Items = new Dictionary<string, Item>(StringComparer.Ordinal);
        public readonly Dictionary<string, Enemy> Enemies = new Dictionary<string, Enemy>(StringComparer.Ordinal);
        public readonly Dictionary<string, Tank> Tanks = new Dictionary<string, Tank>(StringComparer.Ordinal);
        /// <summary>Affix pools as DataUtil.InitAffixData groups them: weapon, computer, engine, armour.</summary>
        public readonly Dictionary<string, List<string>> Affixes = new Dictionary<string, List<string>>
        {
            ["weapon"] = new List<string>(), ["computer"] = new List<string>(), ["engine"] = new List<string>(), ["fangju"] = new List<string>()
        };

        public static bool IsEquipment(int type) { return (type >= HumanWeapon && type <= HumanJewelry) || (type >= TankMain && type <= TankEngine); }

        /// <summary>The affix pool of an item type (DataUtil.affixPool), or null.</summary>
        public List<string> AffixPool(int type)
        {
            if (type == HumanWeapon || (type >= TankMain && type <= TankSpecial)) return Affixes["weapon"];
            if (type > HumanWeapon && type <= HumanJewelry) return Affixes["fangju"];
            if (type == TankComputer) return Affixes["computer"];
            if (type == TankEngine) return Affixes["engine"];
            return null;
        }

        public int TypeOf(string itemId) { return itemId != null && Items.TryGetValue(itemId, out var i) ? i.type : -1; }

        /// <summary>NPC sell price of one piece (ItemData.GetSellGold: 40% of the price), or -1 when unknown.</summary>
        public int SellGold(string itemId)
        {
            return itemId != null && Items.TryGetValue(itemId, out var i) && i.gold >= 0 ? (int)(i.gold * 0.4f) : -1;
        }

        Item ItemFor(string id)
        {
            if (!Items.TryGetValue(id, out var i)) Items[id] = i = new Item { id = id };
            return i;
        }

        static int EnumValue(JToken t, string[] names)
        {
            if (t == null) return -1;
            if (t.Type == JTokenType.Integer) return (int)t;
            return Array.IndexOf(names, (string)t);
        }

        static JObject Component(JToken node, string type)
        {
            if (!(node is JObject o)) return null;
            foreach (var c in o["components"] as JArray ?? new JArray())
                if (c is JObject co && ((string)co["type"] == type || ((string)co["type"] ?? "").EndsWith("." + type))) return co;
            foreach (var child in o["children"] as JArray ?? new JArray())
            {
                var found = Component(child, type);
                if (found != null) return found;
            }
            return null;
        }

        static IEnumerable<JObject> Prefabs(string root, string folder, string type)
        {
            var dir = Path.Combine(root, "Prefab", folder);
            if (!Directory.Exists(dir)) yield break;
            foreach (var f in Directory.GetFiles(dir, "*.prefab").OrderBy(f => f, StringComparer.Ordinal))
            {
                JObject c = null;
                try { c = Component(JToken.Parse(File.ReadAllText(f)), type); }
                catch (Exception e) { Console.WriteLine("catalog: " + f + ": " + e.Message); }
                if (c != null) yield return c;
            }
        }

        static string[] Strings(JToken t) { return (t as JArray)?.Select(x => (string)x ?? "").ToArray() ?? new string[0]; }

        public static Catalog Load()
        {
            var c = new Catalog();
            var repo = RepoRoot();
            var res = Environment.GetEnvironmentVariable("PROGRAM_SERVER_RESOURCES") ?? Environment.GetEnvironmentVariable("UNITY_RESOURCES")
                      ?? (repo == null ? null : Path.Combine(repo, "src", "Assets", "Resources"));
            if (res != null && Directory.Exists(res))
            {
                foreach (var p in Prefabs(res, "Item", "ItemData"))
                {
                    var i = c.ItemFor((string)p["id"] ?? "");
                    i.type = EnumValue(p["itemType"], ItemTypes);
                    i.gold = (int?)p["gold"] ?? 0;
                    i.legendDropLevel = (int?)p["legendDropLevel"] ?? 1;
                }
                foreach (var p in Prefabs(res, "AffixConfig", "AffixConfig")) c.AddAffix((string)p["id"], p);
                foreach (var p in Prefabs(res, "EnemyConfig", "EnemyConfig"))
                {
                    var e = new Enemy { id = (string)p["id"] ?? "", level = (int?)p["level"] ?? 0, gold = (int?)p["gold"] ?? 0, exp = (int?)p["exp"] ?? 0 };
                    foreach (var g in p["getItemList"] as JArray ?? new JArray()) e.drops.Add(((string)g["id"] ?? "", (float?)g["rate"] ?? 0.5f));
                    c.Enemies[e.id] = e;
                }
                foreach (var p in Prefabs(res, "TankConfig", "TankConfig"))
                {
                    var t = new Tank
                    {
                        id = (string)p["id"] ?? "", holes = Strings(p["holes"]), computer = Strings(p["computer"]), engine = Strings(p["engine"]),
                        holesAffixStar = (p["holesAffixStar"] as JArray)?.Select(x => (int)x).ToArray() ?? new int[0]
                    };
                    c.Tanks[t.id] = t;
                }
            }
            var patch = Environment.GetEnvironmentVariable("PROGRAM_PATCH_DIR") ?? (repo == null ? null : Path.Combine(repo, "stubs", "Server", "patch"));
            if (patch != null && Directory.Exists(patch))
                foreach (var f in Directory.GetFiles(patch, "HotConfig*", SearchOption.AllDirectories))
                {
                    try { c.AddHotConfig(JObject.Parse(File.ReadAllText(f))); }
                    catch (Exception e) { Console.WriteLine("catalog: " + f + ": " + e.Message); }
                }
            Console.WriteLine("catalog: " + c.Items.Count + " items, " + c.Affixes.Values.Sum(a => a.Count) + " affixes, " + c.Enemies.Count + " enemies, " + c.Tanks.Count + " tanks"
                              + (res != null && Directory.Exists(res) ? " (resources: " + res + ")" : " (no resources folder)"));
            return c;
        }

        void AddAffix(string id, JToken p)
        {
            if (string.IsNullOrEmpty(id)) return;
            foreach (var pool in Affixes.Values) pool.Remove(id);
            // DataUtil.InitAffixData: the first flag that is set picks the pool
            string key = (bool?)p["isWeapon"] == true ? "weapon" : (bool?)p["isComputer"] == true ? "computer"
                : (bool?)p["isFangju"] == true ? "fangju" : (bool?)p["isEngine"] == true ? "engine" : null;
            if (key != null) Affixes[key].Add(id);
        }

        /// <summary>HotContentRegistry's HotConfig.json: an existing id has its set fields replaced, a new id is added.</summary>
        void AddHotConfig(JObject cfg)
        {
            foreach (var it in cfg["items"] as JArray ?? new JArray())
            {
                var id = (string)it["id"];
                if (string.IsNullOrEmpty(id)) continue;
                var i = ItemFor(id);
                if (it["itemType"] != null && it["itemType"].Type != JTokenType.Null) i.type = EnumValue(it["itemType"], ItemTypes);
                if (it["gold"] != null && it["gold"].Type != JTokenType.Null) i.gold = (int)it["gold"];
                if (it["legendDropLevel"] != null && it["legendDropLevel"].Type != JTokenType.Null) i.legendDropLevel = (int)it["legendDropLevel"];
            }
            foreach (var a in cfg["affixes"] as JArray ?? new JArray()) AddAffix((string)a["id"], a);
            foreach (var en in cfg["enemies"] as JArray ?? new JArray())
            {
                var id = (string)en["id"];
                if (string.IsNullOrEmpty(id)) continue;
                if (!Enemies.TryGetValue(id, out var e)) Enemies[id] = e = new Enemy { id = id };
                if (en["level"]?.Type == JTokenType.Integer) e.level = (int)en["level"];
                if (en["gold"]?.Type == JTokenType.Integer) e.gold = (int)en["gold"];
                if (en["exp"]?.Type == JTokenType.Integer) e.exp = (int)en["exp"];
                foreach (var g in en["getItems"] as JArray ?? new JArray()) e.drops.Add(((string)g["id"] ?? "", (float?)g["rate"] ?? 0.5f));
            }
        }

        /// <summary>Item types and affix ids found in an archive (ItemInstance.itemType is written as a number).</summary>
        public void Learn(JObject save)
        {
            foreach (var item in GameServer.ArchiveItems(save).Select(x => x.item))
            {
                var id = (string)item["id"];
                int type = item["itemType"]?.Type == JTokenType.Integer ? (int)item["itemType"] : -1;
                if (string.IsNullOrEmpty(id) || type < 0) continue;
                var i = ItemFor(id);
                if (i.type < 0) i.type = type;
                var affix = (string)item["affixId"];
                var pool = AffixPool(type);
                if (!string.IsNullOrEmpty(affix) && pool != null && !Affixes.Values.Any(p => p.Contains(affix))) pool.Add(affix);
            }
        }

        static string RepoRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Program.sln"))) return d.FullName;
            return null;
        }
    }

    partial class GameServer
    {
        Catalog m_Catalog;
        readonly Dictionary<long, (long stamp, JObject save)> m_ArchiveCache = new Dictionary<long, (long, JObject)>();
        readonly Random m_Random = new Random();

        Catalog Data { get { return m_Catalog ?? (m_Catalog = Catalog.Load()); } }

        /// <summary>The account's cloud archive as JSON (cached per archive: read it, do not change it), or null when it has none.</summary>
        JObject ArchiveJson(Account a)
        {
            var ar = a.archive;
            if (ar == null || string.IsNullOrEmpty(ar.data)) return null;
            if (m_ArchiveCache.TryGetValue(a.id, out var c) && c.stamp == ar.updatedAtMs) return c.save;
            JObject save;
            try { save = JObject.Parse(ar.zip == 1 ? Decompress(ar.data) : ar.data); }
            catch (Exception) { return null; }
            Data.Learn(save);
            m_ArchiveCache[a.id] = (ar.updatedAtMs, save);
            return save;
        }

        /// <summary>The archive identity the client compares (CloudSaveManager.MailSnapshotHash / VerifiedIncomeClient
        /// ArchiveHash): SHA-256 of the uncompressed JSON, upper-case hex.</summary>
        internal static string ArchiveHash(string json)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json ?? "")));
        }

        string ArchiveHashOf(Account a)
        {
            var ar = a.archive;
            if (ar == null || string.IsNullOrEmpty(ar.data)) return null;
            try { return ArchiveHash(ar.zip == 1 ? Decompress(ar.data) : ar.data); }
            catch (Exception) { return null; }
        }

        /// <summary>Every item of an archive with the path EquipmentIdAdopter resolves ("/items[3]",
        /// "/tanks[0]/holes[1]") and whether it sits in a store (bag, warehouse, tank trunk) rather than a slot.</summary>
        internal static IEnumerable<(string path, JObject item, bool store)> ArchiveItems(JObject save)
        {
            if (save == null) yield break;
            IEnumerable<(string, JObject, bool)> List(JToken arr, string path, bool store)
            {
                if (!(arr is JArray a)) yield break;
                for (int i = 0; i < a.Count; i++)
                    if (a[i] is JObject o) yield return (path + "[" + i + "]", o, store);
            }
            foreach (var x in List(save["items"], "/items", true)) yield return x;
            foreach (var x in List(save["warehouseList"], "/warehouseList", true)) yield return x;
            if (save["actors"] is JArray actors)
                for (int i = 0; i < actors.Count; i++)
                    foreach (var x in List(actors[i]?["equiped"], "/actors[" + i + "]/equiped", false)) yield return x;
            if (save["tanks"] is JArray tanks)
                for (int i = 0; i < tanks.Count; i++)
                {
                    string t = "/tanks[" + i + "]/";
                    foreach (var x in List(tanks[i]?["items"], t + "items", true)) yield return x;
                    foreach (var x in List(tanks[i]?["ammos"], t + "ammos", true)) yield return x;
                    foreach (var x in List(tanks[i]?["holes"], t + "holes", false)) yield return x;
                    foreach (var x in List(tanks[i]?["computer"], t + "computer", false)) yield return x;
                    foreach (var x in List(tanks[i]?["engine"], t + "engine", false)) yield return x;
                }
        }

        static JObject FindInstance(JObject save, string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId)) return null;
            return ArchiveItems(save).Select(x => x.item).FirstOrDefault(i => (string)i["instanceId"] == instanceId);
        }

        static int EventStat(JObject save, string key) { return (int?)save?["eventDic"]?[key] ?? 0; }

        /// <summary>A fresh server-issued equipment instance id (the diamond tank receipt requires the "EQ-" prefix).</summary>
        static string NewInstanceId() { return "EQ-" + Store.NewToken(); }

        /// <summary>DataUtil.GetRandomAffixStar without the dungeon cap: 1 .. legend + level/20.</summary>
        static int AffixStar(Random rng, int enemyLevel, int enemyLegend)
        {
            int top = Math.Clamp(enemyLegend + enemyLevel / 20, 1, 10);
            return rng.Next(1, top + 1);
        }

        /// <summary>Remembers who owns an issued equipment instance and what it is.</summary>
        void RegisterInstance(Account owner, string instanceId, string itemId, string affixId, int affixStar, string src)
        {
            var reg = World("equipment");
            reg[instanceId] = new JObject
            {
                ["owner"] = owner.id, ["itemId"] = itemId, ["affixId"] = affixId ?? "", ["affixStar"] = affixStar,
                ["src"] = src ?? "", ["atMs"] = Store.NowMs()
            };
        }

        JObject World(string key)
        {
            if (!(m_Store.world[key] is JObject o)) m_Store.world[key] = o = new JObject();
            return o;
        }

        static JObject State(Account a, string key)
        {
            if (!(a.state[key] is JObject o)) a.state[key] = o = new JObject();
            return o;
        }

        /// <summary>Keeps an idempotency table from growing without end: drops the oldest entries.</summary>
        static void Trim(JObject table, int keep)
        {
            while (table.Count > keep) table.Properties().First().Remove();
        }

        IEnumerable<Session> SessionsOf(long account) { return Online.Where(x => x.Account.id == account && x.InZone); }

        void PushTo(long account, int op, object data)
        {
            string json = data as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(data);
            foreach (var s in SessionsOf(account)) s.Push(op, json);
        }
    }
}
