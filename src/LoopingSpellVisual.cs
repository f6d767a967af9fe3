/// <summary>
/// Holds an animator bool on while the environment that was current at Start is still the current
/// one, and kills itself once its target dies. StartEffect is sent again every frame in that
/// environment, and StopEffect clears the bool.
/// </summary>
public class LoopingSpellVisual : SimpleSpellVisual
{
    private int currentEnvironmentIndex = -1;

    public void Start()
    {
        currentEnvironmentIndex = EnvironmentManager.CurrentEnvironmentIndex;
    }

    protected override void Update()
    {
        base.Update();

        if (!m_target.IsAlive())
        {
            Kill();
        }

        if (EnvironmentManager.CurrentEnvironmentIndex == currentEnvironmentIndex)
        {
            StartEffect();
        }
    }

    protected override void StartEffect()
    {
        if (m_animator != null)
        {
            m_animator.SetBool(m_animatorTrigger, true);
        }
    }

    protected override void StopEffect()
    {
        if (m_animator != null)
        {
            m_animator.SetBool(m_animatorTrigger, false);
        }
    }
}
