/*
 * Holds the multi-buy setting, which cycles through the X1, X10, X50 and Max stages and maps each
 * stage to a purchase count. Every stage change goes through SetMultiBuyStageInternal, which
 * notifies OnMultiBuyValueChanged and queues a profile save unless the value came from loading.
 * LoadProfile only restores the stage field, so PostLoadProfile must follow it to bring
 * MultiBuyValue and listeners up to date. A prestige resets the stage to X1 unless Max is
 * selected.
 */
using System;

public class EnvironmentContext : IInitialised, IProfileDelegate
{
    public enum MultiBuyStages
    {
        X1 = 0,
        X10,
        X50,
        Max
    }

    public System.Action OnMultiBuyValueChanged;

    MultiBuyStages m_multiBuyStage;
    public int MultiBuyValue { get { return m_multiBuyValue; } }

    public MultiBuyStages MultiBuyStage { get { return m_multiBuyStage; } }

    /// <summary>
    /// Starts at 1 to match the default X1 stage before any profile is loaded.
    /// </summary>
    int m_multiBuyValue = 1;

    public void Initialise()
    {
        // Hook up event listeners.
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
    }

    public void Shutdown()
    {
        // Remove event listeners.
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
    }

    void OnPrestige()
    {
        if (m_multiBuyStage != MultiBuyStages.Max)
        {
            SetMultiBuyStage(MultiBuyStages.X1);
        }
    }

    public void ToggleMultiBuyStage()
    {
        // Normal cycle is X1, X10, X50, Max, then back to X1. When the multi-buy area is
        // unavailable, X1 jumps straight to Max, so the cycle shrinks to X1 and Max. Stepping past
        // Max wraps to X1.
        MultiBuyStages stage = m_multiBuyStage + 1;
        if (stage == MultiBuyStages.X10 && !ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.Multibuy).IsAvailable)
        {
            stage = MultiBuyStages.Max; 
        }
        if (stage > MultiBuyStages.Max)
        {
            stage = MultiBuyStages.X1;
        }
        SetMultiBuyStage(stage); 
    }

    public void SetMultiBuyStage(MultiBuyStages stage)
    {
        SetMultiBuyStageInternal(stage, false); 
    }

    void SetMultiBuyStageInternal(MultiBuyStages stage, bool isLoadedValue)
    {
        // The loaded flag forces the update even when the stage is unchanged, so that after
        // loading, MultiBuyValue and listeners are refreshed from the restored stage.
        if (m_multiBuyStage != stage || isLoadedValue)
        {
            m_multiBuyStage = stage;
            if (m_multiBuyStage == MultiBuyStages.X1)
            {
                m_multiBuyValue = 1;
            }
            else if (m_multiBuyStage == MultiBuyStages.X10)
            {
                m_multiBuyValue = 10;
            }
            else if (m_multiBuyStage == MultiBuyStages.X50)
            {
                m_multiBuyValue = 50;
            }
            else if (m_multiBuyStage == MultiBuyStages.Max)
            {
                // Max also uses a count of 1 here.
                m_multiBuyValue = 1;
            }
            if (OnMultiBuyValueChanged != null)
            {
                OnMultiBuyValueChanged();
            }

            if (!isLoadedValue)
            {
                Profile.Instance.QueueSave(this);
            }
        }
    }

    public string Id
    {
        // The ID is the runtime type name, so subclasses get their own ID.
        get { return GetType().Name; }
    }

    public void SaveProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary = MelriLor.Core.Storage.KeyValueStorage.GrabDictionary("dojo:envc");
        // Clears the stored entries before writing, so only the stage survives each save.
        dictionary.BulkClear();

        dictionary.BulkSet("multibuy", (int)m_multiBuyStage);

        dictionary.FinishBulk();
    }

    public void LoadProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary = null;
        MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue("dojo:envc", out dictionary);
        if (dictionary != null)
        {
            int multBuyStage = 0;
            dictionary.TryGetValue("multibuy", out multBuyStage);
            // Only the field is set here, and MultiBuyValue stays stale until PostLoadProfile
            // runs. If no dictionary is stored, the stage keeps its current value.
            m_multiBuyStage = (MultiBuyStages)multBuyStage;
        }
    }

    public void PostLoadProfile()
    {
        SetMultiBuyStageInternal(m_multiBuyStage, true);
    }
}
