/*
 * Stores the music set-up asset: for each MusicKey, its clips, intro, looping, fade times, mixer
 * group and the keys it overrides. Find returns the first entry with a matching key, or null when
 * none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "MusicDatabase", menuName = "DKC/Database/MusicDatabase")]
public class MusicDatabase : ScriptableObject
{
    [Serializable]
    public class MusicTypeData
    {
        /// <summary>
        /// Find returns the first entry with this key, so a later duplicate is never used.
        /// </summary>
        public MusicKey Key;
        public bool Loop = true;
        public bool FadeInFirstSong = true;
        public bool PlayInBackground = true;
        [NonSerialized]
        public static ushort PlayCountThreashold = 1000;
        public MusicClipData IntroClip;
        public List<MusicClipData> ClipList;
        public List<MusicClipData> InstrumentalClipList;
        /// <summary>
        /// Keys that cannot replace this track while it plays; MusicController caches them instead.
        /// </summary>
        public List<MusicKey> Overrides;
        public AudioMixerGroup Mixer;
        public FadeClipData FadeData = new FadeClipData();
    }

    [Serializable]
    public class MusicClipData : IWeighted
    {
        public AudioClip Clip;
        [NonSerialized]
        public UInt16 PlayCount;
        public int Weight = 10;
        public MusicClipData() { }

        /// <summary>
        /// Copies the clip and weight; the new copy's PlayCount starts at 0.
        /// </summary>
        public MusicClipData(MusicClipData pair)
        {
            Clip = pair.Clip;
            Weight = pair.Weight;
        }
        public int ItemWeight()
        {
            return Weight;
        }
        public UInt16 ItemPlayCount()
        {
            return PlayCount;
        }
    }

    [Serializable]
    public class FadeClipData
    {
        public float FadeIntroInTime;
        public float FadeIntroOutTime;
        public float FadeInTime;
        public float FadeOutTime;
    }

    [SerializeField]
    [FormerlySerializedAs("m_audioClips")]
    List<MusicTypeData> m_musicClips;
    /// <summary>
    /// Creates the list on first access so callers never get null; Find reads the field directly
    /// instead.
    /// </summary>
    public List<MusicTypeData> MusicClips { get { if (m_musicClips == null) {
                m_musicClips = new List<MusicTypeData>();
            } return m_musicClips; } }

    public MusicTypeData Find(MusicKey key)
    {
        for(int i = 0; i < m_musicClips.Count; i++)
        {
            if(key == m_musicClips[i].Key)
            {
                return m_musicClips[i];
            }
        }
        return null;
    }
}
