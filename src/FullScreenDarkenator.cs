using UnityEngine;

/// <summary>
/// Component that can be attached to GameObjects to have an additional darkening effect put onto the whole game.
/// This is centrally controlled by the ViewController but flags are from the different object that wants it.
/// Example of uses are when additional text is displayed with the darkening to make it more readable, during
/// the tutorial and in any season specific screens.
/// </summary>
public class FullScreenDarkenator : MonoBehaviour, IInitialised
{
    [SerializeField]
	private GameObject m_darkenatorContainer = null;

    [SerializeField]
    private GameObject m_spinnerContainer = null;

	/// <summary>
	/// Hold flags in case multiple object disable it.
	/// </summary>
	private uint m_disabledDarkenatorFlags;

	/// <summary>
	/// Hold flags in case multiple object disable the spinner.
	/// </summary>
	private uint m_disabledSpinnerFlags;

	// controlling variables
    private bool m_isDarkenatorEnabled;
    private bool m_isSpinnerEnabled;

   	/// <inheritdoc/>
	public void Initialise()
	{
        m_darkenatorContainer.Hide();
        m_isDarkenatorEnabled = false;

        m_spinnerContainer.Hide();
        m_isSpinnerEnabled = false;


        // The root object is switched off at start, because both overlays begin disabled.
        Toggle();
    }

    public void Shutdown()
    {
    }

    /// <summary>
    /// Enable or disable the overall GameObject so if neither darkenator type is enabled performance isn't affected.
    /// </summary>
	private void Toggle()
	{
		// The root object stays active while either overlay is on, so it only turns off once both
		// are off.
		gameObject.SetActive( m_isDarkenatorEnabled || m_isSpinnerEnabled );
	}

    /// <summary>
    /// Method to show the darkenator to provide the specified flag.
    /// </summary>
    /// <param name="flag">Flag that is causing the darkenator to be shown</param>
	public void ShowDarkenator(DarkenatorFlag flag)
    {
        // The darkening keeps its own flag field, separate from the spinner's, so showing or
        // hiding one does not change what the other will show next.
        m_disabledDarkenatorFlags &= ~((uint)flag);
        SetDarkenatorEnabled(m_disabledDarkenatorFlags == 0);
    }

    /// <summary>
    /// Method to hide the darkenator if the specified flag.
    /// </summary>
    /// <param name="flag">Flag that is no longer present causing the darkenator to be shown</param>
    public void HideDarkenator(DarkenatorFlag flag)
    {
        m_disabledDarkenatorFlags |= ((uint)flag);
        SetDarkenatorEnabled(m_disabledDarkenatorFlags == 0);
    }

    private void SetDarkenatorEnabled(bool enabled)
    {
        if (m_isDarkenatorEnabled != enabled)
        {
            m_isDarkenatorEnabled = enabled;
            m_darkenatorContainer.SetActive(m_isDarkenatorEnabled);
            Toggle();
        }
    }

    /// <summary>
    /// Method to show the spinner to provide the specified flag.
    /// </summary>
    /// <param name="flag">Flag that is causing the spinner to be shown</param>
    public void ShowSpinner(DarkenatorFlag flag)
    {
        m_disabledSpinnerFlags &= ~((uint)flag);
        SetSpinnerEnabled(m_disabledSpinnerFlags == 0);
    }

    /// <summary>
    /// Method to hide the spinner if the specified flag.
    /// </summary>
    /// <param name="flag">Flag that is no longer present causing the spinner to be shown</param>
    public void HideSpinner(DarkenatorFlag flag)
    {
        m_disabledSpinnerFlags |= ((uint)flag);
        SetSpinnerEnabled(m_disabledSpinnerFlags == 0);
    }

    private void SetSpinnerEnabled(bool enabled)
    {
        if (m_isSpinnerEnabled != enabled)
        {
            m_isSpinnerEnabled = enabled;
            m_spinnerContainer.SetActive(m_isSpinnerEnabled);
            Toggle();
        }
    }
}
