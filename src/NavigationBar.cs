/*
 * Keeps the navigation header in step with the current environment: its localised name, the left
 * and right buttons, and one trophy icon. Initialise subscribes to environment, language,
 * prestige, raid-end and trophy events, then draws once. Shutdown removes exactly the same
 * handlers, so the two calls must be paired. Most events trigger a full redraw. A trophy event
 * redraws only the icons, and only when the trophy belongs to the environment on screen. During an
 * active raid, the button leading the shorter way round to the defended environment is marked as
 * the call to action.
 */
using Clicker.Core;
using System;
using UnityEngine;
using UnityEngine.UI;

public class NavigationBar : MonoBehaviour, IInitialised
{
    [Header("Main bar")]
    [SerializeField]
    Text m_environmentName = null;
    [SerializeField]
    GameObject m_navigationUnknownName = null;
    [SerializeField]
    DKCButton m_navigationLeftButton = null;
    [SerializeField]
    DKCButton m_navigationRightButton = null;

    [Header("Trophies")]
    [SerializeField]
    GameObject m_silverIcon = null;
    [SerializeField]
    GameObject m_goldIcon = null;
    [SerializeField]
    GameObject m_platinumIcon = null;

    public void Initialise()
    {
        EnvironmentManager.Instance.OnEnvironmentIndexChanged += RefreshUI;
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent += RefreshUI;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += RefreshUI;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += RefreshUIAfterRaid;
        ManagerCollection.Get<TrophyManager>().OnTrophyEarned += HandleTrophyEarned;

        // Draws immediately, because none of the subscribed events may fire until something
        // changes.
        RefreshUI();
    }

    public void Shutdown()
    {
        EnvironmentManager.Instance.OnEnvironmentIndexChanged -= RefreshUI;
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent -= RefreshUI;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= RefreshUI;
        ManagerCollection.Get<RaidManager>().OnRaidEnded -= RefreshUIAfterRaid;
        ManagerCollection.Get<TrophyManager>().OnTrophyEarned -= HandleTrophyEarned;
    }

    void RefreshUI()
    {
        RefreshNavigationUI();
        RefreshTrophyUI();
    }

    /// <summary>
    /// Lets the raid-end event, which passes the raid, reuse the parameterless redraw.
    /// </summary>
    private void RefreshUIAfterRaid(Raid raid)
    {
        RefreshUI();
    }

    private void HandleTrophyEarned(CurrencyGeneratorGroup currencyGeneratorGroup, CurrencyGeneratorRarity rarity, CurrencyGeneratorRarity lowestRarity)
    {
        int currentEnvironment = EnvironmentManager.CurrentEnvironmentIndex;

        // Trophies for other environments are ignored. The rarity passed in is shown directly
        // instead of asking the trophy manager again.
        if (currencyGeneratorGroup.Index == currentEnvironment)
        {
            RefreshTrophyUI(rarity);
        }
    }

    void RefreshNavigationUI()
    {
        int currentEnvironment = EnvironmentManager.CurrentEnvironmentIndex;

        CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();

        m_environmentName.SetVisible(true);

        m_navigationUnknownName.SetVisible(false);

        m_environmentName.SetLocalisedText(LocalisationStrings.GetLocationNameNumbered(EnvironmentManager.CurrentEnvironmentIndex));

        // Both buttons are reset first, so a highlight from an earlier raid does not linger after
        // the raid ends.
        m_navigationLeftButton.SetState(DKCButton.ButtonStates.Normal);
        m_navigationRightButton.SetState(DKCButton.ButtonStates.Normal);

        int maximumEnvironmentIndex = currencyGeneratorManager.MaxGeneratorGroups;
        Audit defendingAudit = ManagerCollection.Get<RaidManager>().GetCurrentAudit();

        // Highlight the side we should navigate to in order to do the correct action.
        if (RaidManager.IsRaiding(defendingAudit))
        {
            int environmentIndex = defendingAudit.Environment.Index;
            if (environmentIndex != currentEnvironment)
            {
                // distanceToRight counts steps down through the indices and distanceToLeft counts
                // steps up, both wrapping. With 5 environments, current 1 and raid at 4: right =
                // (1 - 4 + 5) % 5 = 2, left = (5 - 1 + 4) % 5 = 3, so the left button is
                // highlighted.
                int distanceToRight = (currentEnvironment - environmentIndex + maximumEnvironmentIndex) % maximumEnvironmentIndex;
                int distanceToLeft = (maximumEnvironmentIndex - currentEnvironment + environmentIndex) % maximumEnvironmentIndex;

                // Including equals to default to left since when raiding you will almost always go left first.
                if (distanceToRight <= distanceToLeft)
                {
                    m_navigationLeftButton.SetState(DKCButton.ButtonStates.CTA);
                }
                else
                {
                    m_navigationRightButton.SetState(DKCButton.ButtonStates.CTA);
                }
            }
        }
    }

    void RefreshTrophyUI()
    {
        int currentEnvironment = EnvironmentManager.CurrentEnvironmentIndex;
        TrophyManager trophyManager = ManagerCollection.Get<TrophyManager>();
        RefreshTrophyUI(trophyManager.GetCurrentTrophyForEnvironment(currentEnvironment));
    }

    void RefreshTrophyUI(CurrencyGeneratorRarity lowestRarity)
    {
        // A rarity that matches none of the checks below hides all three icons. Platinum and any
        // higher rarity share the platinum icon.
        m_silverIcon.SetActive(lowestRarity == CurrencyGeneratorRarity.Silver);
        m_goldIcon.SetActive(lowestRarity == CurrencyGeneratorRarity.Gold);
        m_platinumIcon.SetActive(lowestRarity >= CurrencyGeneratorRarity.Platinum);
    }
}
