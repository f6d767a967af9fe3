/*
 * Component pool keyed by the name GetPrefabName returns: m_pooledObjects holds idle instances per
 * name, m_allObjects every instance. Despawning deactivates an instance, parents it under the
 * pool's transform and pushes it on its stack. IsInPool checks that parent link, so DespawnAll
 * skips instances already returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PrefabPool<T> : MonoBehaviour where T : Component {
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without a null check.
    /// </summary>
    public event Action<T> OnInstantiateNew = delegate {};
    //The objects that have been prewarmed and ready to be used
    private Dictionary<string, Stack<T>> m_pooledObjects = new Dictionary<string, Stack<T>>();
    //All the objects. Mostly to check if an object belongs to a pool.
    private Dictionary<string, List<T>> m_allObjects = new Dictionary<string, List<T>>();

    public void Despawn(T instance, float delay) {
		StartCoroutine(DespawnDelayCoroutine(instance, delay));
	}

	IEnumerator DespawnDelayCoroutine(T instance, float delay) {
		// Time.time is scaled game time, so a 2-second delay started at time 10 returns the
		// instance once time reaches 12.
		delay += Time.time; // delay is now End Time
		yield return new WaitWhile(() => Time.time < delay);
		Despawn(instance);
	}

    public void Despawn(T instance) {
        Stack<T> pool = null;
        if (!m_pooledObjects.TryGetValue(PrefabPool<T>.GetPrefabName(instance), out pool))
        {
            DKCLog.Warning("Attempting to return non registered object to pool. Did you forget to spawn from ObjectPool?");
            Destroy(instance);
            return;
        }
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(transform, false);
        pool.Push(instance);
	}

	public void DespawnAll() {
        foreach (var list in m_allObjects.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                T t = list[i];
                if (!IsInPool(t))
                {
                    Despawn(t);
                }
            }
        }
	}

    public void DespawnAll(T template)
    {
        // Indexing throws KeyNotFoundException if no instance is listed under the template's name.
        List<T> allSpawnedOfType = m_allObjects[PrefabPool<T>.GetPrefabName(template)];
        for (int i = 0; i < allSpawnedOfType.Count; i++)
        {
            if (!IsInPool(allSpawnedOfType[i]))
            {
                Despawn(allSpawnedOfType[i]);
            }
        }
    }

    bool IsInPool(T item) {
		return item.transform.parent == transform;
	}
}
