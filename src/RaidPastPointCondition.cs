/*
 * Passes while the raid in one environment is Raiding and either has reached a later room or has a
 * living raider at or past a position in the target room.
 */
using UnityEngine;

public class RaidPastPointCondition : TutorialCondition
{
    int m_environmentIndex = -1;

    int m_roomIndex = -1;
    float m_roomLocation;

    public RaidPastPointCondition(int environmentIndex, int roomIndex, float roomPosition)
    {
        m_environmentIndex = environmentIndex;
        m_roomIndex = roomIndex;
        m_roomLocation = roomPosition;
    }

    public override bool IsConditionMet()
    {
        Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(m_environmentIndex);

        if (raid.CurrentState == Raid.State.Raiding)
        {
            // Any later room counts at once; with target room 2 and room 3 reached, it passes
            // without checking positions.
            if (raid.RoomIndexReached > m_roomIndex)
            {
                return true;
            }
            else if (raid.RoomIndexReached == m_roomIndex)
            {
                RaidingParty party = raid.RaidingParty;
                // Only alive raiders standing in the target room count: with threshold 0.5, one
                // raider at 0.6 passes even if the others lag behind.
                for (int i = 0; i < party.AliveRaiders.Count; i++)
                {
                    Raider raider = party.AliveRaiders[i];
                    if (raider.RoomIndex == m_roomIndex &&
                        raider.RoomPosition >= m_roomLocation)
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }
}
