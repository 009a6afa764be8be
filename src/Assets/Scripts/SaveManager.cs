/*
 * Keeps the singleton save for the current local slot or online account and writes it to disk with
 * BinaryFormatter through a temp-file replace. Slots 0-2 map to Data.save, Data1.save and
 * Data2.save under Application.dataPath. Online mode uses one file per account under
 * persistentDataPath, and an offline local test mode uses its own directory. Mail-receipt batches
 * gather saves made on their own thread into one write, which TryCompleteMailReceiptLocalBatch
 * performs off-thread from a deep copy made by LocalWriteSnapshot. A per-path sequence number in
 * localCommittedWrites keeps an older background write from replacing a newer file, and
 * SaveBelongsToCurrentAccount gates the batches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using TorsaVia;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Scripting;
using Debug = UnityEngine.Debug;

public class SaveManager {
    /// <summary>
    /// Set true by EnterOnlineCloud. While true, GetSaveFile ignores the slot index and returns the
    /// per-account file.
    /// </summary>
    internal static bool OnlineMode;
    /// <summary>
    /// Changed only through BindOnlineAccount; it names the online save file.
    /// </summary>
    internal static long OnlineAccountId;
    /// <summary>
    /// 本 Unity 进程最新登录并成功读取/创建的联机账号；仅在 Login 事件切账号时清空实例。
    /// </summary>
    internal static long SaveOwnerAccountId;
    public static SaveManager instance;
    /// <summary>
    /// Online saves built by EnterOnlineCloud use -1, which GetSaveFile ignores in online mode.
    /// </summary>
    internal int saveIndex;
    /// <summary>Measured, non-gameplay diagnostics for local save writes.</summary>
    internal static int LocalPhysicalWrites;
    /// <summary>
    /// Accumulated in finally blocks, so failed write attempts add time without adding to
    /// LocalPhysicalWrites.
    /// </summary>
    internal static double LocalPhysicalWriteMs;
    /// <summary>
    /// Maps each save path to the sequence number of the last write that reached it.
    /// CompleteMailLocalWrite compares against it to skip stale writes.
    /// </summary>
    private static readonly Dictionary<string, long> localCommittedWrites =
        new Dictionary<string, long>();
    /// <summary>
    /// The innermost active batch; outer batches are chained through previous, like a stack.
    /// </summary>
    private static MailReceiptWriteBatch mailReceiptWriteBatch;
    /// <summary>
    /// Incremented for each write attempt, sync or mail, and read on the calling thread. A later
    /// attempt therefore always carries a larger number.
    /// </summary>
    private static long localWriteSequence;

    /// <summary>
    /// Captures the owner, save object, slot, account, server, mail stamp and thread at creation.
    /// Saves are deferred into the batch only while every one of these still matches.
    /// </summary>
    sealed class MailReceiptWriteBatch : IDisposable
    {
        private readonly SaveManager owner;
        internal readonly SavePlayer save;
        internal readonly int index;
        private readonly int zone;
        private readonly long account;
        private readonly long stamp;
        internal readonly MailReceiptWriteBatch previous;
        internal readonly int Thread;
        /// <summary>
        /// Set when a save was deferred. Dispose or TryCompleteMailReceiptLocalBatch then performs
        /// the single write.
        /// </summary>
        internal bool pending;
        internal bool disposed;
        internal MailReceiptWriteBatch(SaveManager owner, long stamp,
            MailReceiptWriteBatch previous)
        {
            this.owner = owner;
            save = owner.savePlayer;
            index = owner.saveIndex;
            account = NetSession.AccountId;
            zone = NetSession.ServerId;
            this.stamp = stamp;
            this.previous = previous;
            Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
        internal bool Owns(int requestedIndex)
        {
            // Any change, such as another thread, a replaced singleton or save, a switched slot,
            // account or server, a new mail stamp or lost ownership, makes this false. SaveToIndex
            // then writes directly instead of deferring.
            return Thread == System.Threading.Thread.CurrentThread.ManagedThreadId &&
                ReferenceEquals(instance, owner) && ReferenceEquals(owner.savePlayer, save) &&
                requestedIndex == index && owner.saveIndex == index && OnlineMode &&
                account == NetSession.AccountId && zone == NetSession.ServerId &&
                stamp == CloudSaveManager.MailReceiptOperationStamp && SaveBelongsToCurrentAccount();
        }
        internal bool TryDefer(int requestedIndex)
        {
            // A false result tells SaveToIndex to write immediately.
            if(disposed || !Owns(requestedIndex)) return false;
            pending = true;
            return true;
        }
        public void Dispose()
        {
            // Dispose does nothing unless this is the current innermost batch, so repeated or
            // out-of-order disposal has no effect.
            if(disposed || !ReferenceEquals(mailReceiptWriteBatch, this)) return;
            disposed = true;
            // The previous batch is restored first, so the SaveToIndex below is not deferred back
            // into this batch. It can still be deferred into an outer batch that owns the same
            // slot.
            mailReceiptWriteBatch = previous;
            // A deferred save is flushed only while the batch still owns its slot; otherwise it is
            // not written here.
            if(pending && Owns(index)) SaveToIndex(index);
        }
    }

    [Preserve]
    public static IDisposable BeginMailReceiptLocalBatch()
    {
        long stamp = CloudSaveManager.MailReceiptOperationStamp;
        // No batch is opened without a mail stamp, an online save or account ownership. Callers
        // receive null and their saves write immediately.
        if(stamp == 0 || !OnlineMode || instance == null || instance.savePlayer == null ||
            !SaveBelongsToCurrentAccount()) return null;
        // A batch active on another thread blocks new batches. Same-thread nesting is allowed and
        // chains through previous.
        if(mailReceiptWriteBatch != null &&
            mailReceiptWriteBatch.Thread != System.Threading.Thread.CurrentThread.ManagedThreadId)
            return null;
        return mailReceiptWriteBatch = new MailReceiptWriteBatch(instance, stamp,
            mailReceiptWriteBatch);
    }

    [Preserve]
    public static bool TryCompleteMailReceiptLocalBatch(IDisposable scope, Action complete,
        Action<string> failed)
    {
        MailReceiptWriteBatch batch = scope as MailReceiptWriteBatch;
        // Only the outermost, current, still-owning batch qualifies, and only when a
        // SynchronizationContext exists for the async completion to resume on. On false the scope
        // stays open and undisposed.
        if(batch == null || batch.disposed || batch.previous != null ||
            !ReferenceEquals(mailReceiptWriteBatch, batch) || !batch.Owns(batch.index) ||
            SynchronizationContext.Current == null) return false;
        // With nothing deferred, no write is needed, so complete runs synchronously.
        if(!batch.pending)
        {
            batch.Dispose();
            complete();
            return true;
        }
        SavePlayer snapshot;
        // If the copy fails, for example on an unsupported field type, the batch stays open and
        // pending.
        try { snapshot = (SavePlayer)new LocalWriteSnapshot().Copy(batch.save); }
        catch { return false; }
        string output = GetSaveFile(batch.index);
        // The sequence is taken here on the calling thread, so any SaveToIndex made after this
        // point gets a higher number and wins.
        long sequence = ++localWriteSequence;
        // Clearing pending before Dispose stops Dispose from also doing a synchronous SaveToIndex.
        batch.pending = false;
        batch.Dispose();
        // Passes both the detached snapshot and the live save object, along with the mail stamp
        // and dirty revision as they stand now.
        CompleteMailLocalWrite(snapshot, output, sequence,
            CloudSaveManager.TakeCommittedMailReceipt(),
            CloudSaveManager.MailReceiptOperationStamp, batch.save,
            CloudSaveManager.MailReceiptDirtyRevision, complete, failed);
        return true;
    }

    /// <summary>
    /// Serialize an already captured copy on a background task and write it atomically.
    /// Completion resumes on the caller's SynchronizationContext.
    /// </summary>
    static async void CompleteMailLocalWrite(SavePlayer snapshot, string path, long sequence, string serverHash, long stamp, SavePlayer original, long revision, Action complete, Action<string> failed)
    {
        // Serialization and the optional hash run on a thread-pool task. The file write that
        // follows the await runs on the caller's context. Exceptions go to failed, and complete
        // runs only on success.
        long started = System.Diagnostics.Stopwatch.GetTimestamp();
        try {
            var encoded = await Task.Run(() => {
                using(MemoryStream stream = new MemoryStream()) {
                    new BinaryFormatter().Serialize(stream, snapshot);
                    // The snapshot hash is computed only when a committed server hash was
                    // supplied.
                    return (stream.ToArray(), serverHash == null ? null :
                        CloudSaveManager.MailReceiptSnapshotHash(snapshot));
                }
            });
            var data = encoded.Item1;
            long committed;
            // Skipped when a newer write already reached the file. For example, mail sequence 7
            // and a later Save with 8 leave committed at 8, so 7 is not written, but the snapshot
            // is still remembered below.
            if(!localCommittedWrites.TryGetValue(path, out committed) || committed < sequence) {
                // The sequence in the temp name keeps overlapping mail writes from sharing one
                // temp file.
                string temporary = path + ".mail-" + sequence + ".tmp";
                using(var output = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None)) {
                    output.Write(data, 0, data.Length);
                    output.Flush(true);
                }
                // File.Replace needs an existing destination, so the first write moves the file
                // into place instead.
                if(File.Exists(path))
                    File.Replace(temporary, path, null);
                else
                    File.Move(temporary, path);
                localCommittedWrites[path] = sequence;
                LocalPhysicalWrites++;
            }
            CloudSaveManager.RememberCommittedMailSnapshot(encoded.Item2,
                serverHash, stamp, original, revision, snapshot.gamePastMinutes);
        } catch(Exception error) {
            failed(error.Message);
            return;
        } finally {
            LocalPhysicalWriteMs += (System.Diagnostics.Stopwatch.GetTimestamp() - started) * 1000.0 /
                System.Diagnostics.Stopwatch.Frequency;
        }
        // Called outside the try block, so an exception thrown by complete is not routed to
        // failed.
        complete();
    }

    /// <summary>Capture an immutable local write image without serializing or rereading the live file.</summary>
    internal static SavePlayer CaptureMailLocalSnapshot(SavePlayer save) =>
        (SavePlayer)new LocalWriteSnapshot().Copy(save);

    private static string GetOnlineSaveFile()
    {
        // For example, account 42 gives persistentDataPath + "/DataOnline_42.save".
        return string.Concat(Application.persistentDataPath, "/DataOnline_", OnlineAccountId, ".save");
    }

    /// <summary>绑定联机账号，切账号时强制 instance=null 让 Login 阶段重新走 Load/New。</summary>
    internal static void BindOnlineAccount(long accountId)
    {
        // Binding the same account again keeps the singleton and its owner; only a different id
        // clears them.
        if(OnlineAccountId != accountId)
        {
            OnlineAccountId = accountId;
            SaveOwnerAccountId = 0;
            instance = null;
        }
    }

    /// <summary>唯一的联机账户归属判定；所有云/ZIP/备份/恢复编排都必须先通过它。</summary>
    internal static bool SaveBelongsToCurrentAccount()
    {
        if(HunterArenaPreview.SkipSave)
            return false;
        // An unbound account (0) never owns a save.
        return OnlineAccountId > 0 && SaveOwnerAccountId == OnlineAccountId;
    }

    /// <summary>
    /// Login 在网络 I/O 前只构造纯联机空档；加载成功后再原子地发布单例和所有者身份。
    /// 该方法不参与每帧游戏逻辑，也不写存档文件，仍属于入口显式初始化。
    /// </summary>
    internal static void EnterOnlineCloud(SavePlayer sp)
    {
        OnlineMode = true;
        // The save is normalized before it is published, and the owner is set last, so the
        // singleton and ownership are published together.
        RuntimeTuning.ClampSaveToMaxLevel(sp);
        ActorStrengthRules.NormalizeSave(sp);
        instance = new SaveManager(-1);
        instance.savePlayer = sp;
        SaveOwnerAccountId = OnlineAccountId;
    }

    private static string GetSaveFile(int saveIndex)
    {
        // The local test path takes precedence only offline.
        if(WorldBossLocalTest.Active && !OnlineMode)
        {
            Directory.CreateDirectory(WorldBossLocalTest.DirectoryPath);
            return WorldBossLocalTest.SavePath(saveIndex);
        }
        // 联机模式：直接返回专用路径（与 local 档 Data.save/Data1.save/Data2.save 完全隔离）
        if(OnlineMode)
            return GetOnlineSaveFile();
        var dataPath = Application.dataPath + "/Data.save";
        var dataPath2 = Application.dataPath + "/Data1.save";
        var dataPath3 = Application.dataPath + "/Data2.save";
        if(saveIndex == 0)
            return dataPath;
        else if(saveIndex == 1)
            return dataPath2;
        else if(saveIndex == 2)
            return dataPath3;
        // Any index other than 1 or 2, including -1, falls back to Data.save.
        return dataPath;
    }
    
    /// <summary>
    /// New relies on this default empty save.
    /// </summary>
    internal SavePlayer savePlayer = new SavePlayer();
    public SaveManager(int saveIndex)
    {
        this.saveIndex = saveIndex;
    }

    internal static SavePlayer GetSavePlayer()
    {
        if(instance == null)
            return null;
        return instance.savePlayer;
    }
    public static void Save()
    {
        if(HunterArenaPreview.SkipSave)
            return;
        // Positions are synced into the save before it is written.
        if(OnlineMode && instance != null && instance.savePlayer != null)
            PositionSync.Apply(instance.savePlayer);
        SaveToIndex(instance.saveIndex);
        // The cloud is marked dirty even when SaveToIndex deferred the write into a mail batch.
        if(OnlineMode && instance != null && instance.savePlayer != null)
            CloudSaveManager.MarkDirtyAndPushSoon();
    }

    /// <summary>
    /// Write only the already-accepted local save. Online cloud queueing is
    /// deliberately excluded so a visible successful mail receipt remains
    /// recoverable across process loss while its optional upload is pending.
    /// </summary>
    internal static void SaveLocalCheckpoint()
    {
        if(instance != null && instance.savePlayer != null)
            SaveToIndex(instance.saveIndex);
    }

    private static void SaveToIndex(int saveIndex)
    {
        if(HunterArenaPreview.SkipSave)
            return;
        MailReceiptWriteBatch batch = mailReceiptWriteBatch;
        // A deferred save returns without a write or a sequence number; the batch writes once
        // later.
        if(batch != null && batch.TryDefer(saveIndex)) return;
        long started = Stopwatch.GetTimestamp();
        long sequence = ++localWriteSequence;
        string datafile = GetSaveFile(saveIndex);
        try {
            var formatter = new BinaryFormatter();
            string temporary = datafile + ".tmp";
            // Serializes the live singleton save on the calling thread, not the batch's captured
            // copy. If serialization throws, the existing file is left untouched.
            using(var file = File.Create(temporary))
                formatter.Serialize(file, instance.savePlayer);
            if(File.Exists(datafile))
                File.Replace(temporary, datafile, null);
            else
                File.Move(temporary, datafile);
            // Recording the sequence makes any older pending mail write to this path skip its file
            // write.
            localCommittedWrites[datafile] = sequence;
            LocalPhysicalWrites++;
        } finally {
            LocalPhysicalWriteMs += (Stopwatch.GetTimestamp() - started) * 1000.0 /
                Stopwatch.Frequency;
        }
    }
    internal static void Load(int saveIndex)
    {
        var formatter = new BinaryFormatter();
        var datafile = GetSaveFile(saveIndex);
        // FileMode.Open throws when the slot file is missing, so check IsSaveFileExist first.
        var file = File.Open(datafile, FileMode.Open);

        instance = new SaveManager(saveIndex);
        
        instance.savePlayer = formatter.Deserialize(file) as SavePlayer;
        // A save without renownDic gets an empty one; then strength rules and item instance ids
        // are normalized, as in ReadOnlineSaveFile.
        if(instance.savePlayer.renownDic == null)
            instance.savePlayer.renownDic = new Dictionary<string, int>();
        ActorStrengthRules.NormalizeSave(instance.savePlayer);
        // SaveOwnerAccountId is not changed here.
        ItemInstanceIdNormalizer.Apply(instance.savePlayer);
        file.Close();
    }

    /// <summary>Read a retained cloud cut without changing local singleton or mutex ownership.</summary>
    internal static SavePlayer ReadOnlineSaveFile(string path)
    {
        if(string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        // Read sharing lets other readers open the same file at the same time.
        using(var file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            var player = new BinaryFormatter().Deserialize(file) as SavePlayer;
            // A file that does not deserialize to a SavePlayer yields null.
            if(player == null) return null;
            if(player.renownDic == null)
                player.renownDic = new Dictionary<string, int>();
            ActorStrengthRules.NormalizeSave(player);
            ItemInstanceIdNormalizer.Apply(player);
            return player;
        }
    }

    internal static List<(string, string)> LoadList()
    {
        var formatter = new BinaryFormatter();
        List<(string, string)> info = new List<(string, string)>();
        // In online mode every index maps to the same account file, so all three entries describe
        // that one file.
        for(int i = 0; i < 3; ++i)
        {
            if(IsSaveFileExist(i))
            {
                var file = File.Open(GetSaveFile(i), FileMode.Open);
                var savePlayer = formatter.Deserialize(file) as SavePlayer;
                // The hero name comes from this slot's nameDic entry "main1", or else from
                // ActorNameLookup, which reads the current singleton's save. For example, slot
                // index 1 with name "Rex" and first actor level 12 gives ("2.Rex", "LV:12").
                string name = (i + 1) + "." + (savePlayer.nameDic.TryGetValue("main1", out var heroName) ? heroName : ActorNameLookup.Of("main1")), lv = "LV:" + savePlayer.actors[0].level;
                info.Add((name, lv));
                file.Close();
            }
            else
            {
                // An empty slot is listed with only its number and the bare "LV:" prefix.
                string name = (i + 1) + ".", lv = "LV:";
                info.Add((name, lv));
            }
        }
        return info;
    }

    public static bool IsSaveFileExist(int saveIndex)
    {
        var datafile = GetSaveFile(saveIndex);
        if(File.Exists(datafile))
            return true;
        else
            return false;
    }
    
    public static bool IsAllSaveEmpty()
    {
        for(int i = 0; i < 3; i++)
        {
            if(IsSaveFileExist(i))
                return false;
        }
        return true;
    }
    
    internal static void New(int saveIndex)
    {
        instance = new SaveManager(saveIndex);
        // Only memory changes here; no file is written until a save runs.
        instance.savePlayer.saveVersion = ConstantSet.SAVE_VERSION_LIMIT;
        // Claims ownership only online; offline, ownership is left unchanged.
        if(OnlineMode) SaveOwnerAccountId = OnlineAccountId;
    }

    internal static void DeleteSave(int saveIndex)
    {
        // Unlike Delete below, this also drops the singleton.
        File.Delete(GetSaveFile(saveIndex));
        instance = null;
    }

    public static int GetPPValue(string id)
    {
        // A missing key reads as 0.
        if(PlayerPrefs.HasKey(id))
        {
            return PlayerPrefs.GetInt(id);
        }
        else
            return 0;
    }

    public static void SetPPValue(string id, int value)
    {
        PlayerPrefs.SetInt(id, value);
    }

    public static void SetScoreValue(string id, int value)
    {
        if(PlayerPrefs.HasKey(id))
        {
            int r = PlayerPrefs.GetInt(id);
            // Keeps the best score. For example, a stored 50 stays for 40 and becomes 60 for 60.
            if(value > r)
                PlayerPrefs.SetInt(id, value);
        }
        else
        {
            PlayerPrefs.SetInt(id, value);
        }
    }

    internal static int FindFirstEmptySaveIndex()
    {
        // Returns -1 when all three slots exist.
        int index = -1;
        for(int i = 0; i < 3; ++i)
        {
            if(!IsSaveFileExist(i))
            {
                index = i;
                break;
            }
        }
        return index;
    }

    internal static void Delete(int topMenuIndex)
    {
        File.Delete(GetSaveFile(topMenuIndex));
    }

    internal static void Copy(int originIndex, int newIndex)
    {
        // Load replaces the singleton with the origin slot, and it stays loaded with originIndex
        // afterwards.
        Load(originIndex);
        // This write can be deferred into an active mail batch only if that batch owns newIndex.
        SaveToIndex(newIndex);
    }

    /// <summary>
    /// Zero-I/O deep copy of the save. List/Dictionary are copied concretely.
    /// Unknown reference types fail closed instead of sharing mutable state.
    /// </summary>
    sealed class LocalWriteSnapshot {
        /// <summary>
        /// Keyed by reference identity, so each source object maps to exactly one copy even when
        /// Equals is overridden. Shared references stay shared in the copy, and cycles terminate.
        /// </summary>
        readonly Dictionary<object, object> copies = new Dictionary<object, object>(new ReferenceComparer());
        static readonly System.Reflection.MethodInfo shallow = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        /// <summary>
        /// A static per-type cache of reference-typed serializable fields, shared by all snapshots.
        /// </summary>
        static readonly Dictionary<Type, System.Reflection.FieldInfo[]> references = new Dictionary<Type, System.Reflection.FieldInfo[]>();
        sealed class ReferenceComparer : IEqualityComparer<object> {
            public bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object value) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value); }
        }
        internal object Copy(object source) {
            // Strings are immutable and value types are copied on assignment, so both are returned
            // as they are.
            if(source == null || source is string || source.GetType().IsValueType) return source;
            object existing;
            // Each copy is registered before its contents are copied, so a cycle back to it
            // returns the partially built copy.
            if(copies.TryGetValue(source, out existing)) return existing;
            var type = source.GetType();
            var itemList = source as List<ItemInstance>;
            if(itemList != null) return List(itemList);
            var actorList = source as List<ActorStat>;
            if(actorList != null) return List(actorList);
            var tankList = source as List<TankStat>;
            if(tankList != null) return List(tankList);
            var skillList = source as List<SkillInstance>;
            if(skillList != null) return List(skillList);
            var taskList = source as List<TaskInstance>;
            if(taskList != null) return List(taskList);
            var taskItemList = source as List<TaskItemInstance>;
            if(taskItemList != null) return List(taskItemList);
            var wantedList = source as List<WantedRecord>;
            if(wantedList != null) return List(wantedList);
            var textList = source as List<string>;
            // String and int collections hold no mutable references, so a flat copy is enough.
            if(textList != null) { var copy = new List<string>(textList); copies.Add(source, copy); return copy; }
            var integerList = source as List<int>;
            if(integerList != null) { var copy = new List<int>(integerList); copies.Add(source, copy); return copy; }
            var textMap = source as Dictionary<string,string>;
            // Keeps the source comparer so lookups in the copy behave the same way.
            if(textMap != null) { var copy = new Dictionary<string,string>(textMap, textMap.Comparer); copies.Add(source, copy); return copy; }
            var integerMap = source as Dictionary<string,int>;
            if(integerMap != null) { var copy = new Dictionary<string,int>(integerMap, integerMap.Comparer); copies.Add(source, copy); return copy; }
            var actorMap = source as Dictionary<string,ActorStat>;
            if(actorMap != null) {
                var copy = new Dictionary<string,ActorStat>(actorMap.Count, actorMap.Comparer);
                copies.Add(source, copy);
                foreach(var item in actorMap) copy.Add(item.Key, (ActorStat)Copy(item.Value));
                return copy;
            }
            var array = source as Array;
            if(array != null) {
                Array copy = (Array)array.Clone();
                copies.Add(source, copy);
                // Arrays of value types or strings are complete after Clone; other arrays get each
                // element deep-copied.
                if(!type.GetElementType().IsValueType && type.GetElementType() != typeof(string))
                    for(int index = 0; index < copy.Length; index++) copy.SetValue(Copy(array.GetValue(index)), index);
                return copy;
            }
            // Any class outside this list throws, which makes TryCompleteMailReceiptLocalBatch
            // return false.
            if(type != typeof(SavePlayer) && type != typeof(ItemInstance) && type != typeof(ActorStat) && type != typeof(TankStat) && type != typeof(SkillInstance) && type != typeof(TaskInstance) && type != typeof(TaskItemInstance) && type != typeof(WantedRecord)) throw new System.NotSupportedException(type.FullName);
            var twin = shallow.Invoke(source, null);
            copies.Add(source, twin);
            System.Reflection.FieldInfo[] fields;
            if(!references.TryGetValue(type, out fields)) {
                // GetSerializableMembers leaves out fields marked NonSerialized. Those fields keep
                // the values MemberwiseClone gave them, so reference ones still point at the
                // source's objects.
                var members = FormatterServices.GetSerializableMembers(type);
                var list = new List<System.Reflection.FieldInfo>();
                foreach(System.Reflection.FieldInfo member in members)
                    if(!member.FieldType.IsValueType && member.FieldType != typeof(string)) list.Add(member);
                fields = list.ToArray();
                references.Add(type, fields);
            }
            foreach(var field in fields) field.SetValue(twin, Copy(field.GetValue(source)));
            return twin;
        }
        List<T> List<T>(List<T> source) where T : class {
            // Registered before the elements are copied so that cyclic references resolve.
            var copy = new List<T>(source.Count); copies.Add(source, copy);
            foreach(var item in source) copy.Add((T)Copy(item));
            return copy;
        }
    }
}
