/*
 * Cycles each raid definition through its ChestLoopIds, storing the current position in key-value
 * storage under a key built from the definition ID. Peek builds the chest at the stored position
 * without moving it. Take builds the same chest and then advances the stored position, wrapping at
 * the end. ResetAllChests rewinds every definition in a database to position zero.
 */
using MelriLor.Core.Storage;

public class RaidChests
{
    public RaidChests()
    {

    }
    public Chest PeekCurrentChest(Audit raid)
    {
        return GetCurrentChest(raid, false);
    }
    public Chest TakeCurrentChest(Audit raid)
    {
        return GetCurrentChest(raid, true);
    }
    private Chest GetCurrentChest(Audit raid, bool take)
    {
        Chest chest = null;

        // Without a definition, no chest is built and null is returned.
        if (raid.Definition != null)
        {
            string chestRewardKey = string.Format("RAID_CHEST-{0}", raid.Definition.ID);
            // A raid that was never stored starts at position 0.
            int chestIndex = (int)KeyValueStorage.GetValue(chestRewardKey, 0);

            // loop around at the end
            if (chestIndex >= raid.Definition.ChestLoopIds.Count)
            {
                // A stored index past the end, such as 3 with a three-entry list, falls back to
                // the first chest.
                chestIndex = 0;
            }

            ChestManager chestService = ManagerCollection.Get<ChestManager>();
            chest = chestService.MakeChest(raid.Definition.ChestLoopIds[chestIndex]);

            if (take)
            {
                // With three entries, index 2 becomes 3, wraps to 0 and is saved.
                chestIndex++;

                // loop around at the end
                if (chestIndex >= raid.Definition.ChestLoopIds.Count)
                {
                    chestIndex = 0;
                }

                KeyValueStorage.SetValue(chestRewardKey, chestIndex);
            }
        }

        return chest;
    }
    public void ResetAllChests(RaidDatabase database)
    {
        for(int i = 0; i < database.Count; ++i)
        {
            RaidDefinition raid = database[i];
            string chestRewardKey = string.Format("RAID_CHEST-{0}", raid.ID);
            int chestIndex = (int)KeyValueStorage.GetValue(chestRewardKey, 0);

            // Writes only when the stored index is not already zero.
            if(chestIndex != 0)
            {
                KeyValueStorage.SetValue(chestRewardKey, 0);
            }
        }
    }
}
