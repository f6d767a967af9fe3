using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one relic: its picture, name, level, and the cost of its next upgrade or the max level
/// mark.
/// </summary>
public class ArtifactItemView : MonoBehaviour
{
    [SerializeField] Image m_image;
    [SerializeField] Text m_name;
    [SerializeField] Text m_level;
    [SerializeField] Text m_upgradeCost;
    [SerializeField] GameObject m_maxLevelIndicator;

    Artifact m_artifact;

    /// <summary>
    /// Every element is optional; a missing one is skipped.
    /// </summary>
    public void Initialize(Artifact artifact)
    {
        m_artifact = artifact;

        if (m_image != null)
        {
            m_image.SetImage(m_artifact.Sprite);
        }

        if (m_name != null)
        {
            m_name.SetLocalisedText(LocalisationStrings.GetArtifactName(m_artifact.Definition.ID));
        }

        if (m_level != null)
        {
            m_level.SetText(m_artifact.Level.ToStringStandard());
        }

        if (m_upgradeCost != null)
        {
            // A relic at max level has no next upgrade, so its cost is hidden.
            m_upgradeCost.gameObject.SetActive(!m_artifact.IsMaxLevel);
            m_upgradeCost.SetText(m_artifact.NextUpgradeCost.CurrencyToString());
        }

        if (m_maxLevelIndicator != null)
        {
            m_maxLevelIndicator.SetActive(m_artifact.IsMaxLevel);
        }
    }
}
