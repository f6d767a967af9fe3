namespace MelriLor.Core
{
    using UnityEngine;

    /// <summary>
    /// A MonoBehaviour that lives for the whole run: the first instance found, or one created on its
    /// own GameObject that survives scene loads, as Singleton does. Subclasses (the framework's
    /// Application) still answer the engine's isEditor, isPlaying and platform.
    /// </summary>
    public class SingletonBehaviour<T> : Singleton<T> where T : MonoBehaviour
    {
        public static bool isEditor { get { return UnityEngine.Application.isEditor; } }
        public static bool isPlaying { get { return UnityEngine.Application.isPlaying; } }
        public static RuntimePlatform platform { get { return UnityEngine.Application.platform; } }
    }
}
