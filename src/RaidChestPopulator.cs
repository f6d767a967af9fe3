/*
 * Drives the raid chest shop panel from RaidChestManager, redrawing in Update every frame. Once
 * all chests are bought, the panel is swapped for a sold-out view. Chest visuals are rebuilt only
 * when the manager's current chest changes, and the buy button reflects the timer and whether the
 * player can afford the chest. Pressing the button opens a chest info popup, which calls back into
 * PurchaseChest to spend keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RaidChestPopulator : MonoBehaviour
{
    [SerializeField]
    private DKCButton m_buyButton;

    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private Text m_nameText;

    [SerializeField]
    private ChestImagePopulator m_chestPopulator;

    [SerializeField]
    private GameObject m_chestAvailableContainer;

    [SerializeField]
    private GameObject m_noMoreChestsContainer;

    private RaidChestManager m_raidChestManager;

    private double m_secondsRemaining;

    private Chest m_chest;

    private List<MonsterChestRarity> m_chestRaritys = new List<MonsterChestRarity>();

    private void Awake()
    {
        m_raidChestManager = ManagerCollection.Get<RaidChestManager>();
        // Fills the list with the rarity displays under this object once; only those found here
        // are initialised in Refresh.
        GetComponentsInChildren(m_chestRaritys);
        Refresh();
    }

    void Start()
    {
        m_raidChestManager.CheckForEventChange();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        bool hasEventChests = !m_raidChestManager.HasPurchasedAllChests;

        m_chestAvailableContainer.SetActive(hasEventChests);
        m_noMoreChestsContainer.SetActive(!hasEventChests);

        if (!hasEventChests)
        {
            return;
        }

        Chest chest = m_raidChestManager.CurrentChest;

        // Comparing by reference skips rebuilding the text, icon, colour and rarity rows on frames
        // where the current chest is unchanged.
        if (m_chest != chest)
        {
            m_chest = chest;
            m_buyButton.SetText("<img=attack_key/> " + NumberFormatterExtensions.CurrencyToString(m_chest.Definition.PurchaseCost, 0, true, false));

            m_chestPopulator.SetChest(m_chest.Definition.Type);

            Color chestColour = ManagerCollection.Get<ChestManager>().Visuals.GetColourForChestType(m_chest.Definition.Type);
            m_nameText.text = LocalisationStrings.GetFullChestName(m_chest);
            m_nameText.color = chestColour;

            for( int i=0; i<m_chestRaritys.Count; i++)
            {
                m_chestRaritys[i].Initialise(m_chest.Definition);
            }
        }

        // An active timer wins over affordability. The button is disabled while the timer counts
        // down; otherwise it is a call to action when keys suffice and normal when they do not.
        if (m_raidChestManager.IsTimerActive)
        {
            m_buyButton.SetState(DKCButton.ButtonStates.Disabled);
            m_buyButton.gameObject.SetActive(true);

            // m_secondsRemaining starts at 0, so the text is written on the first timed frame and
            // afterwards only when the remaining time changes.
            if (m_secondsRemaining != m_raidChestManager.TimeRemaining)
            {
                m_secondsRemaining = m_raidChestManager.TimeRemaining;
                m_timerText.SetText(TimeFormatterExtensions.TimeToString(m_secondsRemaining, 0));
            }
        }
        else if (m_raidChestManager.CanAffordPurchase())
        {
            m_buyButton.SetState(DKCButton.ButtonStates.CTA);
        }
        else
        {
            m_buyButton.SetState(DKCButton.ButtonStates.Normal);
        }
    }

    public void _PurchaseButtonPressed()
    {
        // Re-checks the event first so the popup shows the chest that is current now.
        m_raidChestManager.CheckForEventChange();

        if (m_raidChestManager.IsTimerActive)
        {
            ChestInfoPopup.ShowPopup(this, m_raidChestManager.CurrentChest, ChestInfoDisplayType.InfoOnly, null);
        }
        else
        {
            ChestInfoPopup.ShowPopup(this, m_raidChestManager.CurrentChest, ChestInfoDisplayType.PurchaseWithKeys, PurchaseChest);
        }
    }

    public void PurchaseChest()
    {
        Chest chest = m_raidChestManager.CurrentChest;

        // Affordability is checked again at confirm time. The purchase coroutine runs on this
        // component, so Unity stops it if this object is disabled or destroyed.
        if (m_raidChestManager.CanAffordPurchase())
        {
            StartCoroutine(m_raidChestManager.PurchaseChestRoutine(chest));
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughRaidKeys);
        }
    }
}
