/// <summary>
/// Finishes when the current environment index equals the one given to the constructor. Perform
/// checks right after subscribing, so an environment that is already current finishes at once, and
/// TidyUp removes the handler.
/// </summary>
public class WaitForEnvironmentAction : TutorialAction
{
    private int m_environmentIndex = -1;

    public WaitForEnvironmentAction(int index)
    {
        m_environmentIndex = index;
    }

    public override void Perform()
    {
        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += OnIndexChanged;

        OnIndexChanged();
    }

    public sealed override void TidyUp()
    {
        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged -= OnIndexChanged;
    }

    private void OnIndexChanged()
    {
        if (EnvironmentManager.CurrentEnvironmentIndex == m_environmentIndex)
        {
            Finished();
        }
    }
}
