/*
 * Plays one music type through one AudioSource as a small state machine. Update advances fades and
 * detects the end of a clip. MusicController drives the player through Mute, UnMute, MuteNow,
 * UnMuteNow and PlayRandomSong. After a reset, the first song is the intro clip if there is one.
 * Each later song is a weighted random pick from the lyric or instrumental list that the
 * controller chose. When a clip ends with nothing following it, the player resets and raises
 * OnMusicFinishedPlaying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicPlayer : MonoBehaviour
{
    public enum PlayerState
    {
        None,
        Playing,
        Fading,
        Muting,
        Muted,
    }

    public enum SongType
    {
        None,
        Intro,
        Standared,
    }

    public enum FadeState
    {
        None,
        FadeIn,
        FadeOut
    }

    [SerializeField]
    private AudioSource m_audioSource;

    private MusicDatabase.MusicTypeData m_data;
    private MusicDatabase.MusicClipData m_currentTrack;

    protected MusicController m_controller;
    /// <summary>
    /// None means stopped, which is what IsPlaying tests. Muting is any fade the controller
    /// started, and Fading is a fade at the start or end of a clip.
    /// </summary>
    protected PlayerState m_currentState = PlayerState.None;

    private FadeState m_fadeState = FadeState.None;
    private SongType m_songType = SongType.None;

    /// <summary>
    /// Seconds elapsed in the current fade; UpdateVolume turns it into a volume.
    /// </summary>
    private float m_fadeDelta;
    private bool m_isPaused;
    /// <summary>
    /// Keeps CheckSongFinished from reporting the same stop again until SongFinished has handled
    /// it.
    /// </summary>
    private bool m_reportedFinishedSong;
    private List<MusicDatabase.MusicClipData> m_musicTracks;

    public event Action<MusicPlayer> OnMusicFinishedPlaying = delegate { };

    public MusicDatabase.MusicTypeData Data { get { return m_data; } }

    public bool IsPaused { get { return m_isPaused; } }
    public virtual bool IsPlaying { get { return CurrentState != PlayerState.None; } }
    public bool IsMuted { get { return CurrentState == PlayerState.Muted; } }
    public bool IsVolumeMuted { get { return m_audioSource.volume == 0.0f; } }

    public PlayerState CurrentState { get { return m_currentState; } protected set { m_currentState = value; } }
    public FadeState CurrentFadeState { get { return m_fadeState; } protected set { m_fadeState = value; } }

    private void Awake()
    {
        ResetPlayer();
    }

    public void Initialize(MusicDatabase.MusicTypeData data, MusicController controller)
    {
        m_data = data;
        m_controller = controller;

        m_audioSource.outputAudioMixerGroup = data.Mixer;
        m_musicTracks = m_controller.GetMusicData(data);
        ResetPlayer();
    }

    private void ResetPlayer()
    {
        m_reportedFinishedSong = false;

        m_currentState = PlayerState.None;
        m_fadeState = FadeState.None;

        m_songType = SongType.None;
        m_audioSource.volume = 0;
        m_audioSource.loop = false;
        m_audioSource.Stop();
    }

    private void Update()
    {
        // A paused source is stopped on purpose, so it must not be taken for a finished clip.
        if (m_isPaused && m_audioSource.isPlaying == false)
        {
            return;
        }

        switch (CurrentState)
        {
            case PlayerState.Muted:

                // Players that must not run muted in the background are stopped as soon as they
                // are fully muted.
                if (m_data.PlayInBackground == false)
                {
                    ResetPlayer();
                    return;
                }
                else
                {
                    CheckSongFinished();
                }
                break;
            case PlayerState.Muting:
            case PlayerState.Fading:
                UpdateVolume();

                // A fade that reached full volume becomes Playing, and one that reached silence
                // becomes Muted.
                if (m_audioSource.volume == 1.0f)
                {
                    CurrentState = PlayerState.Playing;
                }
                else if (m_audioSource.volume == 0.0f)
                {
                    CurrentState = PlayerState.Muted;
                }

                CheckSongFinished();
                break;
            case PlayerState.Playing:
                RefreshFadeState();
                CheckSongFinished();
                break;
            default:
                break;
        }
    }

    private void RefreshFadeState()
    {
        if (m_audioSource.isPlaying && CurrentState == PlayerState.Playing)
        {
            float fadeInTime = CurrentFadeInTime();
            float fadeOutTime = CurrentFadeOutTime();
            // Example: with a fade-in of 3 s, a track at 1.2 s starts the fade at volume 0.4.
            if (fadeInTime > 0.0f && m_audioSource.time < fadeInTime)
            {
                CurrentState = PlayerState.Fading;
                CurrentFadeState = FadeState.FadeIn;
                // Starting from the playback position keeps the fade in step with the track and never below zero.
                m_fadeDelta = Mathf.Max(m_audioSource.time, m_fadeDelta);
            }
            else if (fadeOutTime > 0.0f && m_audioSource.time >= m_audioSource.clip.length - fadeOutTime)
            {
                CurrentState = PlayerState.Fading;
                CurrentFadeState = FadeState.FadeOut;
                m_fadeDelta = Mathf.Max(0.0f, m_fadeDelta);
            }
        }
    }

    private void CheckSongFinished()
    {
        // A global audio pause also stops the source, so it is excluded here.
        if (m_isPaused == false && m_audioSource.isPlaying == false && AudioListener.pause == false && m_reportedFinishedSong == false)
        {
            m_reportedFinishedSong = true;
            SongFinished();
        }
    }

    protected virtual void SongFinished()
    {
        if (m_songType == SongType.Intro)
        {
            m_songType = SongType.Standared;
        }

        // A source set to loop restarts the clip by itself, so a new pick is made only when it is
        // not looping.
        if (Data.Loop && m_audioSource.loop == false)
        {
            PlayRandomSong();
        }

        // With a single standard clip, the source is set to loop, so later ends skip the random
        // pick.
        if (m_songType == SongType.Standared && Data.Loop && m_musicTracks.Count == 1)
        {
            m_audioSource.loop = Data.Loop;
        }

        m_reportedFinishedSong = false;
        // Reaches here only when nothing started above, for example when Loop is off. The player
        // then clears its state and tells its listeners.
        if (m_audioSource.isPlaying == false)
        {
            ResetPlayer();
            OnMusicFinishedPlaying(this);
        }
    }

    private void UpdateVolume()
    {
        if (CurrentFadeState == FadeState.None)
        {
            return;
        }

        // Volume changes linearly. Example: with a 2 s fade-out and 0.5 s elapsed, the volume is 1
        // - 0.25 = 0.75.
        m_fadeDelta += Time.deltaTime;
        if (CurrentFadeState == FadeState.FadeIn)
        {
            float fadeInTime = CurrentFadeInTime();
            if (m_fadeDelta >= fadeInTime)
            {
                m_audioSource.volume = 1.0f;

                m_fadeDelta = 0.0f;
                CurrentFadeState = FadeState.None;
            }
            else
            {
                m_audioSource.volume = m_fadeDelta / fadeInTime;
            }
        }
        else if (CurrentFadeState == FadeState.FadeOut)
        {
            float fadeOutTime = CurrentFadeOutTime();
            if (m_fadeDelta >= fadeOutTime)
            {
                m_audioSource.volume = 0.0f;

                m_fadeDelta = 0.0f;
                CurrentFadeState = FadeState.None;
            }
            else
            {
                m_audioSource.volume = 1.0f - (m_fadeDelta / fadeOutTime);
            }
        }
    }

    public void PlayRandomSong()
    {
        if(m_audioSource == null)
        {
            Debug.Log("No AudioSource for MusicPlayer " + m_data.Key);
            return;
        }

        // The intro plays only on the first song after a reset, and only when the intro clip is
        // assigned.
        if (m_songType == SongType.Standared || (m_songType == SongType.None && m_data.IntroClip.Clip == null))
        {
            m_currentTrack = WeightUtil.GetRandom(m_musicTracks);

            m_songType = SongType.Standared;

            m_currentTrack.PlayCount += 1;
            // Once any clip passes the threshold, every count in the list goes back to 0, so the
            // counts stay within ushort.
            if (m_currentTrack.PlayCount > MusicDatabase.MusicTypeData.PlayCountThreashold)
            {
                for (int i = m_musicTracks.Count - 1; i >= 0; i--)
                {
                    m_musicTracks[i].PlayCount = 0;
                }
            }
        }
        else
        {
            m_currentTrack = m_data.IntroClip;
            m_songType = SongType.Intro;
        }

        m_audioSource.clip = m_currentTrack.Clip;
        m_audioSource.Play();
    }

    private void FadeOut()
    {
        CurrentState = PlayerState.Fading;
        CurrentFadeState = FadeState.FadeOut;
    }

    private void FadeIn()
    {
        CurrentState = PlayerState.Fading;
        CurrentFadeState = FadeState.FadeIn;
    }

    public void Mute()
    {
        if (CurrentState == PlayerState.Muted ||
            CurrentFadeState == FadeState.FadeOut)
        {
            return;
        }

        // The state is set before the fade times are read, so both times below are TrackSwapTime.
        CurrentState = PlayerState.Muting;
        if (CurrentFadeState == FadeState.FadeIn)
        {
            // Turns fade-in progress into matching fade-out progress. Example: with a swap time of
            // 2 s and 0.5 s faded in (volume 0.25), the delta becomes 1.5 and the fade-out starts
            // at the same 0.25.
            m_fadeDelta = Mathf.Clamp(CurrentFadeInTime() - m_fadeDelta, 0.0f, CurrentFadeOutTime());
        }
        CurrentFadeState = FadeState.FadeOut;
    }

    public void UnMute()
    {
        if (CurrentState == PlayerState.Playing ||
            CurrentFadeState == FadeState.FadeIn)
        {
            return;
        }

        if (CurrentState == PlayerState.None)
        {
            // A stopped player always fades in from silence.
            m_audioSource.volume = 0.0f;
        }

        CurrentState = PlayerState.Muting;
        if (CurrentFadeState == FadeState.FadeOut)
        {
            // The same conversion as in Mute, in the other direction, so the volume does not jump
            // when a fade-out is reversed.
            m_fadeDelta = Mathf.Clamp(CurrentFadeOutTime() - m_fadeDelta, 0.0f, CurrentFadeInTime());
        }
        CurrentFadeState = FadeState.FadeIn;
    }

    public void UnMuteNow()
    {
        CurrentState = PlayerState.Playing;
        CurrentFadeState = FadeState.None;
        m_audioSource.volume = 1.0f;
    }

    public void MuteNow()
    {
        m_audioSource.volume = 0.0f;
        CurrentState = PlayerState.Muted;
        CurrentFadeState = FadeState.None;
    }

    public float CurrentFadeInTime()
    {
        // Fades started by the controller use its swap time, not the clip's own fade times.
        if (CurrentState == PlayerState.Muting)
        {
            return m_controller.TrackSwapTime;
        }
        if (m_songType == SongType.Intro)
        {
            return m_data.FadeData.FadeIntroInTime;
        }

        return m_data.FadeData.FadeInTime;
    }

    public float CurrentFadeOutTime()
    {
        if (CurrentState == PlayerState.Muting)
        {
            return m_controller.TrackSwapTime;
        }
        if (m_songType == SongType.Intro)
        {
            return m_data.FadeData.FadeIntroOutTime;
        }

        return m_data.FadeData.FadeOutTime;
    }

    public void Pause()
    {
        m_audioSource.Pause();
        m_isPaused = true;
    }

    public void UnPause()
    {
        m_audioSource.UnPause();
        m_isPaused = false;
    }

    public void Stop()
    {
        ResetPlayer();
    }
}
