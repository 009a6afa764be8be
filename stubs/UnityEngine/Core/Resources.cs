// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject. Resources reads the game's resources folder
// (src/Assets/Resources, copied beside the game as "Resources"; the setting UNITY_RESOURCES may point elsewhere):
// TextAsset from .json/.txt/.xml/.bytes files, GameObject prefabs from .prefab files (a JSON view, see ViewLoader),
// ScriptableObjects from .asset files (JSON of their fields). Missing art is a blank placeholder with the asked name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>Marks the art types (sprites, textures, sounds, fonts, materials...) that Resources hands out as blank placeholders when missing.</summary>
    internal interface IArtAsset { }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Lifecycle.SendMessage(so, "Awake");
            Lifecycle.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static string Root
        {
            get
            {
                var r = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                return string.IsNullOrEmpty(r) ? Path.Combine(AppContext.BaseDirectory, "Resources") : r;
            }
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached) && Object.IsAlive(cached)) return cached;
            // Unity's Resources.Load returns null for a missing asset; here art types get a blank
            // placeholder instead.
            var obj = LoadFile(Path.Combine(Root, path), type) ?? Placeholder(path, type);
            if (obj != null) s_Cache[key] = obj;
            return obj;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            var list = new List<T>();
            if (Directory.Exists(dir))
            {
                foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/');
                    if (rel.EndsWith(".prefab")) continue;
                    if (Load(rel, typeof(T)) is T t && !list.Contains(t)) list.Add(t);
                }
            }
            if (list.Count == 0 && Placeholder(path, typeof(T)) is T p) list.Add(p);
            return list.ToArray();
        }

        /// <summary>
        /// Gives a blank placeholder for art types and null for others, while Unity hands out the
        /// real built-in asset, such as its default font.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)Placeholder(path, typeof(T)); }


        static Object LoadFile(string basePath, Type type)
        {
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                if (File.Exists(basePath + ".prefab"))
                {
                    var go = ViewLoader.LoadPrefab(basePath + ".prefab");
                    if (type == typeof(GameObject) || type == typeof(Object)) return go;
                    return go.GetComponent(type);
                }
                if (type != typeof(Object)) return null;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in new[] { ".json", ".txt", ".xml", ".bytes", ".csv" })
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(basePath) };
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(basePath + ".asset"))
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = Path.GetFileName(basePath);
                ViewLoader.Populate(so, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(basePath + ".asset")), null);
                return so;
            }
            return null;
        }

        static Object Placeholder(string path, Type type)
        {
            if (!typeof(IArtAsset).IsAssignableFrom(type)) return null;
            if (type.IsAbstract) type = typeof(Object).Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }
    }
}
