/*
 * Reskins the chest animation for a given ChestType. SetChestType swaps the animator's override
 * controller, then copies that type's sprites, label text and colours onto whichever UI references
 * are assigned. The dictionaries are keyed by ChestType and filled in the Inspector.
 */
using System;
using MelriLor.Core.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChestOpenClips : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private GameObject m_activeChest;

    [SerializeField]
    private Image openChestImage;

    [SerializeField]
    private Image closedChestImage;

    [SerializeField]
    private Text chestText;

    [SerializeField]
    private BetterOutline chestTextOutline;

    [SerializeField]
    private AnimatorOverrideController defaultOverride;

    /// <summary>
    /// Per-type animator override. A type with no entry, or with a null entry, keeps
    /// defaultOverride.
    /// </summary>
    [SerializeField]
    private ClipSetDictionary m_clipSets = new ClipSetDictionary();

    [SerializeField]
    private ChestTypeDictionary m_chestTypes = new ChestTypeDictionary();

    [SerializeField]
    private ChestSetDictionary m_chestSets = new ChestSetDictionary();

    [Serializable]
    public class ClipSetDictionary : SerializableDictionary<ChestType, AnimatorOverrideController> { }

    [Serializable]
    public class ChestTypeDictionary : SerializableDictionary<ChestType, GameObject> { }

    [Serializable]
    public class ChestSetDictionary : SerializableDictionary<ChestType, ChestSetItems> { }

    /// <summary>
    /// Visual data for one chest type. Every UI field that SetChestType updates is read from this
    /// entry.
    /// </summary>
    [Serializable]
    public class ChestSetItems
    {
        public Sprite openImage;
        public Sprite closedImage;
        public string chestText;
        public Color textColor;
        public Color textOutline;
    }

    public void SetChestType(ChestType type)
    {
        // Set to default override, because you can only change the animator clips when the animator
        // is disabled
        m_animator.runtimeAnimatorController = defaultOverride;

        AnimatorOverrideController clipSet;
        if (m_clipSets.TryGetValue(type, out clipSet) && clipSet != null)
        {
            m_animator.runtimeAnimatorController = clipSet;
        }

        // Each UI reference is optional. Unassigned ones are skipped, but every assigned one reads
        // the same m_chestSets entry for the type.
        if (openChestImage != null)
        {
            openChestImage.sprite = m_chestSets[type].openImage;
        }

        if (closedChestImage != null)
        {
            closedChestImage.sprite = m_chestSets[type].closedImage;
        }

        if (chestText != null)
        {
            chestText.text = m_chestSets[type].chestText;
        }

        // The label colour is set separately from the text, from the same entry.
        if (chestText != null)
        {
            chestText.color = m_chestSets[type].textColor;
        }

        if (chestTextOutline != null)
        {
            // The outline colour comes from textOutline, while textColor sets the fill.
            chestTextOutline.effectColor = m_chestSets[type].textOutline;
        }
    }
}
