/*
 * Fills a collectable card from an ICollectable: localised name, level, optional frame and type
 * label, a portrait from the visuals manager, the new badge and the duplicate bar. Populate stores
 * the collectable in m_collectable, and ShowBadge and the press handler depend on it, so both do
 * nothing before Populate has run. Pressing the card starts a coroutine that loads the collectable
 * info popup and hands it the collectable according to its concrete kind.
 */
using DateTime = System.DateTime;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using MelriLor.Core;
using MelriLor.Localisation;

public class CollectablePopulator : MonoBehaviour
{
#pragma warning disable 0649
    [SerializeField] private Text m_nameText = null;
    [SerializeField] private Text m_levelText = null;
    [SerializeField] private Text m_typeLabelText = null;
    [SerializeField] private Image m_iconImage = null;
    [SerializeField] private GameObject m_newBadge = null;
#pragma warning restore 0649

    [Header("Optional")]
#pragma warning disable 0649
    [SerializeField] private CollectableDuplicateDisplay m_duplicateBarPopulator = null;
    [SerializeField] private CollectableFramePopulator m_framePopulator = null;
#pragma warning restore 0649

    private ICollectable m_collectable;

    public void Populate(ICollectable collectable)
    {
        m_collectable = collectable;
        string localisedName = GetLocalisedStringFromCollectable(m_collectable);
        m_nameText.SetText(localisedName);

        int level = m_collectable.Level;       
        m_levelText.SetText(level.ToStringStandard());

        // m_framePopulator is marked optional, so it is used only when assigned.
        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(m_collectable);
        }

        // The type label is optional, and each concrete kind sets its own localised label. A
        // collectable of none of these kinds leaves the text as it was.
        if (m_typeLabelText != null)
        {
            if (m_collectable is Defender)
            {
                m_typeLabelText.SetLocalisedText(LocalisationStrings.Staff);
            }
            else if (m_collectable is Trap)
            {
                m_typeLabelText.SetLocalisedText(LocalisationStrings.Trap);
            }
            if(m_collectable is SpellCard)
            {
                m_typeLabelText.SetLocalisedText(LocalisationStrings.Spell);
            }


        }

        var visualsManager = ManagerCollection.Get<CollectableVisualsManager>();
        ACollectableVisualDefinition visuals = visualsManager.GetVisualsByCollectable(m_collectable);
        
        m_iconImage.SetImage(visuals.PortraitSprite);
            
        ShowBadge(m_collectable.IsNew);

        // Owned collectables show the duplicate bar and the level, and unowned ones hide both.
        // Without a duplicate bar assigned, neither branch touches the level text, so it keeps its
        // current visibility.
        if (m_collectable.IsOwned)
        {
            if (m_duplicateBarPopulator != null)
            {
                m_duplicateBarPopulator.gameObject.SetActive(true);
                m_duplicateBarPopulator.Initialise(m_collectable);
                m_levelText.gameObject.SetActive(true);
            }
        }
        else
        {
            if (m_duplicateBarPopulator != null)
            {
                m_duplicateBarPopulator.gameObject.SetActive(false);
                m_levelText.gameObject.SetActive(false);
            }
        }
    }

    public void ShowBadge(bool show)
    {
        if (m_newBadge == null || m_collectable == null)
        {
            return;
        }

        m_newBadge.SetActive(show);
    }

    /// <summary>
    /// Picks the name key by concrete kind and then translates it. For any other kind no key is
    /// chosen before translation.
    /// </summary>
    private string GetLocalisedStringFromCollectable(ICollectable collectable)
    {
        string localisedName = string.Empty;

        if (collectable is Defender)
        {
            localisedName = LocalisationStrings.GetCharacterName(collectable.Id);
        }
        else if (collectable is SpellCard)
        {
            localisedName = LocalisationStrings.GetSpellCardName(collectable.Id);
        }
        else if (collectable is Trap)
        {
            localisedName = LocalisationStrings.GetTrapName(collectable.Id);
        }

        return Singleton<Localisation>.Instance.Translate(localisedName);
    }
    public void _CardPressed()
    {
        if (m_collectable == null)
        {
            return;
        }

        StartCoroutine(DisplayCollectableInfo());
    }

    public IEnumerator DisplayCollectableInfo()
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // Waits until the popup scene has loaded before looking it up. If no CollectableInfoPopup
        // is current afterwards, the coroutine ends without populating anything.
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.CollectableInfo));

        var infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();
        if (infoPopup == null)
        {
            yield break;
        }

        if (infoPopup != null)
        {
            if (m_collectable is Defender)
            {
                // All three branches open the popup with the FomoStore menu and pass null for the
                // other arguments.
                infoPopup.PopulateDefender(null, m_collectable as Defender, SelectMenu.FomoStore, null);
            }
            else if (m_collectable is SpellCard)
            {
                infoPopup.PopulateSpellCard(null, m_collectable as SpellCard, SelectMenu.FomoStore, null);
            }
            else if (m_collectable is Trap)
            {
                infoPopup.PopulateTrap(null, m_collectable as Trap, SelectMenu.FomoStore, null);
            }
        }
    }
}
