using System.Collections.Generic;
using UnityEngine;

public class MissionPopulator : ScrollRectContentPopulator
{
    private List<Mission> m_missions;

    public void SetList(List<Mission> missions)
    {
        // Sorts a copy, so the caller's list keeps its own order.
        m_missions = new List<Mission>(missions);

        // Claimable missions go first and completed, unclaimable ones go last. The sort is not
        // stable, so the relative order within a group is not guaranteed.
        m_missions.Sort((Mission a, Mission b) => 
        {
            if (a.IsCompleted && !b.IsCompleted && !a.CanClaimReward)
            {
                return 1;
            }

            if (!a.IsCompleted && b.IsCompleted && !b.CanClaimReward)
            {
                return -1;
            }

            if (a.CanClaimReward && !b.CanClaimReward)
            {
                return -1;
            }

            if (b.CanClaimReward && !a.CanClaimReward)
            {
                return 1;
            }

            return 0;
        });
        
    }

    public override void PopulateChild(GameObject child, int index)
    {
        // The index follows the sorted copy, not the list passed to SetList.
        child.GetComponent<MissionSelectItem>().Initialise(m_missions[index]);
    }
}
