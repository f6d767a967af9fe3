using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a collectable card's frame and background for its rarity and tints the frame's labels.
/// Rarity.None draws the frame of a card not found yet.
/// </summary>
public class CollectableFramePopulator : MonoBehaviour
{
    [SerializeField]
    private Image m_frame;

    [SerializeField]
    private Image m_background;

    [SerializeField]
    private Text[] m_frameTexts;

    [SerializeField]
    private GameObject m_limitedEditionTrims;

    public void Populate(ICollectable collectable)
    {
        Populate(collectable.Rarity, collectable);
    }

    public void Populate(Rarity rarity)
    {
        Populate(rarity, null);
    }

    /// <summary>
    /// The collectable only decides the limited edition trims, which a card not found yet never
    /// shows.
    /// </summary>
    public void Populate(Rarity rarity, ICollectable collectable)
    {
        RarityVisualDefinition visuals = ManagerCollection.Get<CollectableVisualsManager>().GetRarityByRarity(rarity);

        if (m_frame != null)
        {
            m_frame.SetImage(visuals.DefaultFrame);
        }

        if (m_background != null)
        {
            m_background.SetImage(visuals.Background);
        }

        if (m_frameTexts != null)
        {
            for (int i = 0; i < m_frameTexts.Length; i++)
            {
                m_frameTexts[i].SetColor(visuals.CollectableFrameTextColor);
            }
        }

        if (m_limitedEditionTrims != null)
        {
            bool isLimited = rarity != Rarity.None && collectable != null && collectable.IsLimitedEdition;
            m_limitedEditionTrims.SetActive(isLimited);
        }
    }
}
