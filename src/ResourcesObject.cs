/*
 * Lazily loads an asset from a Resources path and can cache it so that Unload can release it
 * later.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourcesObject {
    public string ResourcePath;

    protected UnityEngine.Object m_loadedObject;

    public T LoadAs<T>(bool retainReferenceForUnload = true) where T:UnityEngine.Object {
        T result = null;

        // The cache stays empty after a load without retention, so each such call loads again.
        if (m_loadedObject == null)
        {
            result = (T)Resources.Load<T>(ResourcePath);

            if (retainReferenceForUnload)
                m_loadedObject = result;
        }
        else
        {
            // If the cached object is not a T, the as cast returns null.
            result = m_loadedObject as T;
        }

        return result;
    }

    public void Unload()
    {
        if (m_loadedObject != null)
        {
            // GameObjects and components are skipped because Resources.UnloadAsset accepts only
            // plain assets such as textures or meshes.
            if (m_loadedObject.GetType() != typeof(GameObject) && !m_loadedObject.GetType().IsSubclassOf(typeof(Component)))
                Resources.UnloadAsset(m_loadedObject);
        }

        m_loadedObject = null;
    }

    public bool IsValid()
    {
        return !string.IsNullOrEmpty(ResourcePath);
    }
}
