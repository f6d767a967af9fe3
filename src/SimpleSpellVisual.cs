/*
 * Spell visual that fires one configured animator trigger on start and does nothing on stop.
 * Subclasses reuse m_animatorTrigger.
 */
using UnityEngine.Serialization;

public class SimpleSpellVisual : SpellVisual
{
    [FormerlySerializedAs("m_startAnimatorTrigger")] [UnityEngine.SerializeField]
    protected string m_animatorTrigger;

    protected override void StartEffect()
    {
        m_animator.SetTrigger(m_animatorTrigger);
    }

    protected override void StopEffect() { /* Do nothing. */ }
}
