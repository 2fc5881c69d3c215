// Engine stand-in: UnityEngine.Events. A UnityEvent keeps the listeners added at run time and calls them in order;
// listeners added while it is invoked take effect from the next Invoke. Persistent listeners (a target and a method
// name, as a prefab wires them in the editor; a prefab descriptor writes them "@child/path:Type.Method") are
// serialized, so Instantiate points them at the copy, and they are called first, with the event's argument when
// the method takes one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> m_Listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        /// <summary>
        /// Removes only the first equal delegate; Unity removes every runtime listener with the
        /// same target and method, so there a listener added twice goes at once.
        /// </summary>
        protected void Remove(Delegate d) { m_Listeners.Remove(d); }
        protected IEnumerable<Delegate> Snapshot() { InvokePersistent(); return m_Listeners.ToArray(); }
        protected IEnumerable<Delegate> Snapshot(object arg0) { InvokePersistent(arg0); return m_Listeners.ToArray(); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }
        internal void AddPersistentListener(Object target, string methodName) { m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName }); }

        void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null) continue;
                MethodInfo m = call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == call.m_MethodName && x.GetParameters().Length <= Math.Min(args.Length, 1));
                if (m == null) throw new MissingMethodException(call.m_Target.GetType().Name, call.m_MethodName);
                try { m.Invoke(call.m_Target, m.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot(arg0)) ((UnityAction<T0>)d)(arg0); }
    }
    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        /// <summary>
        /// These events have no Invoke in this stub, unlike Unity's, so they can gather listeners
        /// but never call them.
        /// </summary>
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
    }
    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
    }
    [Serializable]
    public abstract class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Remove(call); }
    }
}
