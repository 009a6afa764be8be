// Part of the engine stand-in: calls the MonoBehaviour messages (Awake, OnEnable, Start, OnDisable, OnDestroy)
// the way Unity does when objects are created, activated, enabled and destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Calls MonoBehaviour messages by reflection and caches the method found for each type and
    /// name. The m_Awoken, m_OnEnableCalled and m_Destroyed flags make Awake, OnEnable, OnDisable
    /// and OnDestroy fire once per change. Awaken registers a behaviour with EngineLoop before
    /// Awake, then enables it if it is still enabled, alive and active. Snapshot records
    /// activeInHierarchy for a subtree before a change, and Apply afterwards awakens, enables or
    /// disables (and stops the coroutines of) only the objects whose state flipped; it does nothing
    /// while EngineLoop is building. Exceptions thrown by a message are logged, not passed on.
    /// </summary>
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static long s_EnableSeq;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
            {
                foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == name && c.GetParameters().Length <= 1 && !c.IsGenericMethodDefinition) { m = c; if (c.GetParameters().Length == 0) break; }
            }
            s_Methods[key] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour; exceptions are logged, as Unity does. An IEnumerator result runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) EngineLoop.StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        /// <summary>Calls a message that takes one argument (OnApplicationPause(bool), OnApplicationFocus(bool)).</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null || m.GetParameters().Length != 1) return;
            try { m.Invoke(mb, new[] { arg }); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        /// <summary>Calls a parameterless message on any object (ScriptableObject's Awake/OnEnable).</summary>
        internal static void SendMessage(object target, string message)
        {
            for (var t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                return;
            }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Awoken || mb.m_Destroyed) return;
            mb.m_Awoken = true;
            EngineLoop.Register(mb);
            Send(mb, "Awake");
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = true;
            mb.m_EnableSeq = ++s_EnableSeq;
            Send(mb, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!(c is MonoBehaviour mb) || !mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                EngineLoop.StopAllCoroutines(mb);
                EngineLoop.CancelInvoke(mb, null);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---- activation changes: remember who was active, then send the messages to those that changed ----
        internal sealed class ActiveState { internal List<(GameObject go, bool was)> items = new List<(GameObject, bool)>(); }

        internal static ActiveState Snapshot(GameObject root)
        {
            var s = new ActiveState();
            Collect(root, s);
            return s;
        }
        static void Collect(GameObject go, ActiveState s)
        {
            s.items.Add((go, go.activeInHierarchy));
            foreach (var c in go.transform.m_Children) Collect(c.gameObject, s);
        }

        internal static void Apply(ActiveState s)
        {
            if (EngineLoop.Building) return;
            foreach (var (go, was) in s.items)
            {
                if (go.m_Destroyed) continue;
                bool now = go.activeInHierarchy;
                if (now == was) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (now)
                    {
                        if (!mb.m_Awoken) Awaken(mb);
                        else if (mb.m_Enabled) Enable(mb);
                    }
                    else
                    {
                        Disable(mb);
                        EngineLoop.StopAllCoroutines(mb);
                    }
                }
            }
        }

        /// <summary>Runs Awake/OnEnable for a freshly built or cloned hierarchy that is active in a scene.</summary>
        internal static void Activate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (var c in root.m_Components.ToArray()) Awaken(c);
            foreach (var child in root.transform.m_Children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }
    }
}
