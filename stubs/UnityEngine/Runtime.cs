// Stand-in for the engine's runtime services: Application (paths set by the host or a test),
// Debug (to the console), PlayerPrefs (kept in a JSON file under persistentDataPath),
// Resources (JSON files under a data folder, loaded into ScriptableObjects, or prefabs listing their components), Screen, Input, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Icelandic = 19,
        Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
        Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18
    }

    public static class Application
    {
        static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

        /// <summary>Set by the host or a test: the folder that saved data lives in.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_persistentDataPath); return s_persistentDataPath; }
            set { s_persistentDataPath = value; }
        }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        public static string dataPath { get { return Resources.RootPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(Resources.RootPath, "StreamingAssets"); } }
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.standin.game";
        public static string productName { get; set; } = "Game";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// These are fixed here: isPlaying is always true, and isEditor and isMobilePlatform are
        /// always false whatever platform is set to, unlike Unity, where they follow the running
        /// player.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Logged(string message, string stack, LogType type) { var h = logMessageReceived; if (h != null) h(message, stack, type); }

        /// <summary>The last URL the game asked the OS to open (nothing is opened).</summary>
        public static string LastOpenedURL { get; private set; }
        public static void OpenURL(string url) { LastOpenedURL = url; Debug.Log("OpenURL: " + url); }
        public static void Quit()
        {
            if (FrameLoop.QuitRequested) return;
            FrameLoop.SendApplicationQuit();
            FrameLoop.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static ILogger unityLogger { get; } = new Logger();

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            var prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[warning] " : "[" + type.ToString().ToLowerInvariant() + "] ";
            if (unityLogger.logEnabled) Console.WriteLine(prefix + text);
            Application.Logged(text, type == LogType.Exception || type == LogType.Error ? Environment.StackTrace : "", type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// Does nothing here, while in the Unity editor it pauses play.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public interface ILogger { bool logEnabled { get; set; } }
    public class Logger : ILogger { public bool logEnabled { get; set; } = true; }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_values;
            }
        }

        internal static void Reload() { s_values = null; }

        public static void SetInt(string key, int value) { Values[key] = (long)value; }
        public static void SetFloat(string key, float value) { Values[key] = (double)value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text; }
        public string text { get { return m_text; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_text); } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static string s_root;

        /// <summary>The data folder that Load reads: "Data/X" is RootPath/Data/X.json. Set by the host or a test.</summary>
        public static string RootPath
        {
            get
            {
                if (s_root == null)
                {
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null && s_root == null; dir = dir.Parent)
                        if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
                            s_root = Path.Combine(dir.FullName, "Resources");
                    if (s_root == null) s_root = Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return s_root;
            }
            set { s_root = value; ClearCache(); }
        }

        internal static void ClearCache() { s_cache.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object cached;
            if (s_cache.TryGetValue(path, out cached) && cached && systemTypeInstance.IsInstanceOfType(cached)) return cached;
            var file = new[] { ".json", ".txt", ".bytes", "" }.Select(e => Path.Combine(RootPath, path + e)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            var text = File.ReadAllText(file);
            Object asset;
            if (systemTypeInstance == typeof(TextAsset) || (!file.EndsWith(".json") && systemTypeInstance == typeof(Object)))
                asset = new TextAsset(text);
            else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance == typeof(Object))
            {
                var type = systemTypeInstance;
                var header = Newtonsoft.Json.Linq.JObject.Parse(text);
                var typeName = (string)header["$type"];
                if (typeName != null) type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null) ?? type;
                if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                JsonUtility.FromJsonOverwrite(text, so);
                so.Awaken();
                asset = so;
            }
            else if (systemTypeInstance == typeof(GameObject))
            {
                var prefab = new GameObject(Path.GetFileName(path), false, true) { m_isAsset = true };
                if (file.EndsWith(".json")) AddPrefabComponents(prefab, Newtonsoft.Json.Linq.JObject.Parse(text));
                asset = prefab;
            }
            else
            {
                // Any other requested type yields a new empty instance here and the file's content
                // is not read into it, unlike Unity, which loads the asset itself.
                asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            }
            asset.name = Path.GetFileName(path);
            s_cache[path] = asset;
            return asset;
        }

        /// <summary>
        /// A prefab file names the components of its root ("components": type names). A component's empty
        /// serialized reference to a component type points at the prefab's own one, as the prefab holds it.
        /// </summary>
        static void AddPrefabComponents(GameObject prefab, Newtonsoft.Json.Linq.JObject json)
        {
            var names = json["components"];
            if (names == null) return;
            foreach (var name in names)
                prefab.AddComponentDeferred(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)name)).First(t => t != null));
            const System.Reflection.BindingFlags fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            foreach (var component in prefab.m_components)
                for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(fields))
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && typeof(Component).IsAssignableFrom(field.FieldType) && !(field.GetValue(component) as Object))
                            field.SetValue(component, prefab.GetComponent(field.FieldType));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(RootPath, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.json").Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'))).Where(a => a != null).ToArray();
        }
        /// <summary>
        /// This is the same as Object.FindObjectsOfType in this stub, so inactive GameObjects and
        /// assets are left out, while Unity's FindObjectsOfTypeAll also returns those.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
        /// <summary>
        /// Does nothing here, while Unity unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        /// <summary>
        /// A fixed 440 here, not the value the device reports.
        /// </summary>
        public static float dpi { get { return 440f; } }
        /// <summary>
        /// The whole screen here, while Unity reports only the area not covered by notches and
        /// rounded corners.
        /// </summary>
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    /// <summary>
    /// Fixed values in this stub, not read from the device, except operatingSystem, which reports
    /// the host's OS.
    /// </summary>
    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string deviceUniqueIdentifier { get { return "standin-device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return 4096; } }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, F = 102 }
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>The device's input: the fingers the host holds down or swipes, the keys it presses.</summary>
    public static class Input
    {
        static readonly List<Touch> s_touches = new List<Touch>();
        /// <summary>
        /// Touches stay as the host last set them through HoldFingers or SetTouch until it sets
        /// them again, while Unity refreshes them every frame.
        /// </summary>
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }
        internal static void HoldFingers(int count)
        {
            s_touches.Clear();
            for (int i = 0; i < count; i++) s_touches.Add(new Touch { fingerId = i, phase = TouchPhase.Stationary });
        }
        internal static void SetTouch(TouchPhase phase, Vector2 position)
        {
            s_touches.Clear();
            s_touches.Add(new Touch { fingerId = 0, phase = phase, position = position });
        }
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        internal static void PressKey(KeyCode key) { s_keysDown.Add(key); }
        internal static void ReleaseKeys() { s_keysDown.Clear(); }
        /// <summary>
        /// A key stays down from PressKey until ReleaseKeys, across frames, unlike Unity, where
        /// GetKeyDown is true only in the frame the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        /// <summary>
        /// GetKeyUp, GetKey and the mouse queries are fixed at false and mousePosition at zero
        /// here, so a key sent by PressKey never shows in GetKey, unlike Unity.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool multiTouchEnabled { get; set; }
    }
}
