using System.Collections.Generic;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// A plain pool of reusable objects. Get hands back a released object, or a new one when the
    /// pool is empty; Release puts it back. The optional actions run on every Get and Release.
    /// </summary>
    internal class TMP_ObjectPool<T> where T : new()
    {
        private readonly Stack<T> m_Stack = new Stack<T>();
        private readonly UnityAction<T> m_ActionOnGet;
        private readonly UnityAction<T> m_ActionOnRelease;

        public TMP_ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
        }

        public T Get()
        {
            T element = m_Stack.Count == 0 ? new T() : m_Stack.Pop();
            if (m_ActionOnGet != null)
                m_ActionOnGet(element);
            return element;
        }

        public void Release(T element)
        {
            // Releasing the same object twice in a row would hand it out twice later.
            if (m_Stack.Count > 0 && ReferenceEquals(m_Stack.Peek(), element))
            {
                UnityEngine.Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
                return;
            }
            if (m_ActionOnRelease != null)
                m_ActionOnRelease(element);
            m_Stack.Push(element);
        }
    }
}
