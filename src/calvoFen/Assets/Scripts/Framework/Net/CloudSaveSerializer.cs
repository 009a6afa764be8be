/*
 * Prepares save data for cloud upload and converts saves to and from JSON. CloudSavePayload holds
 * the plain JSON next to an optional compressed wire copy and builds the upload request.
 * CloudSaveSerializer normalizes before writing and repairs after reading, builds a team-only
 * snapshot, and checks a delivered save string. That check first walks the string's tokens against
 * the contract shapes reachable from SavePlayer, then compares its re-serialized form with the
 * current save's.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace TorsaVia
{
    // 金币入账前的云存档载荷：签名始终基于压缩前的 JSON。
    internal readonly struct CloudSavePayload
    {
        /// <summary>
        /// json is the uncompressed text and wire is what gets sent; zip is 1 only when wire holds
        /// the compressed form.
        /// </summary>
        private readonly string json, wire;
        private readonly int gold, level, zip;

        internal CloudSavePayload(string json, int gold, int level, bool compress)
        {
            this.json = json;
            this.gold = gold;
            this.level = level;
            wire = json;
            zip = 0;
            // When Compress returns null, the plain JSON is sent with zip 0.
            if (!compress) return;
            var packed = SaveCodec.Compress(json);
            if (packed == null) return;
            wire = packed;
            zip = 1;
        }

        internal SaveArchiveReq CreateRequest(long accountId)
        {
            return new SaveArchiveReq
            {
                data = wire, gold = gold, level = level,
                sign = SaveSigner.Sign(json), zip = zip, accountId = accountId,
            };
        }

        internal void LogCompression()
        {
            // Logs only when compression was used, comparing the JSON's UTF-8 byte count with
            // wire.Length.
            if (zip != 1) return;
            UnityEngine.Debug.Log(
                $"[CloudSave] 上行已压缩：{System.Text.Encoding.UTF8.GetByteCount(json)} → {wire.Length} 字节");
        }
    }

    // 存档序列化/反序列化的单一入口。
    //
    // 本地读档与云端下行共用这里的归一/实例修复流程，避免两处各写一遍导致漂移。
    internal static class CloudSaveSerializer
    {
        /// <summary>
        /// Compact output with nulls and defaults written out; MatchLoadedMailBase compares strings
        /// produced with these settings.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Include,
            DefaultValueHandling = DefaultValueHandling.Include,
        };
        /// <summary>
        /// Used only to look up contracts during the schema walk.
        /// </summary>
        private static readonly DefaultContractResolver MailShapeResolver = new DefaultContractResolver();
        /// <summary>
        /// Unknown members raise errors, and names starting with $ are read as ordinary properties
        /// rather than as metadata.
        /// </summary>
        private static readonly JsonSerializerSettings LoadedSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Error,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            DefaultValueHandling = DefaultValueHandling.Include,
        };

        /// <summary>
        /// Tracks one open object or array during the walk: Item is the element type, Pending is
        /// the type expected for the next value after a property name, and Names holds the keys
        /// already seen.
        /// </summary>
        private sealed class MailShape
        {
            internal bool Array, Dynamic;
            internal System.Type Item, Pending;
            internal JsonObjectContract Object;
            internal JsonDictionaryContract Dictionary;
            internal readonly HashSet<string> Names =
                new HashSet<string>(System.StringComparer.Ordinal);
        }

        // 精确投影才允许：重复键、未知字段、注释或结构类型不符都会被拒收。
        private static bool HasExactLoadedSchema(string json)
        {
            // Entries are reused by depth and never popped, so entries above depth keep stale
            // state until they are overwritten.
            var stack = new List<MailShape>();
            int depth = -1; bool root = false;
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            while (reader.Read())
            {
                var token = reader.TokenType;
                if (token == JsonToken.StartObject || token == JsonToken.StartArray)
                {
                    System.Type type;
                    // The first container is matched against SavePlayer; a second top-level
                    // container is refused.
                    if (depth < 0) { if (root) return false; root = true; type = typeof(SavePlayer); }
                    else
                    {
                        var parent = stack[depth];
                        type = parent.Array ? parent.Item : parent.Pending;
                        // With no expected type the container is not allowed here; Pending is
                        // cleared once it is used.
                        if (type == null) return false; parent.Pending = null;
                    }
                    var contract = MailShapeResolver.ResolveContract(type);
                    // Members typed object and JToken types accept any nested structure, and all
                    // of their children are then treated as object.
                    bool dynamic = type == typeof(object) || contract is JsonLinqContract;
                    bool array = token == JsonToken.StartArray;
                    // A JSON array needs an array contract, and a JSON object needs an object or a
                    // dictionary contract.
                    if (!dynamic &&
                        (array ? !(contract is JsonArrayContract)
                               : !(contract is JsonObjectContract || contract is JsonDictionaryContract)))
                        return false;
                    if (++depth == stack.Count) stack.Add(new MailShape());
                    var shape = stack[depth]; shape.Names.Clear();
                    shape.Array = array; shape.Dynamic = dynamic;
                    shape.Object = contract as JsonObjectContract;
                    shape.Dictionary = contract as JsonDictionaryContract;
                    if (shape.Dictionary != null && shape.Dictionary.DictionaryKeyType != typeof(string)) return false;
                    shape.Item = dynamic ? typeof(object) : (contract as JsonArrayContract)?.CollectionItemType;
                    shape.Pending = null;
                }
                else if (token == JsonToken.EndObject || token == JsonToken.EndArray)
                {
                    if (depth < 0 || stack[depth].Array != (token == JsonToken.EndArray)) return false;
                    depth--;
                }
                else if (token == JsonToken.PropertyName)
                {
                    if (depth < 0 || stack[depth].Array) return false;
                    var shape = stack[depth]; var name = (string)reader.Value;
                    // A key repeated within one object fails; keys are compared ordinally.
                    if (!shape.Names.Add(name)) return false;
                    if (shape.Dynamic) shape.Pending = typeof(object);
                    else if (shape.Dictionary != null) shape.Pending = shape.Dictionary.DictionaryValueType;
                    else
                    {
                        // Names must match a contract property exactly, including case.
                        var property = shape.Object.Properties.GetProperty(name, System.StringComparison.Ordinal);
                        // A private setter is not part of the exported JSON schema.
                        if (property == null || property.Ignored || !property.Readable || !property.Writable)
                            return false;
                        shape.Pending = property.PropertyType;
                    }
                }
                else if (token == JsonToken.Comment) return false;
            }
            // Passes only when a root container was seen and every container was closed; a bare
            // primitive at the root fails.
            return root && depth == -1;
        }

        // Exact typed rehydration is a content proof only.
        internal static string MatchLoadedMailBase(SavePlayer save, string delivered)
        {
            // Returns the canonical JSON of save only when the delivered text passes the walk and,
            // once deserialized and re-serialized without normalization, equals that JSON;
            // otherwise it returns null.
            if (!HasExactLoadedSchema(delivered)) return null;
            var parsed = JsonConvert.DeserializeObject<SavePlayer>(delivered, LoadedSettings);
            var canonical = SerializePreparedSave(save);
            return SerializePreparedSave(parsed) == canonical ? canonical : null;
        }

        /// <summary>
        /// Normalization and duplicate-ID repair change the caller's object before it is written.
        /// </summary>
        public static string SerializeSave(SavePlayer sp)
        {
            ActorStrengthRules.NormalizeSave(sp);              // 先阵容归一，再修复实例 ID
            ItemInstanceIdNormalizer.RepairDuplicateInstanceIds(sp);
            return SerializePreparedSave(sp);
        }

        // Serializes as-is without normalizing; the caller passes an already prepared save.
        internal static string SerializePreparedSave(SavePlayer sp)
        {
            return JsonConvert.SerializeObject(sp, Settings);
        }

        public static SavePlayer DeserializeSave(string json)
        {
            // Here the instance-ID pass runs before strength normalization, the reverse of the
            // order in SerializeSave.
            var saveObj = JsonConvert.DeserializeObject<SavePlayer>(json, Settings);
            ItemInstanceIdNormalizer.Apply(saveObj);
            ActorStrengthRules.NormalizeSave(saveObj);
            return saveObj;
        }

        // Team snapshots are intentionally selective.
        public static string SerializeTeamSnapshot(SavePlayer sp)
        {
            // A null save yields an empty JSON object; otherwise sp is changed in place by the
            // normalization below.
            if (sp == null) return "{}";
            // 队伍快照：先做强度归一。
            ActorStrengthRules.NormalizeSave(sp);
            // Only these four members go into the snapshot; everything else in the save is left
            // out.
            return JsonConvert.SerializeObject(new CloudSaveManager.TeamSnapshotSubset
            {
                actors = sp.actors,
                tanks = sp.tanks,
                nameDic = sp.nameDic,
                actorSkinDic = sp.actorSkinDic,
            }, Settings);
        }
    }
}
