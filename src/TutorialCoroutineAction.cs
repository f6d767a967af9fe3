/*
 * Base for tutorial steps that run as coroutines: Perform starts DoRoutine on the tutorial
 * manager, which waits for PerformRoutine and then calls Finished.
 */
using System.Collections;

public abstract class TutorialCoroutineAction : TutorialAction
{
  protected TutorialCoroutineAction()
  {
  }

  public sealed override void Perform()
  {
    ManagerCollection.Get<TutorialManager>().StartCoroutine(DoRoutine());
  }

  public override void TidyUp()
  {
  }

  private IEnumerator DoRoutine()
  {
    yield return ManagerCollection.Get<TutorialManager>().StartCoroutine(PerformRoutine());
    Finished();
  }

  protected abstract IEnumerator PerformRoutine();
}
