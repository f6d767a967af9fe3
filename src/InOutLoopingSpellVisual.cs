/// <summary>
/// Spell visual that fires one animator trigger when it starts and another when it stops, and kills
/// itself from Update once its target is no longer alive.
/// </summary>
public class InOutLoopingSpellVisual : SpellVisual
{
    [UnityEngine.SerializeField]
    private string m_inAnimatorTrigger = string.Empty;

    [UnityEngine.SerializeField]
    private string m_outAnimatorTrigger = string.Empty;

    protected override void Update()
    {
        base.Update();

        if (!m_target.IsAlive())
        {
            Kill();
        }
    }

    protected override void StartEffect()
    {
        m_animator.SetTrigger(m_inAnimatorTrigger);
    }

    protected override void StopEffect()
    {
        m_animator.SetTrigger(m_outAnimatorTrigger);
    }
}
