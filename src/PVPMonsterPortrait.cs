/*
 * Portrait for a monster Character. SetItem fills the inner raider slot, clears the triggered
 * flag, resets the Touch animation layer, and sets the call-to-action to whether a character is
 * present. The cooldown total is taken from the character's definition, and clicks go to the
 * Clicked delegate.
 */
using UnityEngine;

public class PVPMonsterPortrait : PVPClickablePortrait<Character>
{
    [SerializeField] private RaiderPickerSlot m_slotComponent = null;
    public override ARaidingPickerSlot<Character> SlotComponent { get { return m_slotComponent; } }
    
    public System.Action<PVPMonsterPortrait> Clicked = delegate { };

    public override void SetItem(Character character)
    {
        m_character = character;
        this.m_slotComponent.gameObject.SetActive(true);
        m_slotComponent.SetItem(character);
        m_triggered = false;

        // The animator is touched only once it is initialized.
        if (m_animator.isInitialized)
        {
            m_animator.Play("Default", m_animator.GetLayerIndex("Touch"));
            m_animator.SetBool("CTA", character != null);
        }

        // With a null character, the cooldown total keeps its previous value.
        if (character != null)
        {
            m_cooldownTotalSeconds = character.Definition.GetSendNextCooldown();
        }
    }

    public override void OnClicked()
    {
        Clicked(this);
    }
}
