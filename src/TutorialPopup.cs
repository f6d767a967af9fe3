/*
 * Drives the tutorial speech popup. It pops entries from the tutorial manager's speech queue,
 * shows each translated line with the matching character image and animator trigger, and animates
 * out once the queue is empty. Taps and back presses advance the queue only after TAP_FREQUENCY
 * seconds have passed since the last line, and the same timer gates the tap-to-continue prompt in
 * Update. After the outro triggers fire, the next animation-complete callback asks the tutorial
 * view controller to hide the popup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelriLor.Core;
using MelriLor.Core.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;
using Object = UnityEngine.Object;


[SuppressMessage("ReSharper", "InconsistentNaming")]
[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
public sealed class TutorialPopup : MonoBehaviour, IAnimationStateCompleteListener
{
	public void Show()
	{
		// Every trigger is cleared before activation, so one left set by an earlier show or hide
		// cannot fire during the new intro.
		m_isWaitingForClose = false;
		
		m_animator.ResetTrigger ("IntroCharacter");
		m_animator.ResetTrigger ("IntroNoCharacter");
		m_animator.ResetTrigger ("IntroFullCharacter");
		m_animator.ResetTrigger ("OutroCharacter");
		m_animator.ResetTrigger ("OutroNoCharacter");
		m_animator.ResetTrigger ("OuttroFullCharacter");
		m_animator.ResetTrigger ("NewText");
	

		gameObject.SetActive(true);
		ShowNextText();
	}

	public void Hide()
	{
		
		m_isWaitingForClose = false;
		
		m_animator.ResetTrigger ("IntroCharacter");
		m_animator.ResetTrigger ("IntroNoCharacter");
		m_animator.ResetTrigger ("IntroFullCharacter");
		m_animator.ResetTrigger ("OutroCharacter");
		m_animator.ResetTrigger ("OutroNoCharacter");
		m_animator.ResetTrigger ("OuttroFullCharacter");
		m_animator.ResetTrigger ("NewText");

		gameObject.SetActive(false);
		m_isOpen = false;
	}

	private void Update ()
	{
		m_elapsedTime += Time.deltaTime;

		bool isWaiting = m_elapsedTime >= TAP_FREQUENCY;

		if (m_tapToContinuePrompt.activeSelf != isWaiting)
		{
			m_tapToContinuePrompt.SetActive(isWaiting);
		}
	}

	public void OnInteraction()
	{
		if (m_elapsedTime >= TAP_FREQUENCY)
		{
			// The dismissed event fires before the next line is popped, including on the final tap
			// that empties the queue.
			TutorialEvents.FireOnTutorialDismissed();
			ShowNextText();
		}
	}

	public bool BackPressed()
	{
		if (m_elapsedTime >= TAP_FREQUENCY)
		{
			OnInteraction();
		}

		// Always returns true, so the back press is consumed even when it comes too early to
		// advance.
		return true;
	}
	
	private void ShowNextText()
	{
		TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
		TutorialSpeechData data = tutorialManager.SpeechQueue.PopText();
		
		if (data == null)
		{
			// Clearing the last speaker makes the next line play its character's sound even if
			// that character spoke last.
			m_lastShownCharacterID = null;

			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.TutorialPopup_Dismiss);

			AnimateOut();
			return;
		}

		ShowText(data);
	}

	private void ShowText(TutorialSpeechData data)
	{
		m_elapsedTime = 0;
		
		string text = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(data.ID);

		if (text.Contains("{playername}"))
		{
			// The player's name is read from key-value storage and falls back to an empty string
			// when unset.
			text = text.Replace("{playername}", MelriLor.Core.Storage.KeyValueStorage.GetValue ("dojo.pvp.name", string.Empty));
		}
		
		m_textField.SetText(text);
		m_textFieldOther.SetText(text);

		TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
		TutorialCharacterData tutorialCharacter = tutorialManager.TutorialData.GetCharacter(data.Character);

		const string introTrigger = "IntroCharacter";
		const string noCharacterTrigger = "IntroNoCharacter";
		bool hasCharacter = !tutorialCharacter.InEnvironment;
		bool showBothBoxes = tutorialCharacter.ShowOutsideBox;

		m_withCharacter.SetActive(hasCharacter);
		// A character with InEnvironment uses the no-character intro, and ShowOutsideBox overrides
		// either choice with the full-character intro.
		string trigger = hasCharacter ? introTrigger : noCharacterTrigger;
		
		

		if (showBothBoxes)
		{
			trigger = "IntroFullCharacter";
		}
		
		// An intro plays only when the popup opens or the speaker changes; the same character
		// continuing just plays NewText.
		if (!m_isOpen || m_currentCharacter != tutorialCharacter)
		{
			m_currentCharacter = tutorialCharacter;
			m_animator.SetTrigger(trigger);

			m_isOpen = true;
		}
		else
		{
			m_animator.SetTrigger("NewText");
		}

		bool showNoCharacterText = tutorialCharacter.InEnvironment || tutorialCharacter.ShowOutsideBox;

		m_withoutCharacter.SetActive (showNoCharacterText);

		UnityEngine.Debug.LogFormat ("result {0}; set {1}", showNoCharacterText, m_withoutCharacter.activeSelf);

		// The darkening image is on only when the character is neither in the environment nor
		// shown outside the box, which is the exact opposite of m_withoutCharacter.
		m_darkenator.enabled = !tutorialCharacter.InEnvironment && !tutorialCharacter.ShowOutsideBox;
		
		if (m_lastShownCharacterID != data.Character)
		{
			ManagerCollection.Get<SoundManager>().PlaySoundType(tutorialCharacter.AudioKey);

			m_lastShownCharacterID = data.Character;
		}
		else
		{
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.TutorialPopup_Dismiss);
		}
		
		// All images are hidden first. Then the "identifier:face" entry is shown, falling back to
		// the plain identifier; if neither exists, no image is shown.
		foreach (Image character in m_characters.Values)
		{
			character.gameObject.SetActive(false);
		}
		
		string faceSwapID = tutorialCharacter.CharacterIdentifier + ":" + data.Face;
		if (m_characters.ContainsKey(faceSwapID))
		{
			m_characters[faceSwapID].gameObject.SetActive(true);
		}
		else if (m_characters.ContainsKey(tutorialCharacter.CharacterIdentifier))
		{
			m_characters[tutorialCharacter.CharacterIdentifier].gameObject.SetActive(true);
		}
	}

	private void AnimateOut()
	{
		m_isOpen = false;
		m_isWaitingForClose = true;

		// All three outro triggers are set because nothing here records which intro ran.
		m_animator.SetTrigger("OutroCharacter");
		m_animator.SetTrigger("OutroNoCharacter");
		m_animator.SetTrigger("OuttroFullCharacter");
	}

	public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// While waiting to close, any completed animation state hides the popup through the view
		// controller.
		if (m_isWaitingForClose)
		{
			ManagerCollection.Get<TutorialManager>().ViewController.HidePopup();
		}
	}
	
	public bool Open
	{
		get { return m_isOpen; }
	}
	
	
	#region Private Members, Nested Types and Constants
	/// <summary>
	/// Seconds after a line appears before input can advance it and before the prompt shows.
	/// </summary>
	private const float TAP_FREQUENCY = 0.6f;

	[Serializable]
	public class CharacterImages : SerializableDictionary<string, Image>
	{
	}
	
	#pragma warning disable 0649
	[SerializeField] private CharacterImages m_characters;
	
	[SerializeField] private GameObject m_tapToContinuePrompt;
	[SerializeField] private SmartText m_textField;
	[SerializeField] private SmartText m_textFieldOther;
	[SerializeField] private GameObject m_withCharacter;
	[SerializeField] private GameObject m_withoutCharacter;
	[SerializeField] private Image m_darkenator;
	[SerializeField] private Animator m_animator;
	#pragma warning restore 0649
	
	private float m_elapsedTime;
	private bool m_isOpen;

	private TutorialCharacterData m_currentCharacter;
	private bool m_isWaitingForClose;

	private string m_lastShownCharacterID = string.Empty;
	#endregion
}
