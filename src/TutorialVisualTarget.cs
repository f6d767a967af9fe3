using System;
using UnityEngine;

/// <summary>
/// Represents a button or other visual element that tutorials can point at
///Add this to any object which the player can tap or be pointed at by the tutorial
/// </summary>
public class TutorialVisualTarget : MonoBehaviour
{
    [SerializeField]
    private string m_targetId = string.Empty;

    public string TargetId { get { return m_targetId; } }

    /// <summary>
    /// Registration is removed first so the old id never stays listed after a change.
    /// </summary>
    public void SetTargetId(string targetId)
    {
        TutorialTargets.RemoveTarget(this);

        m_targetId = targetId;

        // An inactive target is registered by OnEnable once it becomes active.
        if (isActiveAndEnabled)
        {
            AddToTargets();
        }
    }

    protected void OnEnable()
    {
        // Targets with an empty id are never registered.
        if (!String.IsNullOrEmpty(m_targetId))
        {
            AddToTargets();
        }
    }

    protected void OnDisable()
    {
        if (!String.IsNullOrEmpty(m_targetId))
        {
            TutorialTargets.RemoveTarget(this);
        }
    }

    private void AddToTargets()
    {
        TutorialTargets.AddTarget(this);
    }
}
