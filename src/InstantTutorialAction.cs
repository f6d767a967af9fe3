/// <summary>
/// Base for tutorial steps that complete at once: Perform runs PerformInstant, then Finished.
/// </summary>
public abstract class InstantTutorialAction : TutorialAction
{
  protected InstantTutorialAction()
  {
  }

  public sealed override void Perform()
  {
    PerformInstant();
    Finished();
  }

  public sealed override void TidyUp()
  {
  }

  protected abstract void PerformInstant();
}
