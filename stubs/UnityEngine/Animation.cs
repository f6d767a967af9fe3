// Stand-in for the engine's animation types. Nothing animates: an Animator keeps the parameters set on
// it and the state last played, which reports itself as already finished; Animation.Play does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }
    public sealed class AnimationClip : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimatorControllerParameter
    {
        public int nameHash { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name, m_Path;
        internal float m_NormalizedTime;
        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>
        /// Always false here, while Unity reports whether the playing state's motion loops.
        /// </summary>
        public bool loop { get { return false; } }
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash != 0 && (hash == m_FullPath || hash == m_Name || hash == m_Path);
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        public AnimationClip clip { get { return m_Clip; } }
    }

    public class Animator : Behaviour
    {
        readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        string m_stateName = "";
        int m_stateHash;

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized { get { return isActiveAndEnabled; } }
        public int parameterCount { get { return m_parameters.Count; } }
        public AnimatorControllerParameter GetParameter(int index) { return m_parameters[index]; }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>
        /// An unknown id becomes a new parameter and raises parameterCount. Unity instead warns
        /// that the parameter does not exist and ignores the call.
        /// </summary>
        void Set(int id, object value)
        {
            if (!m_values.ContainsKey(id)) m_parameters.Add(new AnimatorControllerParameter { nameHash = id });
            m_values[id] = value;
        }
        T Get<T>(int id) { object v; return m_values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }

        public void SetBool(string name, bool value) { Set(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Set(id, value); }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { Set(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Set(id, value); }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetTrigger(string name) { Set(StringToHash(name), true); }
        public void SetTrigger(int id) { Set(id, true); }
        public void ResetTrigger(string name) { Set(StringToHash(name), false); }
        public void ResetTrigger(int id) { Set(id, false); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_stateName = stateName; m_stateHash = StringToHash(stateName); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_stateName = ""; m_stateHash = stateNameHash; }
        public void StopPlayback() { }
        public void Rebind() { m_stateName = ""; m_stateHash = 0; }
        /// <summary>
        /// Every layer name gives -1 here; Unity returns the layer's index and gives -1 only for a
        /// name it cannot find.
        /// </summary>
        public int GetLayerIndex(string layerName) { return -1; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Name = m_stateHash, m_Path = m_stateHash, m_FullPath = m_stateName.Length > 0 ? StringToHash("Base Layer." + m_stateName) : m_stateHash, m_NormalizedTime = 1f };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        /// <summary>
        /// Always one clip, named after the last state played by name; Unity returns the state's
        /// actual clips, which can be none.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new[] { new AnimatorClipInfo { m_Clip = new AnimationClip { name = m_stateName } } };
        }
        /// <summary>
        /// Always null here; Unity returns the first matching behaviour on the controller.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get { return false; } }
        public bool Play() { return false; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}
