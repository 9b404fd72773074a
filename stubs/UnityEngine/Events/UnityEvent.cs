// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent listener lists: the
// runtime listeners, and the calls a scene or prefab wires (persistent calls, which a copy keeps,
// pointed at the copy's objects).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
        protected readonly List<KeyValuePair<Object, MethodInfo>> persistentCalls = new List<KeyValuePair<Object, MethodInfo>>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        // Not Unity's API: the host wires a call as the scene or prefab file holds it.
        public void AddPersistentListener(Object target, MethodInfo method)
        {
            persistentCalls.Add(new KeyValuePair<Object, MethodInfo>(target, method));
        }

        // A scene's wiring stands only where the game's code adds no listener of its own: the
        // host wires buttons by their handlers' names, and a prefab never wires a button twice.
        protected void InvokePersistent(object[] args)
        {
            if (listeners.Count == 0)
            {
                foreach (KeyValuePair<Object, MethodInfo> call in persistentCalls.ToArray())
                {
                    // A call wired to a method that takes no argument is made without the event's.
                    call.Value.Invoke(call.Key, call.Value.GetParameters().Length == 0 ? null : args);
                }
            }
        }

        internal UnityEventBase CopyFor(Func<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (KeyValuePair<Object, MethodInfo> call in persistentCalls)
            {
                copy.persistentCalls.Add(new KeyValuePair<Object, MethodInfo>(map(call.Key), call.Value));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in listeners.ToArray())
            {
                ((UnityAction)call)();
            }
            InvokePersistent(null);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in listeners.ToArray())
            {
                ((UnityAction<T0>)call)(arg0);
            }
            InvokePersistent(new object[] { arg0 });
        }
    }
}
