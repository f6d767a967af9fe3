/*
 * Instant step that prestiges through the prestige menu, which must be the current popup, then
 * hides all UI bars.
 */
using UnityEngine;
public class NUFPrestigePerform : InstantTutorialAction
{
  public NUFPrestigePerform() : base()
  {
  }

  protected override void PerformInstant()
  {
    PrestigeMenuScreen menu = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PrestigeMenuScreen>();
    menu.Prestige();
    ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
  }
}
