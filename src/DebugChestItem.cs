/*
 * Acts as a debug menu row for one chest. Populate stores the chest, labels the claim button with
 * the chest's definition ID and hides the info panel. The info button flips its CTA flag and shows
 * the panel only while the flag is set. On opening, each rarity widget is initialised from the
 * chest definition, and a reward content is built to decide which of the monster, spell and trap
 * icons appear. Populate must run before the other members, since they all read the stored chest.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A debugging ui element for monster chests.
/// </summary>
public class DebugChestItem : MonoBehaviour
{
    [SerializeField]
    private Text                        m_claimButtonText;

    [SerializeField]
    private UberButton                  m_infoButton;

    [SerializeField]
    private MonsterChestRarity[]        m_rarities;

    [SerializeField]
    private GameObject                  m_infoContainer;
    [SerializeField]
    private GameObject                  m_monsterIcon;
    [SerializeField]
    private GameObject                  m_trapIcon;
    [SerializeField]
    private GameObject                  m_spellIcon;
    private Chest m_chest;

    // ------------------------------------------------------------------------
    public string ChestID
    {
        // Throws until Populate has run, because m_chest is null before then.
        get { return m_chest.Definition.ID; }
    }

    //------------------------------------------------------------------------
    public void Populate( Chest chest )
    {
        m_chest = chest;

        UIExtensions.SetText( m_claimButtonText, m_chest.Definition.ID );
        // The panel starts hidden; only InfoButtonPressed shows it.
        UIExtensions.SetVisible( m_infoContainer, false );
    }

    //------------------------------------------------------------------------
    public void InfoButtonPressed()
    {
        // The button's CTA flag doubles as the open state of the info panel. ToggleCTA flips only
        // the flag, so the button's visuals follow on its next state transition.
        m_infoButton.ToggleCTA();
        UIExtensions.SetVisible( m_infoContainer, m_infoButton.IsCTA );

        if( m_infoButton.IsCTA )
        {
            // Rarity counts and icons are refreshed only when opening; closing just hides the
            // panel.
            for( int i=0; i<m_rarities.Length; ++i )
            {
                m_rarities[i].Initialise( m_chest.Definition );
            }

            RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
            // Only the counts of characters, spells and traps in the built content are read here,
            // to switch each icon on or off.
            RewardContent rewardContent = rewardManager.CreateRewardContents(m_chest.Definition.RewardID, Clicker.Core.MultiplierTypes.Spell | Clicker.Core.MultiplierTypes.Trophy | Clicker.Core.MultiplierTypes.Wheel | Clicker.Core.MultiplierTypes.OnlyOnline, null);
            m_monsterIcon.SetActive(rewardContent.Characters.Count > 0);
            m_spellIcon.SetActive(rewardContent.Spells.Count > 0);
            m_trapIcon.SetActive(rewardContent.Traps.Count > 0);
        }
    }

    //------------------------------------------------------------------------
    public void ClaimButtonPressed()
    {
        // The debug menu is closed first, then the chest is obtained with the debug tracking
        // context.
        ManagerCollection.Get<SceneTransitionManager>().CloseDebugMenu();
        ManagerCollection.Get<ChestRewardManager>().ObtainChest( m_chest, EconomyTracking.Context.Debug, null );
    }
}
