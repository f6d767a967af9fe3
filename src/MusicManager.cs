/*
 * Chooses background music from popup, section and raid events, and forwards play, stop and pause
 * requests to a MusicController. Initialise fetches the scene transition, raid and audio managers
 * and subscribes to their events, so it must run before any of those events fire. Opening a popup
 * or section plays its configured track, possibly after a delay. A queue holds delayed tracks, and
 * Update counts it down each frame. Closing a popup falls back to PvP, raid or dungeon music when
 * no popup remains open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour, IInitialised
{
	public enum PauseType
	{
		/// <summary>
		/// Each value is a distinct bit, so the values can be combined as flags.
		/// </summary>
		ApplicationFocus = 0x1,
		Prestige = 0x2,
		IVI = 0x4
	}




	#region Inspector variables
	[SerializeField]
	private MusicController m_musicController;

	[SerializeField]
	MusicPopupPair[] m_popupMusic;
	#endregion
	
#region Private variables
	/// <summary>
	/// Holds songs waiting out a delay. Update counts them down and removes them.
	/// </summary>
	private List<QueuedSong> m_queue = new List<QueuedSong>();
	
	private AudioManager m_audioManager;
	
	private SceneTransitionManager m_sceneTransitionManager;
	private RaidManager m_raidManager;
	#endregion
	
	private class QueuedSong
	{
		public MusicKey Key;
		public MusicKey MusicKeyCondition;
		public float TimeRemaining;
		
		public QueuedSong(MusicKey key, float timeRemaining, MusicKey condition)
		{
			Key = key;
			TimeRemaining = timeRemaining;
			MusicKeyCondition = condition;
		}
	}
	

	#region IInitialised interface
	public void Initialise()
	{
		m_sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
		m_raidManager = ManagerCollection.Get<RaidManager>();
		m_audioManager = ManagerCollection.Get<AudioManager>();
		
		m_audioManager.OnMusicMuteChanged += m_musicController.MusicMuteChanged;
		m_raidManager.OnRaidStarted += OnRaidStarted;
		
		m_sceneTransitionManager.OnPopupShown += PopupOpened;
		m_sceneTransitionManager.OnPopupClosed += HandlePopupClosed;
		
		// Section events use the popup handlers, so they are matched against the same m_popupMusic
		// entries.
		m_sceneTransitionManager.OnSectionEntered += PopupOpened;
		m_sceneTransitionManager.OnSectionExited += HandlePopupClosed;
	}
	#endregion
	
	#region Updating Popup Music
	private void Update()
	{
		for(int i = 0; i < m_queue.Count; i ++)
		{
			QueuedSong song = m_queue[i];
			
			// With a delay of 0.5 and frames of 0.2 seconds, the timer goes 0.3, 0.1, -0.1, and
			// the song is handled on the fourth frame.
			if(song.TimeRemaining <= 0)
			{
				// A song whose condition no longer matches the current track type is dropped, not
				// retried.
				if(m_musicController.CurrentTrackType == song.MusicKeyCondition)
				{
					PlayMusic(song.Key);
				}
				
				// Decrementing i after the removal keeps the loop on the element that shifted into
				// this slot.
				m_queue.RemoveAt(i--);
			}
			else
			{
				m_queue[i].TimeRemaining -= Time.deltaTime;
			}
		}
	}
	#endregion

	#region Raid Start/End logic

	public void OnRaidStarted(Raid raid)
	{
		// Raid music starts only when no popup is open or a debug popup is open. Otherwise the
		// change waits for the popup to close.
		if(m_sceneTransitionManager.CurrentPopup == null || m_sceneTransitionManager.CurrentPopupType == PopupType.Debug)
		{
	        PlayDungeonMusic();
		}
	}
	
	/// <summary>
	/// Popup Closed Event from Scene Transition Manager comes at the end of the popup shut. We wait 1 extra frame for the manager to update. 
	/// </summary>
	/// <param name="closedPopup"></param>
	private void HandlePopupClosed(PopupType closedPopup)
	{
		StartCoroutine(WaitOneFrameThenHandlePopupClosed(closedPopup));
	}
	
	private IEnumerator WaitOneFrameThenHandlePopupClosed(PopupType closedPopup)
	{
		yield return 0;
		
		PopupClosed(closedPopup);
	}

	/// <summary>
	/// Used to Queue a song if it is meant to be played with a delay, or subscribe it to notifications from the groups or 
	/// the music manager.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="delay"></param>
	public void PlayMusic(MusicKey key , float delay = 0f , MusicKey condition = MusicKey.NotPlaying)
	{
		// A zero or negative delay plays the song at once and ignores the condition.
		if(delay > 0)
		{
			m_queue.Add(new QueuedSong(key, delay , condition));
		}
		else
		{
			m_musicController.PlayMusic(key);
		}
	}
	#endregion
	
	#region Popup Opening and closing
	public void PopupOpened(PopupType openedPopup)
	{
		PlayPopupMusic(openedPopup);
	}
	
	public void PopupClosed(PopupType closedPopup)
	{
		// Returns early when the closed popup has no m_popupMusic entry. With an empty array the
		// loop never runs, and the code falls through to the music change.
		for(int i = 0; i < m_popupMusic.Length; i ++)
		{
			if(m_popupMusic[i].TriggerKey == closedPopup)
			{
				break;
			}
			
			if(i == m_popupMusic.Length - 1)
			{
				return;
			}
		}
		
		PopupType currentType = m_sceneTransitionManager.CurrentPopupType;
		
		// If a popup is still open underneath, the code only logs a warning and issues no music
		// change.
		if( currentType == PopupType.None )
		{
			PlayDungeonMusic();
		}
		else
		{
			DKCLog.Warning("Stacked music not handled yet");
		}
		
	}
	
	private void PlayDungeonMusic()
	{
		// A raid in progress selects PvP or raid music. Otherwise dungeon music plays.
		if(ManagerCollection.Get<RaidManager>().RaidingRaidsCount() > 0)
        {
            if(ManagerCollection.Get<RaidManager>().IsPvP())
    		{
    			m_musicController.PlayMusic( MusicKey.PVP );
    		}
    		else
    		{
    			m_musicController.PlayMusic( MusicKey.Raid );
    		}
        }
        else
        {
            m_musicController.PlayMusic( MusicKey.Dungeon );
        }
    }
	
	private void PlayPopupMusic(PopupType type)
	{
		if (type == PopupType.None)
		{
			PlayDungeonMusic();
			return;
		}

		MusicPopupPair musicPop = GetPopupMusic(type);

		if( musicPop == null)
		{
			return;
		}
		
		// Delayed entries are queued with the default condition NotPlaying, so they start only if
		// the controller reports that condition when the timer ends.
		if(musicPop.StopMusicOnOpen)
		{
			StopCurrentSong();
		}
		
		PlayMusic(musicPop.MusicKey , musicPop.PlayDelay);
	}
	
	private MusicPopupPair GetPopupMusic(PopupType type)
	{
		for (int i = 0; i < m_popupMusic.Length; ++i)
		{
			if (m_popupMusic[i].TriggerKey == type)
			{
				return m_popupMusic[i];
			}
		}

		return null;
	}
	#endregion

	#region Utilities
	/// <summary>
	/// Tells the current track to stop playing with fadeout
	/// </summary>
	public void StopCurrentSong()
	{
		m_musicController.StopCurrentSong();
	}

	/// <summary>
	/// Tells the music controller that it can play the same song again
	/// </summary>
	public void ContinueLastSong()
	{
		m_musicController.ContinueLastSong();
	}

	public void Pause(PauseType pauseType)
	{
		m_musicController.Pause(pauseType);
	}

	public void UnPause(PauseType pauseType)
	{
		m_musicController.UnPause(pauseType);
	}

	#endregion
	
	#region Types
	public class MusicTriggerPair<E>
	{
		public E TriggerKey;
		public MusicKey MusicKey;
		public float PlayDelay;
		public bool StopMusicOnOpen;
	}
	

	
	/// <summary>
	/// This concrete subclass gives the inspector array m_popupMusic a non-generic, serializable
	/// element type.
	/// </summary>
	[System.Serializable]
	public class MusicPopupPair : MusicTriggerPair<PopupType>
	{
	}
	#endregion
	public void Shutdown()
	{
		
	}
}
