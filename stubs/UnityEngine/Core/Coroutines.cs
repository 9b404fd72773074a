// Stand-in machinery (not a Unity API): steps coroutines the way Unity resumes them after Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Start(Coroutine c)
        {
            if (!c.owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + c.owner.name + "' is inactive!");
                c.finished = true;
                return;
            }
            running.Add(c);
            Step(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.coroutines)
            {
                c.finished = true;
                running.Remove(c);
            }
            owner.coroutines.Clear();
        }

        internal static void RunFrame()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.finished && c.lastStepFrame != Time.frameCount && IsReady(c))
                {
                    Step(c);
                }
            }
        }

        private static bool IsReady(Coroutine c)
        {
            object wait = c.waitingOn;
            if (wait == null)
            {
                return true;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= c.resumeTime;
            }
            if (wait is Coroutine other)
            {
                return other.finished;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            PropertyInfo isDone = wait.GetType().GetProperty("IsDone") ?? wait.GetType().GetProperty("isDone");
            if (isDone != null && isDone.PropertyType == typeof(bool))
            {
                return (bool)isDone.GetValue(wait);
            }
            return true;
        }

        private static void Step(Coroutine c)
        {
            c.lastStepFrame = Time.frameCount;
            c.waitingOn = null;
            while (!c.finished)
            {
                if (c.stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.Report(e);
                    Finish(c);
                    return;
                }
                if (c.finished)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object value = top.Current;
                if (value is IEnumerator nested && !ReferenceEquals(nested, top))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = value;
                if (value is WaitForSeconds wait)
                {
                    c.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
            c.owner.coroutines.Remove(c);
        }

        internal static void ResetAll()
        {
            running.Clear();
        }
    }
}
