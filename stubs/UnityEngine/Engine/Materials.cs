// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock: no shading happens; a shader is a named
// asset and materials and property blocks keep the property values set on them (by name or by Shader.PropertyToID id).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object, IArtAsset
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>No shader is compiled here, so every shader name is available: one shared Shader asset per name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Unity returns null for a name whose shader is not in the build; here a missing or
            // destroyed entry is replaced by a new Shader under that name.
            if (!s_Shaders.TryGetValue(name, out var shader) || !IsAlive(shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id per property name, as Unity gives for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (!s_Ids.TryGetValue(name, out int id))
            {
                id = s_Names.Count + 1;
                s_Ids[name] = id;
                s_Names.Add(name);
            }
            return id;
        }
    }

    /// <summary>Property values of a material or property block, by property id (engine-internal, copied by Instantiate).</summary>
    internal sealed class PropertySheet
    {
        internal enum Kind { Float, Color, Texture }

        internal struct Entry
        {
            public int id;
            public Kind kind;
            public float f;
            public Color c;
            public Texture t;
        }

        internal List<Entry> entries = new List<Entry>();

        int Find(int id, Kind kind)
        {
            for (int i = 0; i < entries.Count; i++) if (entries[i].id == id && entries[i].kind == kind) return i;
            return -1;
        }

        void Set(Entry e)
        {
            int i = Find(e.id, e.kind);
            if (i >= 0) entries[i] = e; else entries.Add(e);
        }

        internal void SetFloat(int id, float v) { Set(new Entry { id = id, kind = Kind.Float, f = v }); }
        internal void SetColor(int id, Color v) { Set(new Entry { id = id, kind = Kind.Color, c = v }); }
        internal void SetTexture(int id, Texture v) { Set(new Entry { id = id, kind = Kind.Texture, t = v }); }
        internal bool Has(int id, Kind kind) { return Find(id, kind) >= 0; }
        internal bool HasAny(int id) { return entries.Exists(e => e.id == id); }
        internal float GetFloat(int id) { int i = Find(id, Kind.Float); return i >= 0 ? entries[i].f : 0f; }
        internal Color GetColor(int id) { int i = Find(id, Kind.Color); return i >= 0 ? entries[i].c : new Color(0f, 0f, 0f, 0f); }
        internal Texture GetTexture(int id) { int i = Find(id, Kind.Texture); return i >= 0 ? entries[i].t : null; }
        internal void CopyFrom(PropertySheet other) { entries = new List<Entry>(other.entries); }
        internal void Clear() { entries.Clear(); }
    }

    public class Material : Object, IArtAsset
    {
        Shader m_Shader;
        PropertySheet m_Properties = new PropertySheet();

        Material() { }

        public Material(Shader shader)
        {
            if ((object)shader == null) throw new ArgumentNullException(nameof(shader));
            m_Shader = shader;
        }

        public Material(Material source)
        {
            if ((object)source == null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            m_Properties.CopyFrom(source.m_Properties);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Texture mainTexture
        {
            // The texture is always stored under "_MainTex" here, whatever the shader; Unity uses
            // the property the shader marks as its main texture and falls back to "_MainTex" only
            // when none is marked.
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>Shaders are not compiled here, so a material "has" the properties that were set on it.</summary>
        public bool HasProperty(string name) { return m_Properties.HasAny(Shader.PropertyToID(name)); }

        public void SetFloat(string name, float value) { m_Properties.SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties.SetFloat(nameID, value); }
        public float GetFloat(string name) { return m_Properties.GetFloat(Shader.PropertyToID(name)); }
        public void SetColor(int nameID, Color value) { m_Properties.SetColor(nameID, value); }
        public Color GetColor(string name) { return m_Properties.GetColor(Shader.PropertyToID(name)); }
        void SetTexture(string name, Texture value) { m_Properties.SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(string name) { return m_Properties.GetTexture(Shader.PropertyToID(name)); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertySheet m_Sheet = new PropertySheet();

        public void SetFloat(string name, float value) { m_Sheet.SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(string name) { return m_Sheet.GetFloat(Shader.PropertyToID(name)); }
        public bool HasFloat(string name) { return m_Sheet.Has(Shader.PropertyToID(name), PropertySheet.Kind.Float); }
        public Color GetColor(string name) { return m_Sheet.GetColor(Shader.PropertyToID(name)); }
        public bool HasColor(string name) { return m_Sheet.Has(Shader.PropertyToID(name), PropertySheet.Kind.Color); }
        public void SetTexture(string name, Texture value) { m_Sheet.SetTexture(Shader.PropertyToID(name), value); }
    }
}
