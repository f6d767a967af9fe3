/*
 * Base for a panel that shows stats for one item taken from a picker. Initialize stores the picker
 * entry and its item, then runs Populate. Subclasses extend Populate to fill their own displays
 * after the base sets the rarity and shows the container.
 */
using UnityEngine;
using MelriLor.UI;

public abstract class ASelectStats<T> : MonoBehaviour
{
    [SerializeField] protected RaiderPicker m_raiderPicker;

    [SerializeField] protected GameObject m_container;
    [SerializeField] protected MonsterRarityImage m_monsterRarity;
    [SerializeField] protected DKCButton m_assignButton;

    protected T m_item;
    protected APickerItem<T> m_pickerItem;

    /// <summary>
    /// Each subclass reads the rarity from its own item type, and the base Populate passes it to
    /// the rarity image.
    /// </summary>
    public abstract Rarity ItemRarity { get; }

    public virtual void Initialize(APickerItem<T> item)
    {
        m_pickerItem = item;
        m_item = item.Item;

        Populate();
    }

    public virtual void Populate()
    {
        if (m_item == null) return;

        m_monsterRarity.SetRarity(ItemRarity);

        m_container.SetActive(true);
    }

    public virtual void AssignPressed()
    {
        ClosePressed();
    }

    public void ClosePressed()
    {
        m_container.SetActive(false);
    }
}
