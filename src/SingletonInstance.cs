/*
 * Gives each MonoBehaviour subclass a static Instance that is found lazily in the loaded scenes.
 * The static field is separate for every T, and the scenes are searched only while it is null.
 */
using UnityEngine;

public class SingletonInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                var instances = FindObjectsOfType<T>();

                // With no objects, or with several, s_instance stays null, so Instance returns
                // null and the next access searches again.
                if (instances.Length == 0)
                {
                }
                else if (instances.Length == 1)
                {
                    s_instance = instances[0];
                }
                else
                {
                    System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                    foreach (var s in instances)
                    {
                        names.Add(s.gameObject.name);
                    }

                    // When there are several matches, only their object names are logged; none is
                    // chosen.
                    Debug.Log(string.Format("Multiple instances of {0} attached to {1} objects: ", typeof(T).Name, string.Join(", ", names.ToArray())));

                }
            }

            return s_instance;
        }
    }
}
