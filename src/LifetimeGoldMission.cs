using UnityEngine;

public sealed class LifetimeGoldMission : Mission, IUpdatableMission
{
    private const float CHECK_FREQUENCY = 2.0f;

    private float m_timeSinceTastCheck = 0.0f;
    
    /// <summary>
    /// Negative means the current stage threshold has not been read yet; it is fetched on the first
    /// check.
    /// </summary>
    private double m_targetThreshold = -1.0d;
    
    public LifetimeGoldMission(MissionDefinition definition) : base(definition)
    {
    }

    public void Update()
    {
        if (IsCompleted)
        {
            return;
        }

        m_timeSinceTastCheck += Time.deltaTime;

        if (m_timeSinceTastCheck >= CHECK_FREQUENCY)
        {
            m_timeSinceTastCheck = 0.0f;

            if(m_targetThreshold < 0.0d)
            {
                m_targetThreshold = TotalThresholdForIndex(CurrentStageIndex);
            }
            
            double previousProgress = m_currentTotalProgress;
            m_currentTotalProgress = ManagerCollection.Get<LifetimeStats>().LifetimeSoftCurrency;

            // Example: previous 800, lifetime gold 1200, threshold 1000 gives an upgrade of 400
            // with progress back at 800.
            if(m_currentTotalProgress >= m_targetThreshold)
            {
                // max for gold is no cap so we can upgrade by the entire progress slice
                double overContribution = m_currentTotalProgress - previousProgress; // m_currentTotalProgress should be the amount that will push us over the sub mission threshold
                m_currentTotalProgress -= overContribution; // put us back below the threshold
                
                ManagerCollection.Get<MissionManager>().UpgradeMission(this, overContribution);
                
                // Get the threshold again if we haven't completed all the stages
                if(!IsCompleted)
                {
                    m_targetThreshold = TotalThresholdForIndex(CurrentStageIndex);
                } 
            }
        }
    }
}
