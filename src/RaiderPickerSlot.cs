/*
 * Picker slot for a Character. While it holds one, it refreshes on the character's HealthChanged
 * and redraws the frame whenever the character manager reports a defender purchase. Refresh draws
 * the frame, rarity and health, plus status when the character is a Defender. Clicks go to the
 * optional Clicked delegate.
 */
using UnityEngine;

public class RaiderPickerSlot : ARaidingPickerSlot<Character>
{
    #region Fields
    public System.Action<RaiderPickerSlot> Clicked;

    [SerializeField] private MonsterFrameDisplay  m_monsterFrameDisplay = null;
    [SerializeField] private MonsterHealthDisplay m_monsterHealth = null;
    [SerializeField] private MonsterStatus m_monsterStatus = null;
    #endregion

    #region Methods
    public override void RegisterEvents()
    {
        // An empty slot subscribes to nothing. The base SetItem unregisters before the swap, so
        // handlers always belong to the held character.
        if (m_character != null)
        {
            m_character.HealthChanged += Refresh;
            // Fires on every purchase event; the purchased defender is not compared with this
            // slot's character.
            ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += RefreshLevel;
        }
    }
    public override void UnRegisterEvents()
    {
        if (m_character != null)
        {
            m_character.HealthChanged -= Refresh;
            ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= RefreshLevel;
        }
    }
    public override void Refresh()
    {
        if (m_character != null)
        {
            // Refresh frame/monster
            m_monsterFrameDisplay.SetDefender(m_character, -1, false);
            // Rarity and health displays are optional and skipped when not assigned.
            if (m_monsterRarity != null)
            {
                m_monsterRarity.SetRarity(m_character.Definition.Rarity);
            }

            if (m_monsterHealth != null)
            {
                m_monsterHealth.SetDefender(m_character, false);
            }
            // Status applies only to the Defender subtype.
            if(m_character is Defender)
            {
                m_monsterStatus.SetDefender((m_character) as Defender);
            }
        }
    }
    public void RefreshLevel(Defender defender, int amount)
    {
        // Redraws only the frame and leaves health and status as they are.
        if ((m_character != null) && (m_monsterFrameDisplay != null))
        {
            // Refresh frame/monster
            m_monsterFrameDisplay.SetDefender(m_character, -1, false);
        }
    }

    public override void OnClicked()
    {
        // Unlike the portrait delegates, Clicked has no default, so it is checked for null.
        if (Clicked != null)
        {
            Clicked(this);
        }
    }
    #endregion
}
