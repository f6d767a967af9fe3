/*
 * Shows a modal exit prompt and stores the player's choice in the static PopupResult, which
 * outlives the popup. Start resets the result to None, blocks the ExitConfirmation input system
 * while forcing input on, and registers both hit areas as overrides. Once any override is
 * registered, HitAreaRaycaster tests only the override list. OnConfirm and OnCancel re-enable the
 * input system, record the choice and close. Close removes the overrides. While the popup is
 * enabled, every canvas under the scene's TutorialViewReferences is switched off, and OnDisable
 * switches them back on.
 */
using UnityEngine;

public class ExitConfirmationPopup : Popup
{
	public enum Result
	{
		None,
		Confirm,
		Cancel
	}

	/// <summary>
	/// Set only by OnConfirm or OnCancel, so it stays None if the popup closes any other way.
	/// </summary>
	public static Result PopupResult;

	[SerializeField] private HitArea m_exitHitArea;
	[SerializeField] private HitArea m_confirmHitArea;

	/// <summary>
	/// Keeps registration and deregistration paired, so Close never removes areas that were not
	/// added and Start never adds them twice.
	/// </summary>
	bool m_hitAreaRegistered;
	
	private TutorialViewReferences tutorialViewRef;

	[SerializeField] private Canvas[] canvases;

	void Start()
    {
		PopupResult = Result.None;
		Populate();

		// Register the override hit area, but don't deregister the main one as it blocks all input
		if (!m_hitAreaRegistered)
		{
			HitAreaRegistry.Instance.RegisterOverrideHitArea(m_exitHitArea);
			HitAreaRegistry.Instance.RegisterOverrideHitArea(m_confirmHitArea);
			m_hitAreaRegistered = true;
		}
    }

    void Populate()
    {
	    var inputManager = ManagerCollection.Get<InputManager>();
		// Balanced by the EnableSystem calls in OnConfirm and OnCancel.
		inputManager.DisableSystem(InputBlockFlags.ExitConfirmation);
	
		inputManager.ForceEnabled();
    }

	public void OnConfirm()
	{
		var inputManager = ManagerCollection.Get<InputManager>();
		inputManager.EnableSystem(InputBlockFlags.ExitConfirmation);

		PopupResult  = Result.Confirm;

		Close();
	}

	public void OnCancel()
	{
		var inputManager = ManagerCollection.Get<InputManager>();
		inputManager.EnableSystem(InputBlockFlags.ExitConfirmation);

		PopupResult  = Result.Cancel;

		Close();
	}

	public override void Close()
	{
		if (m_hitAreaRegistered)
		{
			HitAreaRegistry.Instance.DeregisterOverrideHitArea(m_exitHitArea);
			HitAreaRegistry.Instance.DeregisterOverrideHitArea(m_confirmHitArea);
			m_hitAreaRegistered = false;
		}

		base.Close();
	}

	public override bool BackPressed()
	{
		// The back button takes the same path as Cancel.
		OnCancel();
		return true;
	}

	void OnEnable()
	{
		if ( tutorialViewRef == null)
		{
			tutorialViewRef = FindObjectOfType<TutorialViewReferences>();
		}

		if ( tutorialViewRef == null)
		{
			return;
		}
		
		// Disable any tutorial canvases whenever this popup is displayed so that they can't be seen and interacted with.
		canvases = tutorialViewRef.GetComponentsInChildren<Canvas>();
		
		if (canvases != null)
		{
			foreach (var canvas in canvases)
			{
				canvas.enabled = false;
			}
		}
	}
	
	void OnDisable()
	{
		if (canvases != null)
		{
			foreach (var canvas in canvases)
			{
				canvas.enabled = true;
			}
		}
	}
}
