/*
 * Maps a mission definition's type to the mission subclass that tracks it, and falls back to the
 * plain Mission class for any other type.
 */
using UnityEngine;

public static class MissionFactory
{
    public static Mission CreateMission(MissionDefinition missionDefinition)
    {
        Mission 	mission = null;

        // For example, GoldPerSecond yields a GoldPerSecondMission, and a type without a case gets
        // a base Mission.
        switch(missionDefinition.MissionType)
        {
            case MissionDefinition.Type.TotalGoldMined:
                mission = new LifetimeGoldMission(missionDefinition);
                break;
                
            case MissionDefinition.Type.UpgradeLocation:
                mission = new UpgradeLocationRarityMission(missionDefinition);
                break;
                
            case MissionDefinition.Type.GoldPerSecond:
                mission = new GoldPerSecondMission(missionDefinition);
                break;
                
            default:
                mission = new Mission(missionDefinition);
                break;
        }

        return mission;
    }
}
