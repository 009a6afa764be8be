// Stand-in for UnityEngine.JsonUtility: Unity's rules (public and [SerializeField] fields of serializable types,
// no properties, no dictionaries, no references to engine objects, null strings written as "") on top of Newtonsoft.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return UnitySerialization.FieldsOf(objectType)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                if (p.PropertyType == typeof(string)) p.ValueProvider = new NullAsEmpty(p.ValueProvider);
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract) c.DefaultCreator = () => UnitySerialization.New(objectType);
                return c;
            }
        }

        sealed class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider m_Inner;
            public NullAsEmpty(IValueProvider inner) { m_Inner = inner; }
            public object GetValue(object target) { return m_Inner.GetValue(target) ?? ""; }
            public void SetValue(object target, object value) { m_Inner.SetValue(target, value); }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            // Newtonsoft builds any T here, including MonoBehaviour and ScriptableObject types,
            // which Unity's FromJson rejects with an ArgumentException.
            return JsonConvert.DeserializeObject<T>(json, s_Settings);
        }
    }
}
