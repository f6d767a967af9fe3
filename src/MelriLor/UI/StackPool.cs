/*
 * Pools Stack<T> instances per element type through one static ObjectPool, built with a callback
 * that clears a stack; Get and Release forward to it.
 */
using UnityEngine.Events;
using System.Collections.Generic;

namespace MelriLor.UI
{
    public static class StackPool<T>
    {
        private static readonly ObjectPool<Stack<T>> s_StackPool = new ObjectPool<Stack<T>>(null, l => l.Clear());
        public static Stack<T> Get()
        {
            return s_StackPool.Get();
        }

        public static void Release(Stack<T> toRelease)
        {
            s_StackPool.Release(toRelease);
        }
    }
}
