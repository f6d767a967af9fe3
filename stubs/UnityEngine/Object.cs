// Stand-in for UnityEngine.Object and ScriptableObject: names, Unity's fake-null after Destroy,
// Instantiate (copies serialized fields, remapping references inside the copied hierarchy, also
// those in arrays and lists), Destroy (at the end of the frame), DontDestroyOnLoad and
// FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId = 1;
        readonly int m_instanceId = s_nextId++;
        internal bool m_destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_instanceId; }
        public override int GetHashCode() { return m_instanceId; }
        public override bool Equals(object other) { var o = other as Object; return o == this; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive) return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            FrameLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) obj.DestroyNow(); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so any live object is marked destroyed at
        /// once, while Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // This marks the root of the target's hierarchy even when the target is a child, while
            // Unity applies DontDestroyOnLoad only to root GameObjects or components on them and
            // warns otherwise.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        /// <summary>
        /// worldPositionStays is ignored here, because Clone always attaches the copy with
        /// SetParent(parent, false) and so keeps its local values; Unity, given true, keeps the
        /// world position and rotation instead.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, position, rotation, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original) { return Clone(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate<Object>(original, position, rotation, null); }

        static Object Clone(Object original, Transform parent)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject;
            var component = original as Component;
            if (go == null && component == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerializedFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = go ?? component.gameObject;
            var map = new Dictionary<Object, Object>();
            var cloneRoot = CloneHierarchy(source, parent, map);
            cloneRoot.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component) CopySerializedFields(pair.Key, pair.Value, map);
            cloneRoot.ActivateTree();
            return go != null ? (Object)cloneRoot : map[component];
        }

        static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, false);
            copy.m_activeSelf = source.m_activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocalFrom(source.transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var c in source.m_components)
                if (!(c is Transform)) map[c] = copy.AddComponentDeferred(c.GetType());
            foreach (Transform child in source.transform)
                CloneHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        /// <summary>A serializable class's value is copied as a new instance of its own, as the engine copies it.</summary>
        static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var value = f.GetValue(from);
                Object mapped;
                if (map != null && value is Object && map.TryGetValue((Object)value, out mapped)) value = mapped;
                else if ((value is Array || value is IList) && (map != null && typeof(Object).IsAssignableFrom(ElementType(value.GetType())) || IsValueClass(ElementType(value.GetType())))) value = CopyList((IList)value, map);
                else if (value != null && IsValueClass(value.GetType()))
                {
                    var copy = Activator.CreateInstance(value.GetType(), true);
                    CopySerializedFields(value, copy, map);
                    value = copy;
                }
                f.SetValue(to, value);
            }
        }

        static Type ElementType(Type listType)
        {
            return listType.IsArray ? listType.GetElementType() : listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
        }

        static bool IsValueClass(Type type)
        {
            return type.IsClass && type.IsSerializable && type != typeof(object) && !typeof(Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>An array or list of object references is copied, each reference into the copied hierarchy remapped;
        /// one of serializable class values, each value copied as an instance of its own, made without a constructor as the engine does.</summary>
        static IList CopyList(IList source, Dictionary<Object, Object> map)
        {
            var copy = source is Array ? (IList)Array.CreateInstance(source.GetType().GetElementType(), source.Count) : (IList)Activator.CreateInstance(source.GetType());
            for (int i = 0; i < source.Count; i++)
            {
                Object item = source[i] as Object, mapped;
                object value = item != null && map.TryGetValue(item, out mapped) ? mapped : source[i];
                if (value != null && IsValueClass(value.GetType()))
                {
                    object element = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
                    CopySerializedFields(value, element, map);
                    value = element;
                }
                if (copy is Array) copy[i] = value; else copy.Add(value);
            }
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (!go.activeInHierarchy || go.m_isAsset) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_components)
                    if (type.IsInstanceOfType(c) && IsAlive(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Awaken();
            return so;
        }
        /// <summary>As the engine: the class is found by its name, with or without its namespace.</summary>
        public static ScriptableObject CreateInstance(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
                ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t));
            return type == null ? null : CreateInstance(type);
        }
        internal void Awaken()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }
        public void SetDirty() { }
    }
}
