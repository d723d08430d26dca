// Stand-in for UnityEngine.Events. Persistent listeners (what a scene wires, here the host's
// builders through UnityEventTools) are copied by Instantiate and re-pointed at the clone's own
// components; runtime listeners (AddListener) are not copied, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal sealed class Call
        {
            internal Delegate target;
            internal object[] arguments;
        }

        [NonSerialized] internal List<Call> persistent = new List<Call>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        internal void AddPersistent(Delegate d, object[] arguments) { persistent.Add(new Call { target = d, arguments = arguments }); }

        protected void InvokeAll(object[] args)
        {
            foreach (Call c in persistent.ToArray())
            {
                try { c.target.DynamicInvoke(c.arguments ?? args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (Delegate d in runtime.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Call c in persistent)
            {
                Delegate d = c.target;
                var owner = d.Target as Object;
                Object mapped;
                if (owner != null && map.TryGetValue(owner, out mapped)) d = Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                object[] args = c.arguments;
                if (args != null && args.Length == 1 && args[0] is Object && map.TryGetValue((Object)args[0], out mapped)) args = new object[] { mapped };
                copy.persistent.Add(new Call { target = d, arguments = args });
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { runtime.Add(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { runtime.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { runtime.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(new object[] { arg0, arg1, arg2 }); }
    }

    /// <summary>Stand-in for the editor's UnityEventTools: how a scene (here a host builder) wires persistent listeners.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistent(call, null); }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }
    }
}
