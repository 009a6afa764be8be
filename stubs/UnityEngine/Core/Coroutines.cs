// Stand-in for Unity's coroutine types: Coroutine, the yield instructions (WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction) and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Defines the values a coroutine can yield and the Coroutine record the frame loop steps
    /// through. The record keeps a stack of nested iterators. SetWait sorts each yielded value into
    /// a Wait kind, setting a WaitForSeconds deadline from Time.time at the moment of the yield.
    /// Ready then says whether that wait is over in a given loop phase. Null, or a value of a type
    /// not listed, waits one frame, as in Unity. Custom instructions, other coroutines and async
    /// operations are checked only in the per-frame phase.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Custom, Other }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal bool done;
        internal int lastFrame;
        internal Wait wait;
        object m_Waiting;
        float m_Until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            methodName = MethodNameOf(routine);
        }

        // compiler-generated iterator types are named "<Method>d__N"
        static string MethodNameOf(IEnumerator e)
        {
            var n = e.GetType().Name;
            int a = n.IndexOf('<'), b = n.IndexOf('>');
            return a >= 0 && b > a ? n.Substring(a + 1, b - a - 1) : n;
        }

        internal void SetWait(object cur)
        {
            m_Waiting = cur;
            if (cur == null) wait = Wait.Frame;
            else if (cur is WaitForSeconds s) { wait = Wait.Seconds; m_Until = Time.time + s.m_Seconds; }
            else if (cur is WaitForEndOfFrame) wait = Wait.EndOfFrame;
            else if (cur is WaitForFixedUpdate) wait = Wait.FixedUpdate;
            else if (cur is CustomYieldInstruction || cur is Coroutine || cur is AsyncOperation) wait = Wait.Custom;
            else wait = Wait.Frame;
        }

        internal bool Ready(Wait phase)
        {
            switch (wait)
            {
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                case Wait.Seconds: return phase == Wait.Frame && Time.time >= m_Until;
                case Wait.Custom:
                    if (phase != Wait.Frame) return false;
                    if (m_Waiting is CustomYieldInstruction c) return !c.keepWaiting;
                    if (m_Waiting is Coroutine co) return co.done;
                    return ((AsyncOperation)m_Waiting).isDone;
                default: return phase == Wait.Frame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : m_Progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        Action<AsyncOperation> m_Completed;

        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            m_Completed?.Invoke(this);
        }
    }
}
