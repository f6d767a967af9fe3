/*
 * Portrait for a SpellCard. It works like the monster portrait, but it hides its whole GameObject
 * when no card is given and turns the call-to-action on whenever it is shown. Clicks go to the
 * Clicked delegate.
 */
using UnityEngine;

public class PVPSpellCardPortrait : PVPClickablePortrait<SpellCard>
{
    [SerializeField] private SpellCardPickerSlot m_slotComponent = null;
    public override ARaidingPickerSlot<SpellCard> SlotComponent { get { return m_slotComponent; } }
    
    public System.Action<PVPSpellCardPortrait> Clicked = delegate { };

    public override void SetItem(SpellCard spellCard)
    {
        m_character = spellCard;
        // Activation is set first so that the activeSelf check below sees the new state.
        this.gameObject.SetActive(m_character != null);
        
        this.m_slotComponent.gameObject.SetActive(true);
        m_slotComponent.SetItem(spellCard);
        m_triggered = false;

        // Animator can try to play an animation when deactivated if this Play() is called before the Animator gets activated.
        if (this.gameObject.activeSelf)        
        { 
            m_animator.Play("Default", m_animator.GetLayerIndex("Touch"));
            m_animator.SetBool("CTA", true);
        }

        if (spellCard != null)
        {
            // A null card leaves the cooldown total from the previous card in place.
            m_cooldownTotalSeconds = spellCard.Definition.GetSendNextCooldown();
        }
    }

    public override void OnClicked()
    {
        Clicked(this);
    }
}
