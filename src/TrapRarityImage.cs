/*
 * Restyles a trap's rarity frame in the same way MonsterRarityImage does for monsters, using the
 * shared ColorKeys label colours. SetRarity skips a repeat of the last applied rarity. Otherwise
 * it swaps the frame and backdrop sprites and tints every label. It also writes the localised
 * rarity name when a caption label is assigned.
 */
using MelriLor.Core.Collections;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class TrapRarityImage : MonoBehaviour
{
    [SerializeField]
    private Image m_frameSprite;
    [SerializeField]
    private Image m_backdropSprite;
    [SerializeField]
    public Text[] m_textLabels;
    [SerializeField]
    private Text m_rarityText;

    [SerializeField]
    private RaritySpriteDictionary m_characterSprites = new RaritySpriteDictionary();
    [SerializeField]
    private RarityBackdropDictionary m_backdropSprites = new RarityBackdropDictionary();

    /// <summary>
    /// MAX means no rarity has been applied yet, so the first call with any other rarity is never
    /// skipped.
    /// </summary>
    private Rarity m_current = Rarity.MAX;

    [System.Serializable]
    public class RaritySpriteDictionary : SerializableDictionary<Rarity, Sprite>
    {

    }

    [System.Serializable]
    public class RarityBackdropDictionary : SerializableDictionary<Rarity, Sprite>
    {

    }

    public void SetRarity(Rarity rarity)
    {
        if (m_current == rarity)
            return;

        m_current = rarity;

        if (m_frameSprite != null)
        {
            m_frameSprite.sprite = m_characterSprites[rarity];
        }

        if (m_backdropSprite)
        {
            m_backdropSprite.sprite = m_backdropSprites[rarity];
        }

        for (int i = 0; i < m_textLabels.Length; i++)
        {
            // Epic and Rare get their own text colours. Every other rarity uses CommonText.
            if (rarity == Rarity.Epic)
                m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.EpicText));
            else if (rarity == Rarity.Rare)
                m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.RareText));
            else
                m_textLabels[i].SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.CommonText));
        }

        if (m_rarityText != null)
        {
            m_rarityText.SetLocalisedText(LocalisationStrings.GetRarity(rarity));
        }
    }
}
