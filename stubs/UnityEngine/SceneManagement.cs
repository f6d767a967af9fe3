// Stand-in for UnityEngine.SceneManagement: scenes are named groups of root objects. Loading a
// named scene makes an empty scene (the engine's scene files are not part of this project);
// loading one singly destroys the objects of the others, except those kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.SceneData Data { get { return SceneManager.Find(m_Handle); } }
        public int handle { get { return m_Handle; } }
        public string name { get { var d = Data; return d != null ? d.Name : SceneManager.UnloadedName(m_Handle); } }
        public bool isLoaded { get { var d = Data; return d != null && d.Loaded; } }
        /// <summary>
        /// Always -1 in this stub, whereas Unity gives the scene's index in the build settings for
        /// scenes listed there.
        /// </summary>
        public int buildIndex { get { return -1; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return Data != null; }
        public GameObject[] GetRootGameObjects()
        {
            var h = m_Handle;
            return GameObject.s_all.Where(g => g.transform.parent == null && !g.m_isAsset && g.m_sceneHandle == h && !g.m_dontDestroyOnLoad).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class SceneData { public int Handle; public string Name; public bool Loaded; }

        static readonly List<SceneData> s_scenes = new List<SceneData> { new SceneData { Handle = 1, Name = "Main", Loaded = true } };
        static int s_active = 1;
        static int s_nextHandle = 2;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Back to the one scene a fresh engine has loaded (for tests).</summary>
        internal static void Reset()
        {
            s_scenes.Clear();
            s_unloadedNames.Clear();
            s_scenes.Add(new SceneData { Handle = 1, Name = "Main", Loaded = true });
            s_active = 1;
        }

        internal static SceneData Find(int handle) { return s_scenes.FirstOrDefault(s => s.Handle == handle); }
        // An unloaded scene keeps its name, as the engine's scene handle does.
        static readonly Dictionary<int, string> s_unloadedNames = new Dictionary<int, string>();
        internal static string UnloadedName(int handle) { string name; return s_unloadedNames.TryGetValue(handle, out name) ? name : null; }
        internal static int ActiveHandle { get { return s_active; } }

        public static int sceneCount { get { return s_scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(s_scenes[index].Handle); }
        public static Scene GetActiveScene() { return new Scene(s_active); }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; s_active = scene.handle; return true; }
        public static Scene GetSceneByName(string name) { var d = s_scenes.LastOrDefault(s => s.Name == name); return new Scene(d != null ? d.Handle : 0); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Loads at once, before this call returns, unlike Unity, where LoadScene finishes on the
        /// next frame; so here sceneLoaded fires and the other scenes' objects are destroyed inside
        /// the call.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Complete(Begin(sceneName, mode), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var data = Begin(sceneName, mode);
            int frame = Time.frameCount;
            var op = new AsyncOperation();
            bool done = false;
            // Completes its scene once, a frame later, and then stays done, whether its scene stays loaded or not.
            op.m_isDone = () =>
            {
                if (!done && Time.frameCount > frame) { done = true; Complete(data, mode); op.InvokeCompleted(); }
                return done;
            };
            FrameLoop.Pending(op);
            return op;
        }

        static SceneData Begin(string name, LoadSceneMode mode)
        {
            var data = new SceneData { Handle = s_nextHandle++, Name = name };
            s_scenes.Add(data);
            return data;
        }

        static void Complete(SceneData data, LoadSceneMode mode)
        {
            data.Loaded = true;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var other in s_scenes.Where(s => s != data).ToArray()) Unload(other);
                s_active = data.Handle;
                Time.LevelLoaded();
            }
            var h = sceneLoaded;
            if (h != null) h(new Scene(data.Handle), mode);
        }

        static void Unload(SceneData data, bool now = true)
        {
            foreach (var root in new Scene(data.Handle).GetRootGameObjects()) if (now) root.DestroyNow(); else Object.Destroy(root);
            s_scenes.Remove(data);
            s_unloadedNames[data.Handle] = data.Name;
            data.Loaded = false;
            if (s_active == data.Handle && s_scenes.Count > 0) s_active = s_scenes[0].Handle;
            var h = sceneUnloaded;
            if (h != null) h(new Scene(data.Handle));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.Data;
            if (data == null || s_scenes.Count <= 1) return null;
            // The scene's objects live on to the end of the frame, while the engine's unload runs.
            Unload(data, false);
            return new AsyncOperation();
        }
    }
}
