using UnityEngine;

/// <summary>
/// Shows a spell visual. Its public methods are called in order: Initialize, TriggerEffect, then
/// SpellEffectFinished.
/// </summary>
public class SpellCardEffect : MonoBehaviour
{
    [SerializeField] private GameObject m_effects = null;
    
    private SpellCard m_spellCard = null;

    /// <summary>
    /// Throws until Initialize has been given a card.
    /// </summary>
    public SpellCardDefinition Definition { get { return m_spellCard.Definition; } }
    
    private void OnEnable()
    {
        m_effects.Hide();
    }

    public void Initialize(SpellCard spellCard)
    {
        m_spellCard = spellCard;
        m_effects.Hide();
    }

    /// <summary>
    /// Casting happens right away rather than through TriggerSpellDamage, so damage is applied when
    /// the effect starts.
    /// </summary>
    public void TriggerEffect()
    {
        m_effects.Show();

        // Cast the spell - triggers damage event
        m_spellCard.CastSpell();
    }

    public void TriggerSpellDamage()
    {
        // we don't actually need to do anything here, since we're triggering our spellcard from earlier
    }

    public void SpellEffectFinished()
    {
        m_effects.Hide();
    }
}
