/*
 * Drives one faction's panel in the faction select carousel through a five-value State. SetState
 * applies that state to the faction name, speech bubble, buttons, logo and avatar. The select
 * button area is handled separately, because the parent popup sets it. The parent calls
 * SetSelectionState for every item after each rotation, which leaves one item Selected and the
 * rest Unselected. SetJoinState marks the joined faction Finalised and every other faction
 * Disabled. Input handlers send taps on the select area, join and continue back to the parent
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;

public class FactionSelectItem : MonoBehaviour
{
    #region Enums
    public enum State
    {
        Default,
        Unselected,
        Selected,
        Finalised,
        Disabled
    }
    #endregion

    #region Serialized Fields
    [SerializeField]
    private Faction m_faction;

    [SerializeField]
    private Button m_selectButtonArea;
    [SerializeField]
    private Button m_joinButton;
    [SerializeField]
    private Button m_continueButton;
    [Space(10)]
    [SerializeField]
    private Image m_factionLogoActive;
    [SerializeField]
    private Image m_factionLogoInactive;
    [Space(5)]
    [SerializeField]
    private Image m_factionAvatarActive;
    [SerializeField]
    private Image m_factionAvatarInactive;
    [Space(10)]
    [SerializeField]
    private GameObject m_factionBackground;
    [Space(10)]
    [SerializeField]
    private GameObject m_speechBubble;
    [SerializeField]
    private Text m_speechText;
    [SerializeField]
    private SmartText m_factionName;

    [Space(10)]
    [SerializeField]
    private string m_selectString;
    [SerializeField]
    private string m_joinString;

    [SerializeField]
    private SFXAudioKey m_joinSound;

    public GameObject underdogBonusText;
    public GameObject disableRecruitmentText;

    /// <summary>
    /// When true, SetSelectionState and both OnSelect overloads return at once. SetJoinState and
    /// SetState still apply.
    /// </summary>
    public bool isDisabled = false;

    [SerializeField]
    private FactionSelectTutorial factionSelectTutorial;

    [SerializeField]
    private string factionTutorialCode;
    [SerializeField]
    private string joinConfirmationCode;
    #endregion

    bool tutorialIsTriggered = false;

    #region Private Fields
    private FactionSelectPopup m_popupParent;

    [SerializeField]
    private Faction currentFaction;
    #endregion

    #region Properties
    public Faction Faction { get { return m_faction; } }
    #endregion

    #region Public Methods
    /// <summary>
    /// Must be called before OnJoin or OnSelect(int), because both use the parent stored here. It
    /// resets the visuals to Default and then selects Tiger. That makes the Tiger item Selected and
    /// all others Unselected, unless the item is disabled.
    /// </summary>
    public void Initialise(FactionSelectPopup popupParent)
    {
        m_popupParent = popupParent;

        SetState(State.Default);
        SetSelectionState(Faction.Tiger);
    }

    public void SetSelectionState(Faction f)
    {
        if (isDisabled)
            return;
        currentFaction = f;


        if (f == m_faction)
            SetState(State.Selected);
        else
            SetState(State.Unselected);
    }

    /// <summary>
    /// Unlike SetSelectionState, this is not blocked by isDisabled, so disabled items still move to
    /// Finalised or Disabled when a faction is joined.
    /// </summary>
    public void SetJoinState(Faction f)
    {
        if (f == m_faction)
        {
            SetState(FactionSelectItem.State.Finalised);
        }
        else
        {
            SetState(FactionSelectItem.State.Disabled);
        }
    }

    /// <summary>
    /// The select button area is left out here, so its interactable state only changes through
    /// SetSelectButtonAreaState.
    /// </summary>
    public void SetState(State s)
    {
        SetFactionNameState(s);
        SetSpeechState(s);
        SetButtonState(s);
        SetLogoState(s);
        SetAvatarState(s);
    }

    /// <summary>
    /// The area can be tapped only in Default and Selected. The parent uses Disabled to lock every
    /// area while a faction is badly needed, and later resets them to Default.
    /// </summary>
    public void SetSelectButtonAreaState(State s)
    {
        if (m_selectButtonArea == null)
            return;

        switch (s)
        {
            case State.Default: { m_selectButtonArea.interactable = true; } break;
            case State.Unselected: { m_selectButtonArea.interactable = false; } break;
            case State.Selected: { m_selectButtonArea.interactable = true; } break;
            case State.Finalised: { m_selectButtonArea.interactable = false; } break;
            case State.Disabled: { m_selectButtonArea.interactable = false; } break;
        }
    }
    #endregion

    #region Private Methods
    private void SetFactionNameState(State s)
    {
        if (m_factionName == null)
            return;

        // The name is hidden only in Disabled. Every other state shows it.
        switch (s)
        {
            case State.Default: { m_factionName.gameObject.SetActive(true); } break;
            case State.Unselected: { m_factionName.gameObject.SetActive(true); } break;
            case State.Selected: { m_factionName.gameObject.SetActive(true); } break;
            case State.Finalised: { m_factionName.gameObject.SetActive(true); } break;
            case State.Disabled: { m_factionName.gameObject.SetActive(false); } break;
        }
    }

    private void SetSpeechState(State s)
    {
        // The bubble appears only in Selected, with the select string, and in Finalised, with the
        // join string. The strings are written exactly as they are stored in the serialized
        // fields.
        switch (s)
        {
            case State.Default: { ToggleSpeechBubble(false); } break;
            case State.Unselected: { ToggleSpeechBubble(false); } break;
            case State.Selected: { ToggleSpeechBubble(true); SetSpeechBubbleText(m_selectString); } break;
            case State.Finalised: { ToggleSpeechBubble(true); SetSpeechBubbleText(m_joinString); } break;
            case State.Disabled: { ToggleSpeechBubble(false); } break;
        }
    }

    private void ToggleSpeechBubble(bool state)
    {
        if (m_speechBubble == null)
            return;

        m_speechBubble.SetActive(state);
    }

    private void SetSpeechBubbleText(string text)
    {
        if (m_speechText == null)
            return;

        m_speechText.text = text;
    }

    /// <summary>
    /// Nothing changes unless both buttons are assigned. The faction background has no null check,
    /// so it must be assigned whenever both buttons are.
    /// </summary>
    private void SetButtonState(State s)
    {
        if (m_joinButton == null)
            return;

        if (m_continueButton == null)
            return;

        switch (s)
        {
            case State.Default:
                {
                    m_joinButton.gameObject.SetActive(false);
                    m_continueButton.gameObject.SetActive(false);
                    m_factionBackground.SetActive(false);

                    break;
                }
            case State.Unselected:
                {
                    m_joinButton.gameObject.SetActive(false);
                    m_continueButton.gameObject.SetActive(false);
                    m_factionBackground.SetActive(false);
                    break;
                }
            case State.Selected:
                {
                    m_joinButton.gameObject.SetActive(true);
                    m_continueButton.gameObject.SetActive(false);
                    m_factionBackground.SetActive(true);
                    break;
                }
            // Finalised hides only the join button. The continue button and the background keep
            // whatever state they had. Coming from Selected, for example, the background stays
            // visible.
            case State.Finalised:
                {
                    m_joinButton.gameObject.SetActive(false);
                    break;
                }
            case State.Disabled:
                {
                    m_joinButton.gameObject.SetActive(false);
                    m_continueButton.gameObject.SetActive(false);
                    m_factionBackground.SetActive(false);
                    break;
                }
        }
    }

    private void SetLogoState(State s)
    {
        if (m_factionLogoActive == null)
            return;

        if (m_factionLogoInactive == null)
            return;

        // Default, Selected and Finalised show the active logo. Unselected shows the inactive one.
        // Disabled hides both.
        switch (s)
        {
            case State.Default: { m_factionLogoActive.gameObject.SetActive(true); m_factionLogoInactive.gameObject.SetActive(false); } break;
            case State.Unselected: { m_factionLogoActive.gameObject.SetActive(false); m_factionLogoInactive.gameObject.SetActive(true); } break;
            case State.Selected: { m_factionLogoActive.gameObject.SetActive(true); m_factionLogoInactive.gameObject.SetActive(false); } break;
            case State.Finalised: { m_factionLogoActive.gameObject.SetActive(true); m_factionLogoInactive.gameObject.SetActive(false); } break;
            case State.Disabled: { m_factionLogoActive.gameObject.SetActive(false); m_factionLogoInactive.gameObject.SetActive(false); } break;
        }
    }

    private void SetAvatarState(State s)
    {
        if (m_factionAvatarActive == null)
            return;

        if (m_factionAvatarInactive == null)
            return;

        // Uses the same pattern as the logo: the active avatar for Default, Selected and
        // Finalised, the inactive one for Unselected, and neither for Disabled.
        switch (s)
        {
            case State.Default: { m_factionAvatarActive.gameObject.SetActive(true); m_factionAvatarInactive.gameObject.SetActive(false); } break;
            case State.Unselected: { m_factionAvatarActive.gameObject.SetActive(false); m_factionAvatarInactive.gameObject.SetActive(true); } break;
            case State.Selected: { m_factionAvatarActive.gameObject.SetActive(true); m_factionAvatarInactive.gameObject.SetActive(false); } break;
            case State.Finalised: { m_factionAvatarActive.gameObject.SetActive(true); m_factionAvatarInactive.gameObject.SetActive(false); } break;
            case State.Disabled: { m_factionAvatarActive.gameObject.SetActive(false); m_factionAvatarInactive.gameObject.SetActive(false); } break;
        }
    }
    #endregion

    #region Input Events
    public void OnSelect()
    {
        if (isDisabled)
            return;
    }

    /// <summary>
    /// rotationIndex is passed straight to the parent's RotateFactionDirect, which uses it to index
    /// three animator triggers, so it must be 0, 1 or 2. Tapping the faction that is already
    /// current does nothing and plays no sound.
    /// </summary>
    public void OnSelect(int rotationIndex)
    {
        if (isDisabled)
            return;
        if (currentFaction == m_faction)
            return;

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Faction_Select_BrowsingFaction);
        m_popupParent.RotateFactionDirect(rotationIndex);
    }

    /// <summary>
    /// Shows the tutorial panel and loads this faction's localised description. It does nothing
    /// when no tutorial is assigned or when tutorialIsTriggered is set.
    /// </summary>
    public void DisplayFactionDescription()
    {
        if (!tutorialIsTriggered && factionSelectTutorial != null)
        {
            factionSelectTutorial.Show();
            factionSelectTutorial.NewText(factionTutorialCode);
        }
    }

    /// <summary>
    /// Does nothing until Initialise has set the parent. Otherwise it plays this faction's join
    /// sound, and the parent moves every item to its join state.
    /// </summary>
    public void OnJoin()
    {
        if (m_popupParent == null)
            return;

        ManagerCollection.Get<SoundManager>().PlaySoundType(m_joinSound);
        m_popupParent.JoinFaction(m_faction);
    }

    /// <summary>
    /// Closes the popup through the scene transition manager without changing any item's state.
    /// </summary>
    public void OnContinue()
    {
        ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(PopupType.FactionSelect);
    }
    #endregion
}
