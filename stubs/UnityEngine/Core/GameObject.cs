// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable down the hierarchy),
// layer, tag, scene membership and lookups by name or tag.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal SceneRegistry.SceneData m_Scene;
        [NonSerialized] internal bool m_IsPrefab;   // an asset (template): no lifecycle, not found by Find
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!EngineLoop.Building) MoveToScene(SceneRegistry.Active);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any integer is stored as the layer here, whereas Unity accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, whereas Unity throws a UnityException when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) { return tag == t; }
        public Scene scene { get { return new Scene(m_Scene); } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsPrefab || !m_ActiveSelf) return false;
                var p = m_Transform.parent;
                return p == null ? m_Scene != null : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object is silently ignored here, while Unity throws a
            // MissingReferenceException when SetActive is called on a destroyed GameObject.
            if (m_ActiveSelf == value || m_Destroyed) return;
            var before = Lifecycle.Snapshot(this);
            m_ActiveSelf = value;
            Lifecycle.Apply(before);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == null || m_Destroyed) return null;
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (!(m_Transform is RectTransform)) m_Transform = m_Transform.ConvertToRect();
                return m_Transform;
            }
            // Only RequireComponent is honoured here; DisallowMultipleComponent is not checked, so
            // a second copy is added where Unity refuses it and returns null.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (!EngineLoop.Building && activeInHierarchy) Lifecycle.Awaken(c);
            return c;
        }

        internal void RemoveComponent(Component c) { m_Components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => IsAlive(c) && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectChildren(this, type, includeInactive, list);
            return list.ToArray();
        }
        // Without includeInactive the search skips the children switched off below the object it starts on; the object
        // itself and its parents' activity do not count (a hidden button still finds its own label, as the game expects).
        static void CollectChildren(GameObject go, Type type, bool includeInactive, List<Component> list, bool root = true)
        {
            if (!includeInactive && !root && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components) if (IsAlive(c) && type.IsInstanceOfType(c)) list.Add(c);
            foreach (var child in go.m_Transform.m_Children.ToArray()) CollectChildren(child.gameObject, type, includeInactive, list, false);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !m_IsPrefab) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---- scenes ----
        internal void MoveToScene(SceneRegistry.SceneData scene)
        {
            if (m_Scene == scene) return;
            m_Scene?.roots.Remove(this);
            SetSceneRecursive(scene);
            if (m_Transform.parent == null && scene != null) scene.roots.Add(this);
        }
        internal void SetSceneRecursive(SceneRegistry.SceneData scene)
        {
            m_Scene = scene;
            foreach (var c in m_Transform.m_Children) c.gameObject.SetSceneRecursive(scene);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            if (activeInHierarchy)
                foreach (var c in m_Components.ToArray()) Lifecycle.Disable(c);
            foreach (var c in m_Components.ToArray()) Lifecycle.DestroyComponent(c);
            m_Destroyed = true;
            if (m_Transform.parent != null) m_Transform.parent.m_Children.Remove(m_Transform);
            m_Scene?.roots.Remove(this);
        }

        // ---- static lookups ----
        public static GameObject Find(string name)
        {
            foreach (var root in SceneRegistry.AllRoots())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (root.name != path.Substring(0, slash)) continue;
                    var t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    continue;
                }
                var found = FindActiveByName(root, name);
                if (found != null) return found;
            }
            return null;
        }
        static GameObject FindActiveByName(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == name) return go;
            foreach (var c in go.m_Transform.m_Children)
            {
                var f = FindActiveByName(c.gameObject, name);
                if (f != null) return f;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array in this stub, unlike Unity, which throws a
            // UnityException for a tag missing from the tag list.
            return SceneRegistry.AllSceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

}
