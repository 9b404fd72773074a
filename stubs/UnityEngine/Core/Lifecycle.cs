// Stand-in machinery (not a Unity API): the live-object registry, Unity's message order and destruction.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Queue<MonoBehaviour> startQueue = new Queue<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
        internal static int suspended;
        private static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();

        private sealed class Messages
        {
            /// <summary>
            /// Only these seven messages are ever sent in this stub; Unity also sends others, such
            /// as FixedUpdate, OnApplicationQuit and the collision and trigger messages, which stay
            /// uncalled here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();

        private static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy")
                };
                messageCache[type] = m;
            }
            return m;
        }

        private static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        internal static void Call(MonoBehaviour target, MethodInfo method)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.Report(e.InnerException ?? e);
            }
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Refresh(Behaviour behaviour)
        {
            MonoBehaviour mb = behaviour as MonoBehaviour;
            if (ReferenceEquals(mb, null) || mb.destroyed || ReferenceEquals(mb.owner, null))
            {
                return;
            }
            if (suspended > 0)
            {
                deferred.Add(mb);
                return;
            }
            GameObject go = mb.owner;
            if (go.destroyed || go.IsAsset)
            {
                return;
            }
            if (go.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, MessagesOf(mb.GetType()).Awake);
                if (mb.destroyed)
                {
                    return;
                }
            }
            bool shouldLive = mb.enabled && go.activeInHierarchy && !go.destroyed;
            if (shouldLive && !mb.live)
            {
                mb.live = true;
                if (!mb.started && !mb.startQueued)
                {
                    mb.startQueued = true;
                    startQueue.Enqueue(mb);
                }
                Call(mb, MessagesOf(mb.GetType()).OnEnable);
            }
            else if (!shouldLive && mb.live)
            {
                mb.live = false;
                if (!go.activeInHierarchy)
                {
                    Coroutines.StopAll(mb);
                }
                Call(mb, MessagesOf(mb.GetType()).OnDisable);
            }
        }

        // Called when a scene builder is done: the scene's behaviours get Awake/OnEnable in the order they were added.
        internal static void Resume()
        {
            suspended--;
            if (suspended == 0)
            {
                MonoBehaviour[] waiting = deferred.ToArray();
                deferred.Clear();
                foreach (MonoBehaviour mb in waiting)
                {
                    Refresh(mb);
                }
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b)
                {
                    Refresh(b);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && needed != type && go.GetComponentOfType(needed) == null)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                {
                    go.transformComponent.ReplaceWith(new RectTransform());
                }
                return go.transform;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            go.Attach(component);
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                Refresh(mb);
            }
            return component;
        }

        internal static List<T> FindLive<T>(bool firstOnly) where T : Object
        {
            List<T> result = new List<T>();
            for (int i = 0; i < gameObjects.Count; i++)
            {
                GameObject go = gameObjects[i];
                if (go.destroyed || !go.activeInHierarchy || go.IsAsset)
                {
                    continue;
                }
                if (go is T self)
                {
                    result.Add(self);
                }
                foreach (Component c in go.components)
                {
                    if (c is T found)
                    {
                        result.Add(found);
                    }
                }
                if (firstOnly && result.Count > 0)
                {
                    break;
                }
            }
            return result;
        }

        internal static GameObject FindGameObject(string name)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go.name == name && !go.destroyed && go.activeInHierarchy && !go.IsAsset)
                {
                    return go;
                }
            }
            return null;
        }

        internal static void DestroyDeferred(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyAfter(Object obj, float time)
        {
            if (!ReferenceEquals(obj, null))
            {
                timedDestroy.Add(new KeyValuePair<Object, float>(obj, time));
            }
        }

        internal static void DestroyPending()
        {
            for (int i = timedDestroy.Count - 1; i >= 0; i--)
            {
                if (timedDestroy[i].Value <= Time.time)
                {
                    DestroyDeferred(timedDestroy[i].Key);
                    timedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children)
            {
                CollectTree(child.gameObject, into);
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.live)
                    {
                        mb.live = false;
                        Coroutines.StopAll(mb);
                        Call(mb, MessagesOf(mb.GetType()).OnDisable);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                    {
                        Call(mb, MessagesOf(mb.GetType()).OnDestroy);
                    }
                }
            }
            root.transform.DetachFromParent();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        behaviours.Remove(mb);
                    }
                }
                go.destroyed = true;
                gameObjects.Remove(go);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Call(mb, MessagesOf(mb.GetType()).OnDisable);
                }
                if (mb.awoken)
                {
                    Call(mb, MessagesOf(mb.GetType()).OnDestroy);
                }
                Coroutines.StopAll(mb);
                behaviours.Remove(mb);
            }
            if (!ReferenceEquals(c.owner, null))
            {
                c.owner.components.Remove(c);
            }
            c.destroyed = true;
        }

        internal static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour mb = startQueue.Dequeue();
                mb.startQueued = false;
                if (mb.destroyed || !mb.live || mb.started)
                {
                    continue;
                }
                mb.started = true;
                // A Start that returns IEnumerator is only invoked here, and its enumerator is
                // dropped; Unity runs such a Start as a coroutine.
                Call(mb, MessagesOf(mb.GetType()).Start);
            }
        }

        // As Unity's update lists take in a behaviour enabled during the pass only on the next
        // pass, the behaviours updated are those live when the pass begins (and still live).
        internal static void RunUpdates(bool late)
        {
            foreach (MonoBehaviour mb in behaviours.Where(mb => mb.live && mb.started).ToArray())
            {
                if (!mb.destroyed && mb.live)
                {
                    Messages m = MessagesOf(mb.GetType());
                    Call(mb, late ? m.LateUpdate : m.Update);
                }
            }
        }

        internal static void ResetAll()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parent, null))
                {
                    DestroyNow(go);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            startQueue.Clear();
            pendingDestroy.Clear();
            deferred.Clear();
            timedDestroy.Clear();
            suspended = 0;
        }
    }
}
