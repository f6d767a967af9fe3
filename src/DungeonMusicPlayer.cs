/*
 * Extends the music player so that when a dungeon track finishes, a chime and then an announcement
 * play before the base finished handling runs. SongFinished starts the ProcessPSA coroutine, which
 * waits on each sound's AudioSource in turn. m_playingPSA keeps IsPlaying true throughout, so the
 * gap between the song and the sounds still reads as playing.
 */
using System.Collections;
using UnityEngine;

public class DungeonMusicPlayer : MusicPlayer
{
    private SoundManager m_soundManager;
    private bool m_playingPSA;
    
    /// <summary>
    /// Stays true during the announcement sequence even though no song is playing.
    /// </summary>
    public override bool IsPlaying { get { return base.IsPlaying || m_playingPSA; } }

    protected override void SongFinished()
    {
        // Only dungeon tracks defer the normal song-finished handling until the announcement
        // sequence ends.
        if (m_controller.CurrentTrackType == MusicKey.Dungeon)
        {
            m_playingPSA = true;
            StartCoroutine(ProcessPSA());
        }
        else
        {
            base.SongFinished();
        }
    }

    private IEnumerator ProcessPSA()
    {
        if (m_soundManager == null)
        {
            m_soundManager = ManagerCollection.Get<SoundManager>();
        }
        
        AudioSource chimeSource = m_soundManager.PlaySoundType(SFXAudioKey.PSA_Chime);

        // A null source skips its wait, so a missing sound does not stall the sequence.
        if (chimeSource != null)
        {
            yield return new WaitWhile(() => chimeSource.isPlaying);
        }

        AudioSource announcementSource = m_soundManager.PlaySoundType(SFXAudioKey.PSA_Announcement);

        if (announcementSource != null)
        {
            yield return new WaitWhile(() => announcementSource.isPlaying);
        }
        
        m_playingPSA = false;
        base.SongFinished();

        //Fallback in case the mute wasn't cancelled.
        if (m_controller.CurrentTrackType == MusicKey.Dungeon && m_currentState == PlayerState.Muted)
        {
            UnMute();
        }
        
        yield break;
    }
}
