// Engine stand-in: the yield instructions a coroutine may return, Coroutine, and AsyncOperation; Engine runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_Stamp, m_Frame;
        internal float m_WakeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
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

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        Action<AsyncOperation> m_Completed;
        public bool isDone { get { return m_IsDone; } }
        /// <summary>
        /// Only 0 before completion and 1 after; Unity's progress moves through values in between
        /// while the operation runs.
        /// </summary>
        public float progress { get { return m_IsDone ? 1f : 0f; } }
        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            if (m_Completed != null) m_Completed(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }
}
