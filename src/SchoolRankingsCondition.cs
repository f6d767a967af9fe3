/*
 * Looks up the rank of the player's faction and passes only on an exact match with the configured
 * placement.
 */
using UnityEngine;

public class SchoolRankingsCondition : TutorialCondition
{
    int rankPlacement = -1;

    public SchoolRankingsCondition(int rankPlacement)
    {
        this.rankPlacement = rankPlacement;
    }

    public override bool IsConditionMet()
    {
        SchoolRankManager schoolRank = ManagerCollection.Get<SchoolRankManager>();
        FactionsManager factions = ManagerCollection.Get<FactionsManager>();

        // If either manager is missing, the result is false and no lookup is attempted.
        if (schoolRank != null && factions != null)
        {
            return schoolRank.GetFactionRank(factions.GetFaction()) == rankPlacement;
        }

        return false;
    }
}
