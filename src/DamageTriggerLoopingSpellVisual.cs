/*
 * Animator-driven spell visual that fires an in trigger on start, an out trigger on stop and a
 * reaction trigger on matching damage, and kills itself once its target dies.
 */
using UnityEngine;

public class DamageTriggerLoopingSpellVisual : SpellVisual
{
    [Tooltip("Damage type to trigger for. Set to None to trigger for all damage types.")]
    [SerializeField] DamageType m_damageType;
    [SerializeField] string m_inAnimatorTrigger = string.Empty;
    [SerializeField] string m_outAnimatorTrigger = string.Empty;
    [SerializeField] string m_damageReceivedTrigger = string.Empty;

    protected override void Update()
    {
        base.Update();

        // Checked every frame after base.Update so the visual ends together with its target.
        if (!m_target.IsAlive())
        {
            Kill();
        }
    }

    protected override void StartEffect()
    {
        m_animator.SetTrigger(m_inAnimatorTrigger);
    }

    protected override void OnDamageReceived(DamageInfo damageInfo)
    {
        if (damageInfo.Type == m_damageType || m_damageType == DamageType.None)
        {
            m_animator.SetTrigger(m_damageReceivedTrigger);
        }
    }

    protected override void StopEffect()
    {
        m_animator.SetTrigger(m_outAnimatorTrigger);
    }
}
