/*
 * Tutorial step that waits on one frame boundary chosen at construction; None, or any value not
 * handled below, finishes without waiting.
 */
using System.Collections;

using UnityEngine;

public class CoroutineAction : TutorialCoroutineAction
{
  public enum CoroutineTypes
  {
    None,
    WaitForEndOfFrame,
    WaitForNextFrame
  }

  private CoroutineTypes m_type;

  public CoroutineAction(CoroutineTypes type)
  {
    m_type = type;
  }

  protected override IEnumerator PerformRoutine()
  {
    switch (m_type)
    {
      case CoroutineTypes.WaitForEndOfFrame:
        yield return new WaitForEndOfFrame();
        break;
      case CoroutineTypes.WaitForNextFrame:
        // Yielding 0 resumes on the next frame.
        yield return 0;
        break;
      default:
        break;
    }
  }
}
