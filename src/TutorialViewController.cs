/*
 * Drives the tutorial visuals (popup, darkening overlay and pointing finger) through the
 * references given to SetViews, which must be called before the other methods. OverrideInteraction
 * limits input to one target's hit areas and turns off the scroll rects above it. ResetOverrides
 * undoes this, re-enables only the elements this class turned off, and also withdraws back-button
 * permission.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

public class TutorialViewController
{
  TutorialViewReferences m_views;
  bool m_isBackButtonAllowed;
  bool m_areOverridesActive;
  List<MonoBehaviour> m_disabledElements = new List<MonoBehaviour>();

  public bool IsBackButtonAllowed { get { return m_isBackButtonAllowed; } }
  public bool AreOverridesActive { get { return m_areOverridesActive; } }

  public TutorialViewController()
  {

  }


  public void SetViews(TutorialViewReferences views)
  {
    m_views = views;
  }

  /// <summary>
  /// Passes back presses to the popup only while it is active and enabled; otherwise it reports the
  /// press as not handled.
  /// </summary>
  public bool BackPressed()
  {
    if (m_views.Popup.isActiveAndEnabled)
    {
      return m_views.Popup.BackPressed();
    }
    return false;
  }

  public void ShowPopup()
  {
    // Showing is skipped while the popup is already open, so repeated calls do not show it again.
    if (!m_views.Popup.Open)
    {
      m_views.Popup.Show();
    }
  }

  public void HidePopup()
  {
    m_views.Popup.Hide();
  }

  public void Darkenate(string targetId, string targetId2 = null)
  {
    m_views.Darkenator.Show(targetId, targetId2);
  }

  public void HideDarkenator()
  {
    m_views.Darkenator.Hide();
  }

  public void OverrideInteraction(string targetId)
  {
    var target = TutorialTargets.GetTarget(targetId);
    if (target == null)
    {
      // An unknown target id throws rather than leaving input unrestricted.
      throw new ArgumentNullException("Could not find tutorial visual target! Target id: " + targetId);
    }

    var hitAreas = target.GetComponentsInChildren<HitArea>();

    for (int i = 0; i < hitAreas.Length; i++)
    {
      HitAreaRegistry.Instance.RegisterOverrideHitArea(hitAreas[i]);
    }

    DisableTypeInParent<SproingyScrollRect>(target.gameObject);
    DisableTypeInParent<ScrollRect>(target.gameObject);

    // Whatever the parent search turned off, the environment scroll rect stays enabled as a
    // component, and its scrolling is switched off through the environment manager until
    // ResetOverrides.
    EnvironmentManager.Instance.ScrollRect.enabled = true;
    EnvironmentManager.Instance.SetScrollEnabled(false);
    m_areOverridesActive = true;
  }

  public void ResetOverrides()
  {
    RestoreDisabledElements();

    EnvironmentManager.Instance.SetScrollEnabled(true);
    HitAreaRegistry.Instance.ClearOverrides();
    m_areOverridesActive = false;
    m_isBackButtonAllowed = false;
  }

  public void SetBackButtonOverride(bool isBackButtonAllowed)
  {
    m_isBackButtonAllowed = isBackButtonAllowed;
  }

  private void DisableTypeInParent<T>(GameObject target) where T : MonoBehaviour
  {
    T element = target.GetComponentInParent<T>();
    // Only elements that were enabled are turned off and recorded, so restoring never turns on
    // something that was already off.
    if (element != null && element.enabled)
    {
      element.enabled = false;
      m_disabledElements.Add(element);
    }
  }

  private void RestoreDisabledElements()
  {
    for (int i = 0; i < m_disabledElements.Count; i++)
    {
      // Elements destroyed since they were turned off compare equal to null under Unity and are
      // skipped.
      if (m_disabledElements[i] != null)
      {
        m_disabledElements[i].enabled = true;
      }
    }
    m_disabledElements.Clear();
  }

  public void Finger(FingerDirection direction, string targetId)
  {
    m_views.Finger.Show(direction, targetId);
  }

  public void HideFinger()
  {
    m_views.Finger.Hide();
  }
}
