/*
 * Counts hits and shows the subclass's popup each time the count equals one of the serialized
 * trigger points. A count of -1 means the trigger is disabled. The count is saved and loaded
 * through KeyValueStorage under the subclass's profile name, so disabling lasts across saves.
 * Worked example: with points {3, 10}, the third and tenth hits each show the popup, and later
 * hits show nothing.
 */
using UnityEngine;
using MelriLor.Core.Storage;

public abstract class PopupTrigger : MonoBehaviour, IProfileDelegate
{
    [SerializeField, Tooltip("How many times to hit the environment before triggering the rate game")]
    private int[] m_triggerPoints;

    private int m_triggerCount = 0;

    protected abstract string TriggerProfileName { get; }
    protected abstract PopupType PopupType { get; }

    protected void OnTriggerHit()
    {
        // If counter is already equal to -1, we don't do anything because triggers are already disabled
        if (m_triggerCount == -1)
        {
            return;
        }

        m_triggerCount++;

        // Every entry is checked, so a point listed twice launches the popup twice on the same
        // hit.
        for (int i = 0; i < m_triggerPoints.Length; i++)
        {
            if (m_triggerPoints[i] == m_triggerCount)
            {
                LaunchRateGamePopup();
            }
        }
    }

    private void LaunchRateGamePopup()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType);
    }

    public void DisableTriggers()
    {
        m_triggerCount = -1;
    }

    #region IProfileDelegate
    public string Id
    {
        get
        {
            // The Id is the runtime subclass name, so each subclass registers under its own Id.
            return GetType().Name;
        }
    }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue(TriggerProfileName, m_triggerCount);
    }

    public void LoadProfile()
    {
        // Without a saved value, the count starts at 0. A saved -1 keeps the trigger disabled.
        m_triggerCount = (int)KeyValueStorage.GetValue(TriggerProfileName, 0);
    }

    public void PostLoadProfile()
    {
    }
    #endregion
}
