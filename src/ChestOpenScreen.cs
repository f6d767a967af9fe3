using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chest summary popup. The chest drops in, opens when tapped and then shows its rewards; the
/// steps are driven by the chest animation's events (see ChestAnimatorEvents).
/// </summary>
public class ChestOpenScreen : Popup
{
	[SerializeField]
	private ChestOpenClips m_chestClips;

	[SerializeField]
	private Animator m_chestAnimator;

	[SerializeField]
	private string m_chestOpenTrigger = "Open";

	[SerializeField]
	private GameObject m_tapToOpenPrompt;

	[SerializeField]
	private ChestOpenSummary m_summary;

	/// <summary>
	/// Shown with the rewards; it closes the popup.
	/// </summary>
	[SerializeField]
	private GameObject m_continueButton;

	private Chest m_chest;
	private List<PendingReward> m_rewards;
	private bool m_canOpen;
	private bool m_opened;

	/// <summary>
	/// Sets the chest look for its type and hides the prompt and the rewards until the animation
	/// reaches them.
	/// </summary>
	public void Populate(Chest chest, List<PendingReward> rewards)
	{
		m_chest = chest;
		m_rewards = rewards;
		m_canOpen = false;
		m_opened = false;

		m_chestClips.SetChestType(chest.Definition.Type);
		m_tapToOpenPrompt.SetActive(false);
		m_summary.gameObject.SetActive(false);
		m_continueButton.SetActive(false);

		ManagerCollection.Get<SoundManager>().PlaySoundType(GetAppearSound(chest.Definition.Type));
	}

	/// <summary>
	/// Bound to the chest; it opens once it has landed, and only once.
	/// </summary>
	public void _ChestPressed()
	{
		if (!m_canOpen || m_opened)
		{
			return;
		}

		m_opened = true;
		m_tapToOpenPrompt.SetActive(false);
		m_chestAnimator.SetTrigger(m_chestOpenTrigger);
	}

	/// <summary>
	/// The chest has landed and can be tapped.
	/// </summary>
	public void OnAppearFinished()
	{
		m_canOpen = true;
		m_tapToOpenPrompt.SetActive(!m_opened);
	}

	public void OnEnteredOpenState()
	{
		SFXAudioKey openSound = m_chest.Definition.Type == ChestType.GiftBox ? SFXAudioKey.ChestFlow_GiftBoxOpen : SFXAudioKey.ChestFlow_OpenChest;
		ManagerCollection.Get<SoundManager>().PlaySoundType(openSound);
	}

	/// <summary>
	/// The lid bursts open; the chest can no longer be tapped.
	/// </summary>
	public void OnGlowTriggered()
	{
		m_canOpen = false;
		m_tapToOpenPrompt.SetActive(false);
	}

	/// <summary>
	/// Shows the summary of the rewards, which plays the reward sound, and the continue button.
	/// </summary>
	public void OnShowingReward()
	{
		m_summary.gameObject.SetActive(true);
		m_summary.Initialise(m_rewards, null);
		m_continueButton.SetActive(true);
	}

	private static SFXAudioKey GetAppearSound(ChestType type)
	{
		switch (type)
		{
			case ChestType.Metallic:
				return SFXAudioKey.ChestFlow_MetallicChest;
			case ChestType.Golden:
				return SFXAudioKey.ChestFlow_GoldenChest;
			case ChestType.Super:
				return SFXAudioKey.ChestFlow_SuperChest;
			case ChestType.Mega:
				return SFXAudioKey.ChestFlow_MegaChest;
			case ChestType.Hyper:
				return SFXAudioKey.ChestFlow_HyperChest;
			case ChestType.Ultra:
				return SFXAudioKey.ChestFlow_UltraChest;
			case ChestType.GiftBox:
				return SFXAudioKey.ChestFlow_GiftBox;
			default:
				return SFXAudioKey.ChestFlow_WoodenChest;
		}
	}
}
