/*
 * Fires the PopupTrigger base's trigger for the RateGame popup when a generator group whose index
 * matches m_environmentIndex is purchased. Initialise subscribes to CurrencyGeneratorManager's
 * purchase event and Shutdown removes the handler, and both do nothing when that manager is
 * missing.
 */
using UnityEngine;

using Clicker.Core;

public class RateGameTrigger : PopupTrigger, IInitialised
{
    /// <summary>
    /// Compared with the index passed by OnGeneratorGroupPurchased; the default matches group index
    /// 0.
    /// </summary>
    [SerializeField, Tooltip("which environment do we trigger the rate game on")]
    private int m_environmentIndex = 0;

    //=============================================================================================
    protected override string TriggerProfileName { get { return "RateGameTriggerCount"; } }
    /// <summary>
    /// global:: selects the PopupType enum rather than this property of the same name.
    /// </summary>
    protected override PopupType PopupType { get { return global::PopupType.RateGame; } }

    //=============================================================================================
    public void Initialise()
    {
        CurrencyGeneratorManager cgm = ManagerCollection.Get<CurrencyGeneratorManager>();
        if (cgm != null)
        {
            cgm.OnGeneratorGroupPurchased += OnEnvironmentPurchased;
        }
    }

    //=============================================================================================
    public void Shutdown()
    {
        CurrencyGeneratorManager cgm = ManagerCollection.Get<CurrencyGeneratorManager>();
        if (cgm != null)
        {
            cgm.OnGeneratorGroupPurchased -= OnEnvironmentPurchased;
        }
    }

    //=============================================================================================
    private void OnEnvironmentPurchased(int index)
    {
        // Purchases of any other group are ignored, so the trigger count only moves for the
        // configured one.
        if (m_environmentIndex != index)
        {
            return;
        }

        OnTriggerHit();
    }
}
