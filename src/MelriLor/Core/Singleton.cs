namespace MelriLor.Core
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Describes a base singleton MonoBehaviour script that ties itself to the first instance of a
    /// particular type. Inheritee should follow the singleton instance pattern and implement their
    /// own Instance property returning this base class to avoid potential run-time typecasting
    /// </summary>
    /// <typeparam name="T">
    /// The derived type of MonoBehaviour that will form the root "Singleton" script to which all
    /// instances of T will refer.
    /// </typeparam>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T s_instance;

        public static bool Exists
        {
            get
            {
                return (Singleton<T>.s_instance != null);
            }
        }

        public static T Instance
        {
            /**
             * \brief Returns the singleton instance of the root script object
             */
            get
            {
                // Lookup is lazy and cached. Once set, the cached object is returned even if other
                // instances appear later.
                if (Singleton<T>.s_instance == null)
                {
                    // Only active objects are found.
                    T[] instances = FindObjectsOfType<T>();

                    if (instances.Length == 0)
                    {
                        // With no instance in the scene, one is created on a new GameObject named
                        // after T.
                        var go = new GameObject(typeof(T).Name);
                        Singleton<T>.s_instance = go.AddComponent<T>();

                        // Only objects created while playing survive scene loads. An object
                        // created in the Editor outside Play mode stays in its scene.
                        if (!Application.isEditor || Application.isPlaying)
                        {
                            // Make sure local update objects do not get destroyed.
                            DontDestroyOnLoad(go);
                        }
                    }
                    else if (instances.Length == 1)
                    {
                        Singleton<T>.s_instance = instances[0];
                    }
                    else
                    {
                        // With several instances none is chosen. s_instance stays null, this
                        // returns null, and every later access searches and logs again.
                        List<string> objectNames = new List<string>();

                        foreach (T instance in instances)
                        {
                            objectNames.Add(instance.gameObject.name);
                        }
                        Debug.Log(string.Format("Multiple instances of {0} attached to {1} objects: ", typeof(T).Name, string.Join(", ", objectNames.ToArray())));
                    }
                }

                return Singleton<T>.s_instance;
            }
        }
    }
}
