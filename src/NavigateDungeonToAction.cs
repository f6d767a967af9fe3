/*
 * Tutorial step that switches environment, lerps the view to a room, and finishes one frame after
 * the lerp ends.
 */
using System.Collections;

public class NavigateDungeonToAction : TutorialCoroutineAction
{
  private int m_environment;
  private int m_roomIndex;

  public NavigateDungeonToAction(int environment, int roomIndex)
  {
    m_environment = environment;
    m_roomIndex = roomIndex;
  }

  protected override IEnumerator PerformRoutine()
  {
    EnvironmentManager.Instance.ChangeEnvironment(m_environment);
    EnvironmentManager.Instance.LerpToRoom(m_roomIndex);

    yield return new UnityEngine.WaitUntil(() => !EnvironmentManager.Instance.IsLerping);

    yield return 0;
  }
}
