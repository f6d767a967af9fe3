/*
 * Static access point that forwards typed manager lookups to one registered IManagerCollection;
 * SetCollection must run before Get.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ManagerCollection
{
    private static IManagerCollection s_activeCollection = null;

    public static void SetCollection(IManagerCollection collection)
    {
        if (s_activeCollection != null)
        {
            DKCLog.Warning("Replacing ManagerCollection");
        }
        s_activeCollection = collection;
    }

    public static T Get<T>() where T : MonoBehaviour
    {
        // Throws if no collection has been set yet.
        return s_activeCollection.GetManager<T>();
    }

}
