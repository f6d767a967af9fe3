/*
 * Shows one item of type T in a picker slot. SetItem moves the event subscriptions from the old
 * item to the new one, shows the filled root only while an item is held, and then asks the
 * subclass to Refresh. Subscriptions also follow the component being enabled and disabled.
 */
using UnityEngine;

public abstract class ARaidingPickerSlot<T> : MonoBehaviour
{
    #region Fields
    [SerializeField] private GameObject m_filledRoot = null;
    [SerializeField] protected MonsterRarityImage m_monsterRarity = null;

    protected T m_character = default(T);
    #endregion
    #region Properties
    public T Item
    {
        get
        {
            return m_character;
        }
    }
    #endregion
    #region Methods
    public abstract void RegisterEvents();
    public abstract void UnRegisterEvents();

    private void OnEnable()
    {
        RegisterEvents();
    }
    private void OnDisable()
    {
        UnRegisterEvents();
    }
    /// <summary>
    /// Only re-syncs the filled root with whether an item is currently held.
    /// </summary>
    public void SetIndex(int index)
    {
        bool isEmpty = (m_character == null);
        m_filledRoot.SetActive(isEmpty == false);
    }
    public void SetItem(T item)
    {
        // Unregistering before the swap removes the handlers of the old item. The subclasses skip
        // registering when no item is held, so an empty slot subscribes to nothing.
        UnRegisterEvents();
        m_character = item;
        RegisterEvents();
        bool isEmpty = (m_character == null);
        m_filledRoot.SetActive(isEmpty == false);
        Refresh();
    }
    public abstract void Refresh();
    public abstract void OnClicked();
    #endregion
}
