// Stand-in for the engine's audio: AudioSource, AudioClip, AudioListener and UnityEngine.Audio's mixer types.
// Settings are held; no sound is played: a source given a clip plays it from Play until Stop (the
// stand-in's clips have no end), and is not playing while paused.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Always 0 in this stub, unlike Unity, where it is the clip's duration in seconds.
        /// </summary>
        public float length { get { return 0f; } }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> m_curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        bool m_playing;
        bool m_paused;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get { return m_playing && !m_paused; } }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float reverbZoneMix { get; set; } = 1f;
        public float spread { get; set; }
        public float spatialBlend { get; set; }

        public void Play() { m_playing = clip != null; m_paused = false; }
        /// <summary>
        /// Plays nothing and leaves isPlaying as it was, unlike Unity, which plays the given clip
        /// once.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { m_playing = m_paused = false; }
        public void Pause() { m_paused = true; }
        public void UnPause() { m_paused = false; }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { m_curves[type] = curve; }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) { AnimationCurve c; return m_curves.TryGetValue(type, out c) ? c : new AnimationCurve(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_values.TryGetValue(name, out value); }
    }
}
