/*
 * Serializable bundle of frame, background and duplicate-icon sprites, plus text and popup colors,
 * for one rarity. Unity serializes it inline inside whatever object holds it rather than as its
 * own asset. The sprite getters warn when a sprite is unassigned and still return null; the color
 * getters return the serialized values with no check.
 */
using System;
using UnityEngine;

[Serializable]
public class RarityVisualDefinition
{
    [SerializeField]
    private Sprite m_frameSprite;

    [SerializeField]
    private Sprite m_frameWithoutSpaceForTitle;

    [SerializeField]
    private Sprite m_backgroundSprite;

    [SerializeField]
    private Sprite m_duplicateIcon;

    /// <summary>
    /// The seven colors below have no missing-value check, so an unassigned color reaches the UI as
    /// whatever value was serialized.
    /// </summary>
    [SerializeField]
    private Color m_infoPopupBannerColor;

    [SerializeField]
    private Color m_infoPopupBackPanelColor;

    [SerializeField]
    private Color m_infoPopupStatBoxColor;

    [SerializeField]
    private Color m_infoPopupTextColor;

    [SerializeField]
    private Color m_collectableFrameTextColor;

    [SerializeField]
    private Color m_nameTextColor;

    [SerializeField]
    private Color m_nameTextOutlineColor;

    public Sprite DefaultFrame
    {
        get
        {
            if (m_frameSprite == null)
            {
                // The warning carries no rarity or sprite name and an empty argument array, so the
                // log alone does not show which entry is empty.
                DKCLog.Warning("Missing sprite", new object[0]);
            }
            return m_frameSprite;
        }
    }

    public Sprite FrameWithoutSpaceForTitle
    {
        get
        {
            if (m_frameWithoutSpaceForTitle == null)
            {
                DKCLog.Warning("Missing sprite", new object[0]);
            }
            return m_frameWithoutSpaceForTitle;
        }
    }

    public Sprite Background
    {
        get
        {
            if (m_backgroundSprite == null)
            {
                DKCLog.Warning("Missing sprite", new object[0]);
            }
            return m_backgroundSprite;
        }
    }

    public Sprite DuplicateIcon
    {
        get
        {
            if (m_duplicateIcon == null)
            {
                DKCLog.Warning("Missing sprite", new object[0]);
            }
            return m_duplicateIcon;
        }
    }

    public Color InfoPopupBannerColor
    {
        get
        {
            return m_infoPopupBannerColor;
        }
    }

    public Color InfoPopupBackPanelColor
    {
        get
        {
            return m_infoPopupBackPanelColor;
        }
    }

    public Color InfoPopupStatBoxColor
    {
        get
        {
            return m_infoPopupStatBoxColor;
        }
    }

    public Color InfoPopupTextColor
    {
        get
        {
            return m_infoPopupTextColor;
        }
    }

    public Color CollectableFrameTextColor
    {
        get
        {
            return m_collectableFrameTextColor;
        }
    }

    public Color NameTextColor
    {
        get
        {
            return m_nameTextColor;
        }
    }

    public Color NameTextOutlineColor
    {
        get
        {
            return m_nameTextOutlineColor;
        }
    }
}
