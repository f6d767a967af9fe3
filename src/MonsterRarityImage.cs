/*
 * Maps named colour keys to fixed Color32 values and restyles a monster's rarity frame from them.
 * When SetRarity is given a rarity, it swaps the frame and backdrop sprites from two
 * inspector-filled dictionaries, tints every label and writes a localised rarity caption. It
 * remembers the last rarity it applied and returns early on a repeat call, so calling it again
 * with an unchanged rarity costs nothing.
 */
using MelriLor.Core.Collections;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public static class ColorKeys 
{
	public enum ColorNames
	{
		Bronze,   
		Silver,   
		Gold,     
		Platinum, 
		CommonText,     
		RareText,     
		EpicText,     
		OpaquePortrait,
		TransparentPortrait,
	}

	private static readonly System.Collections.Hashtable RarityColorValues;

	public static Color32 GetColourValue(ColorNames colorName)
	{
		// Unboxes the stored value. The static constructor adds every ColorNames member, so each
		// lookup finds a boxed Color32.
		return ((Color32)RarityColorValues[colorName]);
	}

	/// <summary>
	/// Runs once, before the first call to GetColourValue. Hashtable.Add throws on a duplicate key,
	/// so each name may be added only once.
	/// </summary>
	static ColorKeys()
	{
		RarityColorValues = new System.Collections.Hashtable();
		RarityColorValues.Add(ColorNames.Bronze, new Color32(216, 214, 136, 255));
		RarityColorValues.Add(ColorNames.Silver, new Color32(166, 198, 221, 255));
		RarityColorValues.Add(ColorNames.Gold, new Color32(254, 217, 74, 255));
		RarityColorValues.Add(ColorNames.Platinum, new Color32(237, 171, 233, 255));

		RarityColorValues.Add(ColorNames.CommonText, new Color32(255, 255, 255, 255));
		RarityColorValues.Add(ColorNames.RareText, new Color32(255, 255, 255, 255));
		RarityColorValues.Add(ColorNames.EpicText, new Color32(255, 255, 255, 255));

		RarityColorValues.Add(ColorNames.OpaquePortrait, new Color32(255, 255, 255, 255));
		// Black at alpha 150 of 255 is roughly 59% opaque, unlike the fully opaque portrait entry.
		RarityColorValues.Add(ColorNames.TransparentPortrait, new Color32(0, 0, 0, 150));
	}
}

public class MonsterRarityImage : MonoBehaviour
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
    /// MAX serves as the "nothing applied yet" value, so the first call with any other rarity is
    /// never skipped by the early return.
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

        // Unity's implicit bool conversion is false for a destroyed Image as well as a null one.
        if (m_backdropSprite)
        {
            m_backdropSprite.sprite = m_backdropSprites[rarity];
        }

		for (int i = 0; i < m_textLabels.Length; i++)
		{
			// Epic maps to EpicText and Rare to RareText. Every other rarity, including None,
			// falls through to CommonText.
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
