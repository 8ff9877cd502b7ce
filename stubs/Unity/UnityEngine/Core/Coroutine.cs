// Stand-in for the Unity engine API (UnityEngine.Coroutine, YieldInstruction, WaitForSeconds, WaitUntil,
// WaitWhile, WaitForEndOfFrame, WaitForSecondsRealtime, CustomYieldInstruction,
// AsyncOperation); not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;          // what the top routine yielded
        internal int m_YieldFrame;          // frame in which it yielded
        internal Engine.Phase m_YieldPhase; // loop phase in which it yielded
        internal float m_ResumeTime;        // for WaitForSeconds(Realtime)
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Owner?.m_Coroutines.Remove(this);
        }

        bool Ready(Engine.Phase phase)
        {
            object w = m_Waiting;
            if (w == Engine.s_RunNow) return true;
            int frame = Time.frameCount;
            switch (w)
            {
                case WaitForEndOfFrame _:
                    return phase == Engine.Phase.EndOfFrame && (frame > m_YieldFrame || m_YieldPhase != Engine.Phase.EndOfFrame);
                case WaitForSeconds _:
                    return phase == Engine.Phase.Update && frame > m_YieldFrame && Time.time >= m_ResumeTime;
                case WaitForSecondsRealtime _:
                    return phase == Engine.Phase.Update && frame > m_YieldFrame && Time.realtimeSinceStartup >= m_ResumeTime;
                case Coroutine c:
                    return c.m_Done && (phase == Engine.Phase.Update || phase == Engine.Phase.EndOfFrame);
                case AsyncOperation op:
                    return op.isDone && phase == Engine.Phase.Update;
                default:
                    return phase == Engine.Phase.Update && frame > m_YieldFrame;
            }
        }

        /// <summary>Advances the routine while it can; returns true when it has finished.</summary>
        internal bool Step(Engine.Phase phase)
        {
            while (true)
            {
                if (m_Done) return true;
                if (m_Owner != null && !m_Owner) { Stop(); return true; }
                if (!Ready(phase)) return false;
                var top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    Engine.ReportException(e);
                    return true;
                }
                if (m_Done) return true; // stopped from inside
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        m_Done = true;
                        m_Owner?.m_Coroutines.Remove(this);
                        return true;
                    }
                    m_Waiting = Engine.s_RunNow;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine))
                {
                    m_Stack.Push(nested);
                    m_Waiting = Engine.s_RunNow;
                    continue;
                }
                m_Waiting = y;
                m_YieldFrame = Time.frameCount;
                m_YieldPhase = phase;
                if (y is WaitForSeconds wfs) m_ResumeTime = Time.time + wfs.m_Seconds;
                else if (y is WaitForSecondsRealtime wfsr) m_ResumeTime = Time.realtimeSinceStartup + wfsr.waitTime;
                return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    /// <summary>Asynchronous operation; the stand-in's producers call <see cref="SetDone"/> when finished.</summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { }

        public bool isDone => m_IsDone;
        public float progress { get => m_IsDone ? 1f : m_Progress; internal set => m_Progress = value; }
        /// <summary>
        /// Priority is stored here but never read. In Unity, it sets the order in which pending
        /// asynchronous operations run.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        /// <summary>Marks the operation finished and raises <c>completed</c> (stand-in hook for U2 and others).</summary>
        protected internal void SetDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            var c = m_Completed;
            m_Completed = null;
            if (c == null) return;
            if (Engine.IsMainThread) c(this);
            else Engine.RunOnMainThread(() => c(this));
        }
    }
}
