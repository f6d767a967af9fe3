/*
 * Shared raid summary content. Populate writes the defeated-out-of-total raider count, then shows
 * either the audit progress strip or, when no progress applies, the new user focus panel. Both
 * panels are titled with the translated location name. Subclasses call this first and then add
 * their own sections.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class RaidSummaryTab : MonoBehaviour
{
    [SerializeField] private Text m_raidersDefeated = null;
    [SerializeField] private Color m_killAmountColor;

    [Header("Progress")]
    [SerializeField] private GameObject m_auditProgressContent = null;
    [SerializeField] private GameObject m_auditProgressContentNUF = null;
    [SerializeField] private Text m_auditProgressTitle = null;
    [SerializeField] private Text m_auditProgressTitleNUF = null;
    [SerializeField] private GameObject[] m_progressIndicators;
    [SerializeField] private Text[] m_progressRaidNumbers;
    [SerializeField] private Image[] m_progressIcons;
    [SerializeField] private Color[] m_progressColours;

    public virtual void Populate(RaidSummaryScreen.Result result, Chest chest)
    {
        int dead = result.Dead;
        int alive = result.Alive;
        int total = alive + dead;

        // Only the dead count is coloured, e.g. 3 dead and 2 alive gives "3" in the kill colour
        // followed by "/5".
        string deadTextHex = "#" + ColorUtility.ToHtmlStringRGB(m_killAmountColor);
        m_raidersDefeated.SetLocalisedTextParams(string.Format("<color={0}>{1}</color>/{2}", deadTextHex, dead, total));

        AuditManager auditManager = ManagerCollection.Get<AuditManager>();


        // Audit Progression

        int progressionLegs;
        int currentAuditLeg;
        int environmentIndex = result.RaidEnvironmentIndex;

        // Returns how many legs were progressed and reports the current leg through the out
        // parameter; both decide what the strip shows.
        progressionLegs = auditManager.DetermineAuditLegProgressionForEnvironment(environmentIndex, out currentAuditLeg);

        // The player earned an ore from completing this raid.
        // Show the audit progress screen
        bool showOreProgress = ((currentAuditLeg > 1) || (progressionLegs > 0));

        // Progress is shown when this raid advanced at least one leg or the player is already past
        // leg 1. The new user focus panel is optional, and when present it takes the opposite
        // visibility.
        m_auditProgressContent.SetActive(showOreProgress);
        if (m_auditProgressContentNUF != null)
        {
            // Show the new user focus screen 
            m_auditProgressContentNUF.SetActive(!showOreProgress);
        }

        if (showOreProgress)
        {
            // Show strongbox progress
            for (int i = 0; i < m_progressIndicators.Length; i++)
            {
                // Indicators are labelled with consecutive legs starting at the current one, e.g.
                // current leg 2 with three indicators gives 2, 3, 4, and only the first
                // progressionLegs indicators are active. m_progressRaidNumbers and m_progressIcons
                // must be at least as long as m_progressIndicators.
                int legNumber = currentAuditLeg + i;

                string strLegNumber = legNumber.ToString();

                m_progressRaidNumbers[i].SetText(strLegNumber);
                m_progressIndicators[i].SetActive(i < progressionLegs);

                // Get the associated tier for this leg number
                int auditTier = auditManager.DetermineAuditTier(result.RaidEnvironmentIndex, legNumber-1);

                // Leg numbers start at 1, hence legNumber-1 for the tier lookup above; a tier
                // beyond the colour list falls back to the last colour.
                Color tierColor = Color.white;

                if(m_progressColours.Length > auditTier)
                {
                    tierColor = m_progressColours[auditTier];
                }
                else
                {
                    tierColor = m_progressColours[m_progressColours.Length - 1];
                }

                if(m_progressIcons[i] == null)
                {
                    DKCLog.Info("RaidSummaryTab: progress icon is missing");
                }
                else
                {
                    m_progressIcons[i].color = tierColor;
                }

            }
        }

        string locationSubstringKey = LocalisationStrings.GetLocationName(result.RaidEnvironmentIndex);
        string localisedSubstring = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(locationSubstringKey);

        m_auditProgressTitle.SetLocalisedTextParams(localisedSubstring);
        m_auditProgressTitleNUF.SetLocalisedTextParams(localisedSubstring);
    }    
}
