/*
 * Builds the mission list screen. Awake gathers the used missions, puts the ones with a claimable
 * reward first, passes the list to the populator, sizes the scroll content and jumps to index 1.
 * Start, which runs after Awake, sends the collect-impression analytic event only when at least
 * one reward was claimable.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionMenuScreen : MonoBehaviour
{
    [SerializeField] private ScrollRectContentLayout m_missionContainer;
    [SerializeField] private MissionPopulator m_populator;

    
    private bool m_hasRewardToClaim;

    public void Awake()
    {
        List<Mission> missions = ManagerCollection.Get<MissionManager>().Missions;
        // Missions whose definition is not used are skipped by both passes, so the count can be
        // lower than missions.Count.
        List<Mission> sortedMissions = new List<Mission>(missions.Count);

        m_hasRewardToClaim = false;

        // First add the claimable rewards, so that they will all be grouped at the left side of the list.
        for (int i = 0; i < missions.Count; ++i)
        {
            Mission mission = missions[i];

            if (mission.Definition.IsUsed)
            {
                if (mission.CanClaimReward)
                {
                    sortedMissions.Add(mission);
                    m_hasRewardToClaim = true;
                }
            }
        }
        
        // Now add the unclaimed missions.
        for (int i = 0; i < missions.Count; ++i)
        {
            Mission mission = missions[i];

            if (mission.Definition.IsUsed)
            {
                if (!mission.CanClaimReward)
                {
                    sortedMissions.Add(mission);
                }
            }
        }
        
        
        // The populator copies this list and sorts it again with its own comparison, so the final
        // order comes from that sort.
        m_populator.SetList(sortedMissions);
        
        // The element count comes from the filtered list, so it matches the number of entries the
        // populator can fill.
        m_missionContainer.ElementCount = sortedMissions.Count;
        m_missionContainer.Repopulate();
        m_missionContainer.JumpToIndex(1);
    }

    public void Start()
    {
        if (m_hasRewardToClaim)
        {
            CTAAnalyticGenerator.SendMissionsCollectEvent(CTAAnalyticGenerator.CountType.Impression);
        }
    }
}
