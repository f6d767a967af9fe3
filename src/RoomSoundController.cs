/*
 * Keeps a pool of audio sources; enabling stops them all, and PlayTest plays a sound on the first
 * idle one.
 */
using UnityEngine;

public class RoomSoundController : MonoBehaviour
{
    [SerializeField]
    private AudioSource[] m_audioSources;

    private void OnEnable()
    {
        for (int i = 0; i < m_audioSources.Length; i++)
        {
            m_audioSources[i].Stop();
        }
    }

    public void PlayTest(SFXAudioKey key)
    {
        for (int i = 0; i < m_audioSources.Length; i++)
        {
            // If every source is busy, nothing plays.
            if (!m_audioSources[i].isPlaying)
            {
                ManagerCollection.Get<SoundManager>().PlaySoundType(key, m_audioSources[i]);
                break;
            }
        }
    }
}
