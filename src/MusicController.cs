/*
 * Keeps a stack of music players, one per music key, and plays only the newest one. PlayMusic
 * moves a key's player to the end of m_musicPlayers, creating it first if needed.
 * RefreshMusicPlayerState then starts or unmutes that top player and fades or cuts the players
 * under it. A request that cannot play yet, or that the top track's Overrides list holds back, is
 * stored in m_cachedMusicTrack. The cached key is replayed when music is unmuted or when the top
 * track ends. Pause requests from several sources are combined as bit flags, so music resumes only
 * when every source has released its pause.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicController : MonoBehaviour, IInitialised
{
    [SerializeField]
    private MusicPlayer m_musicPlayerTemplate;

    [SerializeField]
    private DungeonMusicPlayer m_dungeonMusicPlayerTemplate;

    [SerializeField]
    private MusicDatabase m_database;

    private AudioManager m_audioManager;
    private MusicManager m_musicManager;
    private SceneTransitionManager m_sceneManager;
    private RestrictionsManager m_restrictionManager;

    private bool m_isPaused;
    /// <summary>
    /// Bit mask of the MusicManager.PauseType values currently held, set by Pause and cleared by
    /// UnPause.
    /// </summary>
    private int m_isPauseState;
    /// <summary>
    /// A key waiting to be played, or MusicKey.NotPlaying when nothing is waiting.
    /// </summary>
    private MusicKey m_cachedMusicTrack;

    [SerializeField]
    private int m_maxTracksPlaying = 2;
    public int MaxTracksPlaying { get { return m_maxTracksPlaying; } set { m_maxTracksPlaying = value; } }

    [SerializeField]
    private float m_trackSwapTime = 2;
    public float TrackSwapTime { get { return m_trackSwapTime; } }


    /// <summary>
    /// Ordered stack of created players; the last entry is the one that should be heard.
    /// </summary>
    private List<MusicPlayer> m_musicPlayers = new List<MusicPlayer>();

    /// <summary>
    /// Gives the top player's key while it is playing, and NotPlaying when the list is empty or the
    /// top player has stopped.
    /// </summary>
    public MusicKey CurrentTrackType
    {
        get
        {
            if (m_musicPlayers.Count > 0)
            {
                MusicPlayer current = m_musicPlayers.Last();
                if (current.IsPlaying)
                {
                    return current.Data.Key;
                }
            }
            return MusicKey.NotPlaying;
        }
    }

    public bool HasCachedMusic { get { return m_cachedMusicTrack != MusicKey.NotPlaying; } }
    public bool CanPlayMusic { get { return m_audioManager != null && m_audioManager.IsLoaded && !m_audioManager.MusicMuted; } }

    public void Initialise()
    {
        m_audioManager = ManagerCollection.Get<AudioManager>();
        m_musicManager = ManagerCollection.Get<MusicManager>();
        m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        m_restrictionManager = ManagerCollection.Get<RestrictionsManager>();
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            UnPause(MusicManager.PauseType.ApplicationFocus);
        }
        else
        {
            Pause(MusicManager.PauseType.ApplicationFocus);
        }
    }

    public void PlayMusic(MusicKey key)
    {
        // While audio is unloaded or muted, only the newest request is remembered and
        // MusicMuteChanged replays it.
        if (!CanPlayMusic)
        {
            m_cachedMusicTrack = key;
            return;
        }

        MusicPlayer current = m_musicPlayers.Count == 0 ? null : m_musicPlayers.Last();
        // The playing top track blocks any key in its Overrides list, which waits in the cache
        // until that track finishes.
        if (current != null && current.IsPlaying && current.Data.Overrides.Contains(key))
        {
            m_cachedMusicTrack = key;
            return;
        }

        // StartSong adds the new player at the end; for a key missing from the database it adds
        // nothing, so the index lookup below returns -1.
        if (!IsInstantiated(key))
        {
            StartSong(key);
        }
        else if (current.Data.Key == key && current.IsPlaying) // Current is the same song as one we are meant to be playing
        {
            return;
        }

        int index = MusicPlayerIndex(key);
        if (index < 0)
        {
            return;
        }
        MusicPlayer temp = m_musicPlayers[index];

        // Moving an existing player to the end makes it the top of the stack without creating it
        // again.
        if (index != m_musicPlayers.Count - 1)
        {
            m_musicPlayers.RemoveAt(index);
            m_musicPlayers.Add(temp);
        }

        RefreshMusicPlayerState();
    }

    public void MuteMusic()
    {
        for (int i = 0; i < m_musicPlayers.Count; i++)
        {
            m_musicPlayers[i].Mute();
        }
    }

    public void MusicMuteChanged(bool isMuted)
    {
        if (!isMuted && m_cachedMusicTrack != MusicKey.NotPlaying)
        {
            PlayCachedMusic();
        }
    }

    /// <summary>
    /// The cache is cleared after PlayMusic returns, so a key that PlayMusic caches again during
    /// this call is dropped as well.
    /// </summary>
    private void PlayCachedMusic()
    {
        PlayMusic(m_cachedMusicTrack);
        m_cachedMusicTrack = MusicKey.NotPlaying;
    }

    /// <summary>
    /// Only the top player is subscribed, so this runs when the audible track ends. It prefers the
    /// cached key, then the player below the top, then leaves the choice to MusicManager for the
    /// current popup.
    /// </summary>
    private void MusicFinishedPlaying(MusicPlayer player)
    {
        if (HasCachedMusic)
        {
            PlayCachedMusic();
        }
        else if (m_musicPlayers.Count > 1)
        {
            PlayMusic(m_musicPlayers[m_musicPlayers.Count - 2].Data.Key);
        }
        else
        {
            m_musicManager.PopupOpened(m_sceneManager.CurrentPopupType);
        }
    }

    private void RefreshMusicPlayerState()
    {
        // Index of the top player. The caller has just ensured the list is not empty.
        int tracksPlaying = m_musicPlayers.Count - 1;

        MusicPlayer lastPlayer = m_musicPlayers[tracksPlaying];
        // A fresh player has volume 0, so it fades in only if its data asks for a fade on the
        // first song. A player that is already audible always crossfades.
        bool shouldFadeNextSong = lastPlayer.Data.FadeInFirstSong || !lastPlayer.IsVolumeMuted;

        for (int i = 0; i < m_musicPlayers.Count; i++)
        {
            MusicPlayer player = m_musicPlayers[i];

            // Distance from the top, counting the top as 1. With the default MaxTracksPlaying of 2
            // and four players, index 2 gets 2 and fades out. Indexes 1 and 0 get 3 and 4 and are
            // cut at once.
            int difference = tracksPlaying - i + 1;
            if (i == tracksPlaying)
            {
                if (player.IsPlaying == false)
                {
                    player.PlayRandomSong();
                }

                if (shouldFadeNextSong)
                {
                    player.UnMute();
                }
                else
                {
                    player.UnMuteNow();
                }

                // Removing the handler before adding it keeps a single subscription when the same
                // player comes back to the top.
                player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                player.OnMusicFinishedPlaying += MusicFinishedPlaying;
            }
            else if (difference <= MaxTracksPlaying && shouldFadeNextSong)
            {
                if (player.IsPlaying)
                {
                    // Lower players are unsubscribed so their end does not switch tracks.
                    player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                    player.Mute();
                }
            }
            else
            {
                player.OnMusicFinishedPlaying -= MusicFinishedPlaying;
                player.MuteNow();
            }
        }
    }

    private void StartSong(MusicKey key)
    {
        MusicDatabase.MusicTypeData data = m_database.Find(key);
        if (data == null)
        {
            Debug.LogWarning("Unknown Music key '" + key + "'");
            return;
        }

        // The dungeon key uses the alternative template only when the restrictions enable
        // EnablePSASystem.
        bool isDungeonMusic = key == MusicKey.Dungeon && m_restrictionManager.Restrictions.EnablePSASystem;
        MusicPlayer template = isDungeonMusic ? m_dungeonMusicPlayerTemplate : m_musicPlayerTemplate;

        MusicPlayer clone = Instantiate(template, transform);
        // The clone's name is the standard template's name followed by the key in brackets.
        clone.gameObject.name = string.Format("{0}({1})", m_musicPlayerTemplate.gameObject.name, key.ToString());
        clone.SetVisible(true);

        clone.Initialize(data, this);

        m_musicPlayers.Add(clone);
    }

    public bool IsInstantiated(MusicKey key)
    {
        for (int i = 0; i < m_musicPlayers.Count; i++)
        {
            if (m_musicPlayers[i].Data.Key == key)
            {
                return true;
            }
        }
        return false;
    }

    private int MusicPlayerIndex(MusicKey key)
    {
        for (int i = 0; i < m_musicPlayers.Count; i++)
        {
            if (m_musicPlayers[i].Data.Key == key)
            {
                return i;
            }
        }
        return -1;
    }

    public void Pause(MusicManager.PauseType pauseType)
    {
        int type = (int)pauseType;
        m_isPauseState |= type;
        RefreshPauseState();
    }

    public void UnPause(MusicManager.PauseType pauseType)
    {
        int type = (int)pauseType;
        // Clears only this source's bit, so a pause still held by another source keeps the music
        // paused.
        m_isPauseState &= ~type;
        RefreshPauseState();
    }

    private void RefreshPauseState()
    {
        // Players are told only when the combined paused state changes, not on every repeated
        // call.
        bool isPaused = m_isPauseState > 0;
        if (isPaused == m_isPaused)
        {
            return;
        }
        m_isPaused = isPaused;

        for (int i = 0; i < m_musicPlayers.Count; i++)
        {
            if (m_isPaused)
            {
                m_musicPlayers[i].Pause();
            }
            else
            {
                m_musicPlayers[i].UnPause();
            }
        }
    }

    public void StopCurrentSong()
    {
        if (m_musicPlayers.Count > 0)
        {
            // Stop resets the player without raising its finished event, so no other track is
            // started.
            m_musicPlayers.Last().Stop();
        }
    }

    public void ContinueLastSong()
    {
        if (m_musicPlayers.Count > 1)
        {
            m_musicPlayers[m_musicPlayers.Count - 2].PlayRandomSong();
        }
    }

    public void Shutdown() { }

    public List<MusicDatabase.MusicClipData> GetMusicData(MusicDatabase.MusicTypeData data)
    {
        // Instrumental clips are used when there are no lyric clips or when the restrictions turn
        // lyrics off.
        if (data.ClipList.Count == 0 || !m_restrictionManager.Restrictions.EnableMusicWithLyrics)
        {
            return data.InstrumentalClipList;
        }
        return data.ClipList;
    }
}
