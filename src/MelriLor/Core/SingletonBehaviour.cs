namespace MelriLor.Core
{
    using UnityEngine;

    /// <summary>
    /// A MonoBehaviour that lives for the whole run: the first instance found, or one created on its
    /// own GameObject that survives scene loads, as Singleton does.
    /// </summary>
    public class SingletonBehaviour<T> : Singleton<T> where T : MonoBehaviour
    {
    }
}
