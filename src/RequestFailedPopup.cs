/*
 * A popup singleton that persists across scenes and offers to retry a failed request. Show resets
 * the retry state when it opens the popup from hidden. RetryClicked sets RetryConfirmed and
 * disables the retry button, while BackClicked clears it and hides the popup.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

using MelriLor.Core;

public class RequestFailedPopup : MonoBehaviour
{
	private static RequestFailedPopup s_instance;
	[SerializeField]private DKCButton m_retryButton;
	[SerializeField]private GameObject m_canvas;
	
	public static RequestFailedPopup Instance { get { return s_instance; } }
	
	public bool RetryConfirmed { get; set; }
	
	public void Awake()
	{
		// A duplicate is only logged, and the newer instance still replaces s_instance.
		if (s_instance != null)
		{
			DKCLog.Error("A second instance of RequestFailedPopup was created.");
		}
		
		s_instance = this;
		
		DontDestroyOnLoad(this);
		
		// The popup starts hidden, without playing the close sound.
		Hide(false);
	}
	
	public void OnDestroy()
	{
		s_instance = null;
	}
	
	public void Init()
	{
		RetryConfirmed = false;
		
		m_retryButton.SetState(DKCButton.ButtonStates.Normal);
	}

	public bool IsVisible()
	{
		return m_canvas.activeInHierarchy;
	}

	public void Show()
	{
		// Init runs only when the popup opens from hidden, so showing an already visible popup
		// keeps a retry that is already pending.
		if (!m_canvas.activeInHierarchy)
		{
			Init();
		}
		
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen, null, null, false, false, false);
		
		m_canvas.SetActive(true);
	}
	
	public void Hide(bool playSound = true)
	{
		if (playSound)
		{
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen, null, null, false, false, false);
		}
		
		m_canvas.SetActive(false);
	}
	
	public void RetryClicked()
	{
		RetryConfirmed = true;
		// Disabling the button stops further retry clicks until Init resets it on the next Show.
		m_retryButton.SetState(DKCButton.ButtonStates.Disabled);
	}
	
	public void BackClicked()
	{
		RetryConfirmed = false;
		
		Hide(true);
	}
}
