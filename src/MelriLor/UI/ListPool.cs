/*
 * Keeps one shared pool of List<T> for each element type T, built with a callback that clears a
 * list, so borrowed lists can be reused.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace MelriLor.UI
{
    public static class ListPool<T>
    {
        private static readonly ObjectPool<List<T>> s_ListPool =
            new ObjectPool<List<T>>(null, l => l.Clear());

        public static List<T> Get()
        {
            return s_ListPool.Get();
        }

        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}
