// Part of the engine stand-in: the frame loop that Unity's player runs (FixedUpdate and 2D contacts, Start, Update,
// coroutines, Invoke, LateUpdate, canvas update, OnGUI, end of frame, Destroy), on a simulated clock. The Player (stubs/Player) calls RunFrame;
// async continuations posted to the main thread run inside the frame, as with Unity's synchronization context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static int s_Building;
        internal static bool Building { get { return s_Building > 0; } }
        internal static void BeginBuild() { s_Building++; }
        internal static void EndBuild() { s_Building--; }

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<MonoBehaviour, int> s_Order = new Dictionary<MonoBehaviour, int>();
        static int s_Seq;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_Destroy = new List<(Object, float)>();
        static float s_FixedAccum;

        /// <summary>True once Application.Quit was called; the Player stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        public static MainThreadContext Context { get; private set; }

        /// <summary>Makes the calling thread a main thread: async continuations posted to it run in RunFrame.</summary>
        public static void Init()
        {
            if (Context == null) Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static void Register(MonoBehaviour mb)
        {
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), true);
            int order = attr != null ? attr.order : 0;
            s_Order[mb] = order;
            int i = s_Behaviours.Count;
            while (i > 0 && s_Order[s_Behaviours[i - 1]] > order) i--;
            s_Behaviours.Insert(i, mb);
            s_Seq++;
        }

        // ---- the frame ----
        public static void RunFrame(float dt)
        {
            if (Context != null) SynchronizationContext.SetSynchronizationContext(Context);   // the thread that runs frames is the main thread
            Time.BeginFrame(dt);
            SceneManagement.SceneRegistry.ProcessPending();
            Prune();

            s_FixedAccum += Time.deltaTime;
            int steps = 0;
            while (s_FixedAccum >= Time.fixedDeltaTime && steps++ < 8)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.UpdateContacts();
                ResumeCoroutines(Coroutine.Wait.FixedUpdate);
            }

            RunStarts();
            Broadcast("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            Context?.Drain();
            SceneManagement.SceneRegistry.ProcessAsync();
            Broadcast("LateUpdate");
            Canvas.SendWillRenderCanvases();
            Broadcast("OnGUI");
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
        }

        /// <summary>True while the application is in the background (SetPaused): a device runs no frames then.</summary>
        public static bool Paused { get; private set; }

        /// <summary>The application goes to the background (paused) or comes back, as on a device: Unity sends
        /// OnApplicationFocus(false) then OnApplicationPause(true), and on return OnApplicationPause(false) then
        /// OnApplicationFocus(true), to the behaviours of active objects.</summary>
        public static void SetPaused(bool paused)
        {
            if (paused == Paused) return;
            Paused = paused;
            var messages = paused ? new[] { ("OnApplicationFocus", false), ("OnApplicationPause", true) }
                : new[] { ("OnApplicationPause", false), ("OnApplicationFocus", true) };
            foreach (var (message, arg) in messages)
                foreach (var mb in s_Behaviours.ToArray())
                    if (Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) Lifecycle.Send(mb, message, arg);
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour and the Application.quitting event.</summary>
        public static void Shutdown()
        {
            foreach (var mb in s_Behaviours.ToArray()) if (Object.IsAlive(mb)) Lifecycle.Send(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
        }

        static void Prune()
        {
            foreach (var b in s_Behaviours.Where(b => b.m_Destroyed).ToArray()) s_Order.Remove(b);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 4; pass++)
            {
                var pending = s_Behaviours.Where(b => !b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled).ToArray();
                if (pending.Length == 0) return;
                foreach (var mb in pending)
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Lifecycle.Send(mb, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            // Unity's rule: only the behaviours enabled when the phase starts get it; one switched on during the
            // phase (a panel opened by another's Update) waits for the next frame. Within an execution order they
            // run in the order they were last enabled (a panel opened from a menu runs after the menu, the hero
            // made at start runs before a talk box opened later), as the game's input handling expects.
            foreach (var mb in s_Behaviours.Where(b => b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled)
                         .OrderBy(b => s_Order[b]).ThenBy(b => b.m_EnableSeq).ToArray())
                if (!mb.m_Destroyed && mb.isActiveAndEnabled) Lifecycle.Send(mb, message);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is GameObject || obj is Component) s_Destroy.Add((obj, Time.time + t));
            else obj.DestroyNow();
        }
        static void RunDestroys()
        {
            var due = s_Destroy.Where(d => d.at <= Time.time).ToList();
            s_Destroy.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) if (Object.IsAlive(d.obj)) d.obj.DestroyNow();
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object key)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.owner != owner || co.done) continue;
                if (key is Coroutine c ? co == c : key is IEnumerator e ? co.root == e : key is string s && co.methodName == s)
                    co.done = true;
            }
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_Coroutines) if (co.owner == owner) co.done = true;
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.done || co.lastFrame == Time.frameCount && phase == Coroutine.Wait.Frame && co.wait == Coroutine.Wait.Frame) continue;
                if (!Object.IsAlive(co.owner)) { co.done = true; continue; }
                if (co.Ready(phase)) Step(co);
            }
            s_Coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.SetWait(cur);
                return;
            }
        }

        // ---- Invoke ----
        sealed class InvokeEntry { internal MonoBehaviour mb; internal string method; internal float at; }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { mb = mb, method = method, at = Time.time + time });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            s_Invokes.RemoveAll(e => e.mb == mb && (method == null || e.method == method));
        }
        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (!Object.IsAlive(e.mb)) { s_Invokes.Remove(e); continue; }
                if (e.at > Time.time) continue;
                s_Invokes.Remove(e);
                Lifecycle.Send(e.mb, e.method);
            }
        }
    }

    /// <summary>Runs continuations posted from any thread on the main thread, inside the frame.</summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly int m_Thread = Environment.CurrentManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) { m_Queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_Thread) d(state);
            else
            {
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }
        }
        public override SynchronizationContext CreateCopy() { return this; }

        internal void Drain()
        {
            int n = m_Queue.Count;
            while (n-- > 0 && m_Queue.TryDequeue(out var item))
            {
                try { item.cb(item.state); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }
}
