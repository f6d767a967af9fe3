using System.Collections.Generic;

using UnityEngine.Events;

namespace MelriLor.UI
{
    /// <summary>
    /// Keeps released objects for reuse and makes a new one when none is free. The actions run on
    /// every Get and Release; either may be null.
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> m_stack = new Stack<T>();
        private readonly UnityAction<T> m_actionOnGet;
        private readonly UnityAction<T> m_actionOnRelease;

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            m_actionOnGet = actionOnGet;
            m_actionOnRelease = actionOnRelease;
        }

        public T Get()
        {
            T element = m_stack.Count == 0 ? new T() : m_stack.Pop();
            if (m_actionOnGet != null)
            {
                m_actionOnGet(element);
            }
            return element;
        }

        public void Release(T element)
        {
            if (m_actionOnRelease != null)
            {
                m_actionOnRelease(element);
            }
            m_stack.Push(element);
        }
    }
}
