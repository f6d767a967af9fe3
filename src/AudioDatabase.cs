/*
 * Asset listing sound-effect clip groups, each pairing an SFXAudioKey with weighted clips and an
 * AudioMixerGroup; Find scans the list for the group whose key matches.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "AudioDatabase", menuName = "DKC/Database/AudioDatabase")]
public class AudioDatabase : ScriptableObject
{
    // Metadata
    [SerializeField] private List<SFXClipGroup> m_audioClips;
    //
    public List<SFXClipGroup> AudioClips { get { return m_audioClips; } }

    [System.Serializable]
    public class ClipPair : IWeighted
    {
        public AudioClip Clip;
        /// <summary>
        /// Marked non-serialized, so the count is not stored in the asset and starts at zero
        /// whenever the object is created or loaded.
        /// </summary>
        [System.NonSerialized]
        public ushort PlayCount = 0;
        public int Weight = 10;

        public int ItemWeight()
        {
            return Weight;
        }

        public ushort ItemPlayCount()
        {
            return PlayCount;
        }

        public ClipPair()
        {

        }

        /// <summary>
        /// Copies only clip and weight; the copy's PlayCount starts at zero.
        /// </summary>
        public ClipPair(ClipPair pair)
        {
            Clip = pair.Clip;
            Weight = pair.Weight;
        }
    }

    [System.Serializable]
    public class AudioClipGroup<T>
    {
        [System.NonSerialized]
        public static ushort PlayCountThreashold = 1000;

        public T Key;
        public List<ClipPair> ClipList;
        public AudioMixerGroup Mixer;
    }

    [System.Serializable]
    public class SFXClipGroup : AudioClipGroup<SFXAudioKey>
    {
    }

    public SFXClipGroup Find(SFXAudioKey key)
    {
        // Linear scan: with duplicate keys the first group in list order wins, and null comes back
        // when no key matches.
        for (int i = 0; i < m_audioClips.Count; i++)
        {
            if (key == m_audioClips[i].Key)
            {
                return m_audioClips[i];
            }
        }

        return null;
    }
}
