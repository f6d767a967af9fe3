/*
 * One artifact tile in the prestige menu. Initialise binds the artifact and the owning menu and
 * sets the sprite. Refresh, called separately, hides the tile when no artifact is bound; otherwise
 * it shows the level and cost, and at max level it swaps the cost and cost icon for the max-level
 * indicator. Pressing the tile asks the menu to open that artifact's info.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtifactSelectItem : MonoBehaviour
{
    [SerializeField] Image m_image;
    [SerializeField] Text m_cost;
    [SerializeField] Image m_costIcon;
    [SerializeField] Text m_level;

    [SerializeField] GameObject m_maxLevelIndicator;

    Artifact m_artifact;

    PrestigeMenuScreen m_prestigeMenu;

    public void Initialise(PrestigeMenuScreen menu,Artifact artifact)
    {
        m_artifact = artifact;
        m_prestigeMenu = menu;
        m_image.sprite = artifact.Sprite;
    }

    public void Refresh()
    {
        if (m_artifact != null)
        {
            gameObject.SetActive(true);
            // An artifact at level 0 shows neither a cost nor a level number.
            if( m_artifact.Level == 0 )
            {
                m_cost.SetVisible(false);
                m_level.SetVisible(false);
            }
            else
            {
                m_cost.text = m_artifact.NextUpgradeCost.CurrencyToString();
                m_level.text = m_artifact.Level.ToString();
                m_level.SetVisible(true);
            }

            // These lines run after the level branch, so at max level the cost is hidden whatever
            // that branch set.
            m_cost.gameObject.SetActive(!m_artifact.IsMaxLevel);
            m_costIcon.gameObject.SetActive(!m_artifact.IsMaxLevel);
            m_maxLevelIndicator.SetActive(m_artifact.IsMaxLevel);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void ArtifactPressed()
    {
        m_prestigeMenu.OpenArtifactInfo(m_artifact);
    }
}
