using System.Collections.Generic;
using UnityEngine;

public partial class PrefabPool<T> where T : Component {
    /// <summary>
    /// Hands out a pooled instance of the template, or a new one when none is free. New instances
    /// take the template's name, so every instance maps back to its template's pool.
    /// </summary>
    public T Spawn(T template, Transform parent = null, bool startActive = true) {
        string prefabName = GetPrefabName(template);

        Stack<T> pool;
        if (!m_pooledObjects.TryGetValue(prefabName, out pool)) {
            pool = new Stack<T>();
            m_pooledObjects.Add(prefabName, pool);
            m_allObjects.Add(prefabName, new List<T>());
        }

        T instance;
        if (pool.Count > 0) {
            instance = pool.Pop();
        } else {
            instance = Instantiate(template);
            instance.name = prefabName;
            m_allObjects[prefabName].Add(instance);
            OnInstantiateNew(instance);
        }

        // Taken out from under the pool, so IsInPool no longer counts it as free.
        instance.transform.SetParent(parent, false);
        instance.gameObject.SetActive(startActive);
        return instance;
    }

    public static string GetPrefabName(T instance) {
        return instance.name;
    }
}
