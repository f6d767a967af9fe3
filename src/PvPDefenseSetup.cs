/*
 * Defense setups for PvP that route every location index used to assign, find, read or write
 * defenders and traps through ValidateLocationIndex. The base mapping returns the index unchanged.
 * The local variant redirects all locations to the one stored in EnvironmentManager, first
 * gathering existing assignments there. The remote variant redirects to the location read from the
 * loaded UserState. A value of -1 passes through each mapping unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using AppServer;
using Clicker.Core;

public abstract class PvPDefenseSetup : DefenseSetup
{
	public PvPDefenseSetup(CharacterCollection characterCollection, TrapCollection trapCollection, int locationCount, int roomCount)
		: base(characterCollection, trapCollection, locationCount, roomCount)
	{
	}
    
    protected virtual int ValidateLocationIndex(int locationIndex)
    {
        return locationIndex;
    }

	public override void AssignCharacter(Defender defender, int locationIndex, int roomIndex)
	{
        locationIndex = ValidateLocationIndex(locationIndex);
		base.AssignCharacter(defender, locationIndex, roomIndex);
	}

	public override void AssignTrap(Trap trap, int locationIndex, int roomIndex)
	{
        locationIndex = ValidateLocationIndex(locationIndex);
		base.AssignTrap(trap, locationIndex, roomIndex);
	}

    protected override bool FindAssignment(string id, List<List<Assignment>> assignments, out int location, out int room)
    {
        bool success = base.FindAssignment(id, assignments, out location, out room);
        // The found location is mapped too, so callers see the redirected index rather than the
        // raw one.
        location = ValidateLocationIndex(location);
        return success;
    }

    protected override string GetAssignedID(List<List<Assignment>> assignments, int location, int room)
    {
        int validatedIndex = ValidateLocationIndex(location);
        // Only a location that maps to itself reports its assignment: with everything redirected
        // to location 2, location 0 reads as empty while location 2 returns its stored ID.
        if (location == validatedIndex)
        {
            return base.GetAssignedID(assignments, validatedIndex, room);
        }
        else
        {
            return string.Empty;
        }
    }

    protected override void SetAssignedID(List<List<Assignment>> assignments, int location, int room, string value)
    {
        base.SetAssignedID(assignments, ValidateLocationIndex(location), room, value);
    }
}

public class LocalPvPDefenseSetup : PvPDefenseSetup
{
    /// <summary>
    /// Last seen EnvironmentManager location; starting at -1 means the first call with a valid
    /// stored location runs the migration below.
    /// </summary>
    private int m_storedIndex = -1;

    public LocalPvPDefenseSetup(CharacterCollection characterCollection, TrapCollection trapCollection, int locationCount, int roomCount) : base(characterCollection, trapCollection, locationCount, roomCount)
	{
	}
    
    protected override int ValidateLocationIndex(int locationIndex)
    {
        int storedIndex = EnvironmentManager.PvPDefenseLocationIndex;
        // Whenever the stored location changes, every non-empty character and trap ID in other
        // locations is moved into the same room of the stored location and cleared at its source.
        if ( storedIndex != m_storedIndex)
        {
            m_storedIndex = storedIndex;
            
            for(int i = 0; i < m_locationCount; i++)
            {
                // do not transfer the environment at the stored setup location index
                if (i == EnvironmentManager.PvPDefenseLocationIndex)
                {
                    continue;
                }

                for (int j = 0; j < m_roomCount; j++)
                {
                    if (!string.IsNullOrEmpty(m_characterAssignmentsByLocation[i][j].ID))
                    {
                        // Existing IDs in the target room are overwritten: if locations 0 and 1
                        // both fill room 1 and the stored location is 2, room 1 of location 2 ends
                        // with location 1's ID.
                        m_characterAssignmentsByLocation[m_storedIndex][j].ID = m_characterAssignmentsByLocation[i][j].ID;
                        m_characterAssignmentsByLocation[i][j].ID = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(m_trapAssignmentsByLocation[i][j].ID))
                    {
                        m_trapAssignmentsByLocation[m_storedIndex][j].ID = m_trapAssignmentsByLocation[i][j].ID;
                        m_trapAssignmentsByLocation[i][j].ID = string.Empty;
                    }
                }
            }
        }

        // characters should not be loaded for the raid
        if (locationIndex == -1)
        {
            return -1;
        }
        // provide location that was last selected by the player
        else
        {
            return m_storedIndex;
        }
    }
}

public class RemotePvPDefenseSetup : PvPDefenseSetup
{
    /// <summary>
    /// Set from UserState.dloc when a remote dungeon loads; until then it is 0, so every index
    /// other than -1 maps to location 0.
    /// </summary>
    private int m_defenseLocationIndex;

	public RemotePvPDefenseSetup(CharacterCollection characterCollection, TrapCollection trapCollection, int locationCount, int roomCount)
		: base(characterCollection, trapCollection, locationCount, roomCount)
	{         
	}

    protected override int ValidateLocationIndex(int locationIndex)
    {
        // no location requested or none specified in the profile: keep the given index
        if (locationIndex == -1 || m_defenseLocationIndex == -1)
        {
            return locationIndex;
        }
        // the user exists and specified the location index correctly in their profile
        else
        {
            return m_defenseLocationIndex;
        }
    }

    public override bool LoadRemoteDungeon(UserState userState)
    {
        m_defenseLocationIndex = userState.dloc;
        return base.LoadRemoteDungeon(userState);
    }
}
