/*
 * Tracks a mission whose progress is the highest total output per second seen so far. It samples
 * the currency generator manager every two seconds, with all online multipliers applied. When a
 * sample reaches the current stage target, progress returns to its prior value and the gain is
 * handed to MissionManager.UpgradeMission.
 */
using UnityEngine;
using Clicker.Core;

public sealed class GoldPerSecondMission : Mission, IUpdatableMission
{
    private const float CHECK_FREQUENCY = 2.0f;
    
    private float m_timeSinceTastCheck = 0.0f;

    public GoldPerSecondMission(MissionDefinition definition) : base(definition)
    {
    }
    
    public void Update()
    {
        if(IsCompleted)
        {
            return;
        }

        m_timeSinceTastCheck += Time.deltaTime;

        if(m_timeSinceTastCheck >= CHECK_FREQUENCY)
        {
            m_timeSinceTastCheck = 0.0f;
            double currentOPS = ManagerCollection.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline);

            // Progress only ever rises: a lower sample leaves it unchanged.
            if(currentOPS > m_currentTotalProgress)
            {
                double stageTarget = TotalThresholdForIndex(CurrentStageIndex);
                double previousProgress = m_currentTotalProgress;
                
                m_currentTotalProgress = currentOPS;
                
                if(m_currentTotalProgress >= stageTarget)
                {
                    // Example: previous progress 50, sample 120 and target 100 give 70, so
                    // progress goes back to 50 and 70 is passed on.
                    double overContribution = m_currentTotalProgress - previousProgress;
                    m_currentTotalProgress -= overContribution;
                    
                    ManagerCollection.Get<MissionManager>().UpgradeMission(this, overContribution);
                }
            }
        }
    }
}
