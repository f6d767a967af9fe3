/*
 * Base class for selectable collection tiles in a picker. Each tile holds one item and shows it as
 * picked, still pickable, or blocked because the selection is full. A caller first passes the item
 * to Initialise, which stores it and, for a non-null item, runs the subclass Refresh to draw it.
 * MarkPicked is then called with the current picked list whenever that list changes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// a base class to deal with ui picker items, collection items are to
/// be selectable 
/// </summary>
public abstract class APickerItem<T> : MonoBehaviour 
{
    [SerializeField] protected CollectableFramePopulator m_rarity;
    [SerializeField] protected GameObject m_picked;
    [SerializeField] protected GameObject m_notPicked;
    [SerializeField] protected GameObject m_full;
    [SerializeField] protected GameObject m_darkenator;

    protected T m_item;

    public T Item => m_item;

    /// <summary>
    /// A picked item shows the picked marker and the darkening overlay. An unpicked item shows the
    /// full marker instead of the pickable one when the list holds exactly the limit for its kind:
    /// 5 for a Defender, 3 for a SpellCard. For example, with 5 picked, an unpicked Defender shows
    /// m_full. Other item types leave those two markers unchanged.
    /// </summary>
    public void MarkPicked(List<T> pickedItems)
    {
        bool pickedItem = pickedItems.Contains(m_item);

        if (pickedItem)
        {
            m_picked.Show();
            m_notPicked.Hide();
            m_full.Hide();
            m_darkenator.Show();
        }
        else
        {
            m_picked.Hide();
            m_darkenator.Hide();
            if (m_item is Defender)
            {
                bool deckFull = pickedItems.Count == 5;
                m_notPicked.SetActive(!deckFull);
                m_full.SetActive(deckFull);
            }

            if (m_item is SpellCard)
            {
                bool deckFull = pickedItems.Count == 3;
                m_notPicked.SetActive(!deckFull);
                m_full.SetActive(deckFull);
            }
        }
    }

    /// <summary>
    /// Only the picked marker is reset here; the other markers keep their state until MarkPicked
    /// runs.
    /// </summary>
    public void Initialise(T item)
    {
        m_picked.SetActive(false);
        m_item = item;

        if (m_item != null)
        {
            Refresh();
        }
    }

    public abstract void Refresh();
}
