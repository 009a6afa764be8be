/*
 * Keeps a per-account, per-zone record of in-flight world boss requests in a JSON file. Open loads
 * that file, refuses to continue when it can't be parsed, and hands the constructor a save
 * callback that writes through a temporary file. The constructor checks that the record belongs to
 * the owner and fills in any missing collections. Callers change State and then call Save.
 * TreasureRequest creates and stores one request id that is reused until ClearTreasure drops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Single flat shape used for every kind of pending request that the journal state stores.
    /// </summary>
    [Serializable]
    public sealed class WbPendingMutation
    {
        public string reqId; public string skinId; public string weaponId;
        public string shadowKey; public string ticket; public int op;
        public string action; public string itemId; public int rounds;
        public int shadowType; public string talkNode;
        public int index; public int tier; public string battleToken;
        public string challenge; public bool win; public long expireAt;
    }
    /// <summary>
    /// Whole serialized journal. The collections start non-null here, but a restored file can hold
    /// nulls, which the constructor replaces.
    /// </summary>
    [Serializable]
    public sealed class WbJournalState
    {
        public long account; public long energySession; public string treasureRequest;
        public WbPendingMutation skin, energy, investigation, testAction, chest; public WbPoyingRequest poying;
        public Dictionary<string, WbPendingMutation> investigations = new Dictionary<string, WbPendingMutation>();
        public Dictionary<string, int> shadowGenerations = new Dictionary<string, int>();
        public List<string> usedShadows = new List<string>(), goneShadows = new List<string>();
    }
    public sealed class WorldBossRequestJournal
    {
        public WbJournalState State { get; private set; }
        readonly Action<WbJournalState> persist;
        /// <summary>
        /// A non-positive owner throws ArgumentOutOfRangeException, and a restored state for
        /// another account throws WbException with code -3.
        /// </summary>
        public WorldBossRequestJournal(long owner, WbJournalState restored, Action<WbJournalState> save)
        {
            if (owner <= 0) throw new ArgumentOutOfRangeException("owner");
            // With nothing restored, a fresh state is stamped with the owner, so the account check
            // below can only fail for restored data.
            State = restored ?? new WbJournalState { account = owner };
            if (State.account != owner) throw new WbException(-3, "操作记录与当前账号不符");
            // Null collections from a restored file are replaced so later code can use them
            // without null checks.
            State.usedShadows = State.usedShadows ?? new List<string>();
            State.goneShadows = State.goneShadows ?? new List<string>();
            State.shadowGenerations = State.shadowGenerations ?? new Dictionary<string, int>();
            State.investigations = State.investigations ?? new Dictionary<string, WbPendingMutation>();
            // When the single investigation slot has a shadow key, it is also stored in the
            // investigations map under that key, replacing any entry there; the slot itself is
            // kept.
            if (!string.IsNullOrEmpty(State.investigation?.shadowKey))
                State.investigations[State.investigation.shadowKey] = State.investigation;
            // A null save delegate throws here, after the state checks, so a journal is never
            // built without a way to persist.
            persist = save ?? throw new ArgumentNullException("save");
        }
        public void Save() { persist(State); }
        /// <summary>
        /// Files live under WorldBossRequests in privateRoot, or in Unity's persistent data path
        /// when privateRoot is null, and are named zone_owner.json; for example, zone 3 and owner
        /// 42 give 3_42.json.
        /// </summary>
        public static WorldBossRequestJournal Open(long owner, int zone, string privateRoot = null)
        {
            string root = privateRoot ?? Application.persistentDataPath;
            string directory = Path.Combine(root, "WorldBossRequests");
            string path = Path.Combine(directory, zone + "_" + owner + ".json");
            WbJournalState state = null;
            if (File.Exists(path))
            {
                // A file that can't be parsed, or that parses to null, fails with code -3 instead
                // of starting empty, so recorded requests aren't silently replaced.
                try { state = JsonConvert.DeserializeObject<WbJournalState>(File.ReadAllText(path)); if (state == null) throw new InvalidDataException(); }
                catch (Exception) { throw new WbException(-3, "世界BOSS操作记录无法读取，请保留文件并联系管理员"); }
            }
            return new WorldBossRequestJournal(owner, state, s =>
            {
                // The directory is created at each save, not when the journal is opened.
                Directory.CreateDirectory(directory);
                // The JSON is written to a .tmp file first. When a file already exists,
                // File.Replace swaps the temp in and keeps the old file as .bak; the first save
                // just moves the temp into place.
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(s));
                if (File.Exists(path)) File.Replace(tmp, path, path + ".bak");
                else File.Move(tmp, path);
            });
        }
        /// <summary>
        /// Returns the stored treasure request id, creating one on first use as th- followed by 32
        /// hex digits and saving it. If that save throws, the id is cleared again so memory doesn't
        /// hold an unsaved id.
        /// </summary>
        public string TreasureRequest()
        {
            if (string.IsNullOrEmpty(State.treasureRequest))
            {
                State.treasureRequest = "th-" + Guid.NewGuid().ToString("N");
                try { Save(); }
                catch { State.treasureRequest = null; throw; }
            }
            return State.treasureRequest;
        }
        /// <summary>
        /// Drops the id and saves, so the next TreasureRequest call makes a new one. Unlike
        /// TreasureRequest, a failed save here leaves the id cleared in memory.
        /// </summary>
        public void ClearTreasure() { State.treasureRequest = null; Save(); }
    }
}
