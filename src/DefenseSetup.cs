/*
 * Keeps a location-by-room grid of defender slots and a matching grid of trap slots. Each slot
 * holds the string ID of whatever is placed there, and IDs are resolved through the character and
 * trap collections given at construction. Assign and unassign calls edit the grids, tell the
 * placed objects to refresh their location cache and raise the assignment events. Bulk paths such
 * as UnassignAll, profile loading and remote-dungeon loading rewrite the grids with fewer or no
 * per-slot events. The grids are persisted to a profile as flat JSON lists and exported as server
 * Monster and Trap records, while spell-target lists and power levels are derived from them on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppServer;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Subclasses can override AssignCharacter, AssignTrap, the FindAssignment query path,
/// GetAssignedID, SetAssignedID, CalculatePowerLevelForLocation and LoadRemoteDungeon.
/// </summary>
public class DefenseSetup
{
    // Unity's JsonUtility refuses to clone arrays of arrays
    // so we need these wrapper classes
    [Serializable]
    public class Assignment
    {
        /// <summary>
        /// Holds the placed object's string ID. It is null from construction until first set and an
        /// empty string after any clear, so readers test it with IsNullOrEmpty.
        /// </summary>
        public string ID;
        /// <summary>
        /// Records the slot's own coordinates, which are set at construction and carried through
        /// the JSON round trip, but every lookup in this class goes by list position instead.
        /// </summary>
        public int    LocationIndex;
        public int    RoomIndex;

        public Assignment(int locationIndex, int roomIndex)
        {
            LocationIndex = locationIndex;
            RoomIndex     = roomIndex;
        }
    }

    protected int m_locationCount;
    protected int m_roomCount;

    /// <summary>
    /// Only gates UpdateTime; assignment and query methods work whether or not the setup is active.
    /// </summary>
    bool m_active;

    /// <summary>
    /// The outer list is indexed by location and the inner list by room. The constructor fully
    /// populates both grids, and most loops here rely on those sizes by iterating to
    /// m_locationCount and m_roomCount.
    /// </summary>
    protected List<List<Assignment>> m_characterAssignmentsByLocation;
    protected List<List<Assignment>> m_trapAssignmentsByLocation;

    protected CharacterCollection m_characterCollection;
    protected TrapCollection      m_trapCollection;
    protected ArtifactManager     m_artifactCollection;

    /// <summary>
    /// Reused result lists for the spell-target getters. Callers receive these same instances, so a
    /// returned list changes on the next call to its getter and is emptied by UnassignAll or a
    /// profile load.
    /// </summary>
    private List<ISpellTarget> m_assignedCharactersCache = new List<ISpellTarget>();
    private List<ISpellTarget> m_assignedTrapsCache      = new List<ISpellTarget>();

    /// <summary>
    /// Raised for both assignment and unassignment with the object and the slot's location and
    /// room, so listeners must query the grid to tell which happened. Initialized to empty lambdas
    /// so they can be invoked without a null check.
    /// </summary>
    public Action<Defender, int, int> OnDefenderAssigned = (A_0, A_1, A_2) => {};
    public Action<Trap, int, int>     OnTrapAssigned     = (A_0, A_1, A_2) => {};
    /// <summary>
    /// Raised once per changed slot by the single-item methods, but only once overall by
    /// UnassignAll.
    /// </summary>
    public Action                           AssignmentChanged = () => {};

    public DefenseSetup(CharacterCollection characterCollection, TrapCollection trapCollection, int locationCount, int roomCount)
    {
        m_characterCollection = characterCollection;
        m_trapCollection      = trapCollection;
        m_locationCount       = locationCount;
        m_roomCount           = roomCount;

        // set setup as active
        m_active = true;

        // The grids are built last because CreateAssignmentsCollections sizes them from the counts
        // stored above.
        CreateAssignmentsCollections(ref m_characterAssignmentsByLocation);
        CreateAssignmentsCollections(ref m_trapAssignmentsByLocation);
    }

    public List<List<Assignment>> CharacterAssignmentsByLocation
    {
        get { return m_characterAssignmentsByLocation; }
    }

    public List<List<Assignment>> TrapAssignmentsByLocation
    {
        get { return m_trapAssignmentsByLocation; }
    }

    public List<Defender> Defenders
    {
        get { return m_characterCollection.Defenders; }
    }

    public List<Trap> Traps
    {
        get { return m_trapCollection.Traps; }
    }

    public int LocationCount
    {
        get { return m_locationCount; }
    }

    public int RoomCount
    {
        get { return m_roomCount; }
    }

    public bool Active
    {
        get { return m_active; }
        set { m_active = value; }
    }

    /// <summary>
    /// Replaces the referenced list with a new grid of m_locationCount lists, each holding
    /// m_roomCount slots with null IDs. For example, 2 locations and 3 rooms give slots (0,0)
    /// through (1,2), and a count of zero yields an empty outer or inner list.
    /// </summary>
    protected void CreateAssignmentsCollections(ref List<List<Assignment>> assignments)
    {
        assignments = new List<List<Assignment>>(m_locationCount);

        for (int i = 0; i < m_locationCount; ++i)
        {
            List<Assignment> roomAssignments = new List<Assignment>(m_roomCount);

            for (int j = 0; j < m_roomCount; ++j)
            {
                roomAssignments.Add(new Assignment(i, j));
            }

            assignments.Add(roomAssignments);
        }
    }

    public List<ISpellTarget> GetCharacterSpellTargets()
    {
        UpdateCache(m_assignedCharactersCache, m_characterAssignmentsByLocation, m_characterCollection.GetDefenderByStringId);

        return m_assignedCharactersCache;
    }

    public List<ISpellTarget> GetTrapSpellTargets()
    {
        UpdateCache(m_assignedTrapsCache, m_trapAssignmentsByLocation, m_trapCollection.GetTrapByStringId);

        return m_assignedTrapsCache;
    }

    /// <summary>
    /// Rebuilds the cache by scanning the grid in location-then-room order, skipping empty slots
    /// and IDs the collection cannot resolve. The list order therefore follows slot order, and an
    /// ID present in two slots appears twice.
    /// </summary>
    private void UpdateCache(List<ISpellTarget> cache, List<List<Assignment>> assignments, Func<string, ISpellTarget> getTarget)
    {
        cache.Clear();

        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                string assignmentID = assignments[i][j].ID;

                if (!String.IsNullOrEmpty(assignmentID))
                {
                    var target = getTarget(assignmentID);
                    if (target != null)
                    {
                        cache.Add(target);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the slot already holds this defender. Otherwise it first clears every slot
    /// the defender occupies, so it ends up in at most one slot. It then clears whoever occupied
    /// the target slot, which is a no-op for an empty slot, and finally writes the ID and notifies
    /// the defender and listeners. Out-of-range indexes throw from the list indexer before anything
    /// changes.
    /// </summary>
    public virtual void AssignCharacter(Defender defender, int locationIndex, int roomIndex)
    {
        if (defender == null)
        {
            return;
        }

        bool asignmentChanged = m_characterAssignmentsByLocation[locationIndex][roomIndex].ID != defender.Id;

        if (asignmentChanged)
        {
            UnassignCharacter(defender.Id);

            Assignment assignmentToOverwrite = m_characterAssignmentsByLocation[locationIndex][roomIndex];
            // Evicts the slot's current occupant through the ID overload, which also removes it
            // from any other slots and raises its unassignment events before the new defender's
            // assignment event.
            UnassignCharacter(assignmentToOverwrite.ID);

            assignmentToOverwrite.ID = defender.Id;
            defender.DirtyLocationCache();
            defender.OnAssigned();

            OnDefenderAssigned(defender, locationIndex, roomIndex);

            AssignmentChanged();
        }
    }

    /// <summary>
    /// Resolves the ID through the character collection. An empty ID returns early, and an
    /// unresolved one is dropped by the null check in the Defender overload.
    /// </summary>
    public void AssignCharacter(string id, int locationIndex, int roomIndex)
    {
        if (String.IsNullOrEmpty(id))
        {
            return;
        }

        var defender = m_characterCollection.GetDefenderByStringId(id);

        AssignCharacter(defender, locationIndex, roomIndex);
    }

    /// <summary>
    /// Loops until no slot holds the character's ID, clearing one slot per pass and raising both
    /// events for each, so a character found in two slots is notified twice.
    /// </summary>
    public void UnassignCharacter(Defender character)
    {
        if (character == null)
        {
            return;
        }

        int characterLocationIndex;
        int characterRoomIndex;
        
        while ( FindActualCharacterAssignment(character.Id, out characterLocationIndex, out characterRoomIndex) )
        {
            m_characterAssignmentsByLocation[characterLocationIndex][characterRoomIndex].ID = string.Empty;

            character.DirtyLocationCache();

            character.OnUnassigned();

            OnDefenderAssigned(character, characterLocationIndex, characterRoomIndex);

            AssignmentChanged();
        }
    }

    /// <summary>
    /// Runs the same loop as the Defender overload, but looks the defender up by ID on each pass.
    /// When the ID cannot be resolved, the slot is still cleared but no notification or event is
    /// raised. The empty-ID guard matters because FindActualAssignment would otherwise match the
    /// first slot cleared to an empty string.
    /// </summary>
    public void UnassignCharacter(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        int characterLocationIndex;
        int characterRoomIndex;


        while ( FindActualCharacterAssignment(id, out characterLocationIndex, out characterRoomIndex) )
        {
            m_characterAssignmentsByLocation[characterLocationIndex][characterRoomIndex].ID = string.Empty;

            var defender = m_characterCollection.GetDefenderByStringId(id);
            if (defender != null)
            {
                defender.DirtyLocationCache();

                defender.OnUnassigned();

                OnDefenderAssigned(defender, characterLocationIndex, characterRoomIndex);

                AssignmentChanged();
            }
        }
    }

    /// <summary>
    /// Clears exactly the given slot without scanning for other copies of the ID. The slot is
    /// emptied even if its ID does not resolve, in which case nothing is raised.
    /// </summary>
    public void UnassignCharacter(int locationIndex, int roomIndex)
    {
        string id = m_characterAssignmentsByLocation[locationIndex][roomIndex].ID;

        m_characterAssignmentsByLocation[locationIndex][roomIndex].ID = string.Empty;

        var defender = m_characterCollection.GetDefenderByStringId(id);
        if (defender != null)
        {
            defender.DirtyLocationCache();

            defender.OnUnassigned();

            OnDefenderAssigned(defender, locationIndex, roomIndex);

            AssignmentChanged();
        }
    }

    /// <summary>
    /// Unlike AssignCharacter, it has no early exit when the trap already sits in this slot. It
    /// unassigns the trap, clearing this slot too, so the second unassign sees an empty ID and does
    /// nothing, and then places the trap again. As a result the trap's effects are stopped and
    /// events fire for both the removal and the placement.
    /// </summary>
    public virtual void AssignTrap(Trap trap, int locationIndex, int roomIndex)
    {
        if (trap == null)
        {
            return;
        }

        UnassignTrap(trap.Id);

        Assignment assignmentToOverwrite = m_trapAssignmentsByLocation[locationIndex][roomIndex];
        UnassignTrap(assignmentToOverwrite.ID);

        assignmentToOverwrite.ID = trap.Id;
        m_trapAssignmentsByLocation[locationIndex][roomIndex] = assignmentToOverwrite;

        trap.OnAssigned();
        trap.DirtyLocationCache();
        trap.RecastPassive();

        OnTrapAssigned(trap, locationIndex, roomIndex);

        AssignmentChanged();
    }

    /// <summary>
    /// Resolves the ID through the trap collection. An empty ID returns early, and an unresolved
    /// one is dropped by the null check in the Trap overload.
    /// </summary>
    public void AssignTrap(string id, int locationIndex, int roomIndex)
    {
        if (String.IsNullOrEmpty(id))
        {
            return;
        }

        var trap = m_trapCollection.GetTrapByStringId(id);

        AssignTrap(trap, locationIndex, roomIndex);
    }

    /// <summary>
    /// Like the character version, loops until the ID is gone from every slot. Traps additionally
    /// have all effects stopped before OnUnassigned, and an unresolved ID clears the slot without
    /// any notification.
    /// </summary>
    public void UnassignTrap(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        int trapLocationIndex;
        int trapRoomIndex;

        while ( FindActualTrapAssignment(id, out trapLocationIndex, out trapRoomIndex) )
        {
            m_trapAssignmentsByLocation[trapLocationIndex][trapRoomIndex].ID = string.Empty;

            var trap = m_trapCollection.GetTrapByStringId(id);
            if (trap != null)
            {
                trap.DirtyLocationCache();

                trap.StopAllEffects();

                trap.OnUnassigned();

                OnTrapAssigned(trap, trapLocationIndex, trapRoomIndex);

                AssignmentChanged();
            }
        }
    }


    /// <summary>
    /// Empties both grids and both caches, handling defenders before traps. Each cleared slot whose
    /// ID resolves gets its per-object notifications, and AssignmentChanged is raised once at the
    /// end even when nothing was assigned.
    /// </summary>
    public void UnassignAll()
    {
        m_assignedCharactersCache.Clear();
        m_assignedTrapsCache.Clear();

        // clear all assignments
        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                string id = m_characterAssignmentsByLocation[i][j].ID;

                // The ID is read before the slot is cleared so the object can still be looked up
                // and notified afterwards.
                m_characterAssignmentsByLocation[i][j].ID = string.Empty;

                if (!string.IsNullOrEmpty(id))
                {
                    // As in the trap loop, an assigned ID missing from the collection is
                    // cleared without notification.
                    var defender = m_characterCollection.GetDefenderByStringId(id);
                    if (defender != null)
                    {
                        defender.DirtyLocationCache();

                        defender.OnUnassigned();

                        OnDefenderAssigned(defender, i, j);
                    }
                }
            }
        }

        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                string id = m_trapAssignmentsByLocation[i][j].ID;

                m_trapAssignmentsByLocation[i][j].ID = string.Empty;

                if (!string.IsNullOrEmpty(id))
                {
                    var trap = m_trapCollection.GetTrapByStringId(id);
                    if (trap != null)
                    {
                        trap.DirtyLocationCache();

                        trap.StopAllEffects();

                        trap.OnUnassigned();

                        OnTrapAssigned(trap, i, j);
                    }
                }
            }
        }

        AssignmentChanged();
    }

    /// <summary>
    /// Changes no grid in either setup. For every slot assigned in previous, it resolves the object
    /// through previous's collections, dirties its location cache, stops its effects and raises
    /// this setup's event twice: once for the slot coordinates and once for the coordinates the
    /// object itself reports. Both passes iterate this setup's counts, and previous is read through
    /// GetAssigned...ID, which returns empty for out-of-range slots rather than throwing.
    /// </summary>
    public void ChangeFrom(DefenseSetup previous)
    {
        // find the defenders in the previous setup that are assigned and apply them to the equivalent places in the new setup
        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                // retrieve defender from previous setup
                string previousCharacterId = previous.GetAssignedCharacterID(i, j);
                if (!string.IsNullOrEmpty(previousCharacterId))
                {
                    Defender defender = previous.m_characterCollection.GetDefenderByStringId(previousCharacterId);
                    if (defender != null)
                    {
                        defender.DirtyLocationCache();

                        // prevents attack mode model from being changed
                        defender.StopAllEffects();

                        // apply it to the current setup
                        OnDefenderAssigned(defender, i, j); // dirty localization
                        int environmentIndex = defender.EnvironmentIndex;
                        int roomIndex        = defender.RoomIndex;
                        OnDefenderAssigned(defender, environmentIndex, roomIndex); // dirty localization
                    }
                }
            }
        }

        // find the traps in the previous setup that are assigned and apply them to the equivalent places in the new setup
        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                // retrieve trap from previous setup
                string previousTrapId = previous.GetAssignedTrapID(i, j);
                if (!string.IsNullOrEmpty(previousTrapId))
                {
                    Trap trap = previous.m_trapCollection.GetTrapByStringId(previousTrapId);
                    if (trap != null)
                    {
                        trap.DirtyLocationCache();

                        trap.StopAllEffects();

                        // apply it to the current setup
                        OnTrapAssigned(trap, i, j); // dirty localitzation
                        int environmentIndex = trap.EnvironmentIndex;
                        int roomIndex        = trap.RoomIndex;
                        OnTrapAssigned(trap, environmentIndex, roomIndex); // dirty localization
                    }
                }
            }
        }

    }

    /// <summary>
    /// Sets every slot in one grid to an empty string with no notifications, and empties both
    /// spell-target caches whichever grid is passed.
    /// </summary>
    private void ClearAssignments(List<List<Assignment>> assignments)
    {
        m_assignedCharactersCache.Clear();
        m_assignedTrapsCache.Clear();

        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                assignments[i][j].ID = string.Empty;
            }
        }
    }

    /// <summary>
    /// Clears both grids silently. LoadFromProfile relies on this so that slots absent from the
    /// saved list end up empty rather than keeping earlier IDs.
    /// </summary>
    private void ClearAllAssignments()
    {
        ClearAssignments(m_characterAssignmentsByLocation);
        ClearAssignments(m_trapAssignmentsByLocation);
    }

    /// <summary>
    /// Searches for character.Definition.ID through the overridable FindAssignment path; a null
    /// character returns false.
    /// </summary>
    public bool IsCharacterAssigned(Character character)
    {
        return character != null && IsCharacterAssigned(character.Definition.ID);
    }

    /// <summary>
    /// Has no guard against empty input: an empty ID returns true if any slot has been cleared to
    /// an empty string, and a null ID returns true if any slot has never been set.
    /// </summary>
    public bool IsCharacterAssigned(string id)
    {
        int loc, room;
        return FindCharacterAssignment(id, out loc, out room);
    }

    public bool IsTrapAssigned(Trap trap)
    {
        return trap != null && IsTrapAssigned(trap.Definition.ID);
    }

    public bool IsTrapAssigned(string id)
    {
        int loc, room;
        return FindTrapAssignment(id, out loc, out room);
    }

    public bool FindCharacterAssignment(string id, out int location, out int room)
    {
        return FindAssignment(id, m_characterAssignmentsByLocation, out location, out room);
    }

    public bool FindTrapAssignment(string id, out int location, out int room)
    {
        return FindAssignment(id, m_trapAssignmentsByLocation, out location, out room);
    }

    /// <summary>
    /// The unassign loops use this non-virtual path so they always scan the real grid, even if a
    /// subclass overrides FindAssignment.
    /// </summary>
    protected bool FindActualCharacterAssignment(string id, out int location, out int room)
    {
        return FindActualAssignment(id, m_characterAssignmentsByLocation, out location, out room);
    }

    public bool FindActualTrapAssignment(string id, out int location, out int room)
    {
        return FindActualAssignment(id, m_trapAssignmentsByLocation, out location, out room);
    }

    /// <summary>
    /// Extension point for the public Find and IsAssigned queries; by default it is the plain grid
    /// scan.
    /// </summary>
    protected virtual bool FindAssignment(string id, List<List<Assignment>> assignments, out int location, out int room)
    {
        return this.FindActualAssignment(id, assignments, out location, out room);
    }

    /// <summary>
    /// Returns the first match in location-then-room order, comparing with string equality so null
    /// and empty are distinct; with no match, both outputs are -1. For example, with 3 rooms and
    /// the ID at location 1 room 2, it checks five earlier slots and then returns true with (1,2).
    /// </summary>
    private bool FindActualAssignment(string id, List<List<Assignment>> assignments, out int location, out int room)
    {
        for (int i = 0; i < m_locationCount; i++)
        {
            for (int j = 0; j < m_roomCount; j++)
            {
                var currentID = assignments[i][j].ID;

                if (currentID == id)
                {
                    location = i;
                    room     = j;

                    return true;
                }
            }
        }

        location = -1;
        room     = -1;

        return false;
    }

    /// <summary>
    /// Returns null for empty, out-of-range or unresolved slots.
    /// </summary>
    public Defender GetAssignedCharacter(int location, int room)
    {
        string id = GetAssignedCharacterID(location, room);

        return string.IsNullOrEmpty(id) ? null : m_characterCollection.GetDefenderByStringId(id);
    }

    public string GetAssignedCharacterID(int location, int room)
    {
        return GetAssignedID(m_characterAssignmentsByLocation, location, room);
    }

    public Trap GetAssignedTrap(int location, int room)
    {
        string id = GetAssignedTrapID(location, room);

        return string.IsNullOrEmpty(id) ? null : m_trapCollection.GetTrapByStringId(id);
    }

    public string GetAssignedTrapID(int location, int room)
    {
        return GetAssignedID(m_trapAssignmentsByLocation, location, room);
    }

    /// <summary>
    /// Negative indexes and indexes past the grid give an empty string instead of throwing. An
    /// in-range slot returns its ID as is, which is null for a slot never assigned.
    /// </summary>
    protected virtual string GetAssignedID(List<List<Assignment>> assignments, int location, int room)
    {
        if (location <= -1 || room <= -1)
        {
            return string.Empty;
        }

        if (location < assignments.Count && room < assignments[location].Count)
        {
            var id = assignments[location][room].ID;

            return id;
        }

        return string.Empty;
    }

    /// <summary>
    /// Writes directly, with no bounds check, cache update or events. Out-of-range indexes throw
    /// ArgumentOutOfRangeException from the List indexer.
    /// </summary>
    protected virtual void SetAssignedID(List<List<Assignment>> assignments, int location, int room, string id)
    {
        assignments[location][room].ID = id;
    }

    public int CharactersCount()
    {
        return AssignmentsCount(m_characterAssignmentsByLocation);
    }

    public int TrapsCount()
    {
        return AssignmentsCount(m_trapAssignmentsByLocation);
    }

    /// <summary>
    /// Counts non-empty slots using the lists' own sizes, so an ID placed in two slots counts twice
    /// and unresolved IDs still count.
    /// </summary>
    protected int AssignmentsCount(List<List<Assignment>> assignments)
    {
        int count = 0;

        for (int i = 0; i < assignments.Count; ++i)
        {
            for (int j = 0; j < assignments[i].Count; ++j)
            {
                if (!string.IsNullOrEmpty(assignments[i][j].ID))
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Sums DeterminePowerLevel over the location's resolved defenders, evaluated for the given
    /// side, plus its traps. Unresolved IDs are logged and add nothing; for example, defenders
    /// worth 10 and 15 plus a trap worth 5 give 30. The location index must be in range or the
    /// outer indexer throws.
    /// </summary>
    public virtual float CalculatePowerLevelForLocation(int locationIndex, Character.Side side)
    {
        float powerLevel = 0f;

        for (int roomIndex = 0; roomIndex < m_characterAssignmentsByLocation[locationIndex].Count; ++roomIndex)
        {
            // add monster power level
            if (!string.IsNullOrEmpty(m_characterAssignmentsByLocation[locationIndex][roomIndex].ID))
            {
                var assignment = m_characterAssignmentsByLocation[locationIndex][roomIndex];
                var defender   = m_characterCollection.GetDefenderByStringId(assignment.ID);

                if (defender != null)
                {
                    powerLevel += defender.DeterminePowerLevel(side);
                }
                else
                {
                    DKCLog.Error("Missing defender " + assignment.ID + ", in loc: " + locationIndex + " rm: " + roomIndex);
                }
            }
        }

        for (int roomIndex = 0; roomIndex < m_trapAssignmentsByLocation[locationIndex].Count; ++roomIndex)
        {
            // add trap power level
            if (!string.IsNullOrEmpty(m_trapAssignmentsByLocation[locationIndex][roomIndex].ID))
            {
                var       assignment = m_trapAssignmentsByLocation[locationIndex][roomIndex];
                var trap = m_trapCollection.GetTrapByStringId(assignment.ID);

                if (trap != null)
                {
                    powerLevel += trap.DeterminePowerLevel();
                }
                else
                {
                    DKCLog.Error("Missing trap " + assignment.ID + ", in loc: " + locationIndex + " rm: " + roomIndex);
                }
            }
        }

        return powerLevel;
    }

    /// <summary>
    /// Computes the same sum as CalculatePowerLevelForLocation over every location, walking the
    /// lists' own sizes rather than the stored counts.
    /// </summary>
    public float CalculatePowerLevel(Character.Side side)
    {
        float powerLevel = 0f;

        for (int locationIndex = 0; locationIndex < m_characterAssignmentsByLocation.Count; ++locationIndex)
        {
            for (int roomIndex = 0; roomIndex < m_characterAssignmentsByLocation[locationIndex].Count; ++roomIndex)
            {
                // add monster power level
                if (!string.IsNullOrEmpty(m_characterAssignmentsByLocation[locationIndex][roomIndex].ID))
                {
                    var assignment = m_characterAssignmentsByLocation[locationIndex][roomIndex];
                    var defender   = m_characterCollection.GetDefenderByStringId(assignment.ID);

                    if (defender != null)
                    {
                        powerLevel += defender.DeterminePowerLevel(side);
                    }
                    else
                    {
                        DKCLog.Error("Missing defender " + assignment.ID + ", in loc: " + locationIndex + " rm: " + roomIndex);
                    }
                }
            }
        }

        for (int locationIndex = 0; locationIndex < m_trapAssignmentsByLocation.Count; ++locationIndex)
        {
            for (int roomIndex = 0; roomIndex < m_trapAssignmentsByLocation[locationIndex].Count; ++roomIndex)
            {
                // add trap power level
                if (!string.IsNullOrEmpty(m_trapAssignmentsByLocation[locationIndex][roomIndex].ID))
                {
                    var assignment = m_trapAssignmentsByLocation[locationIndex][roomIndex];
                    var trap = m_trapCollection.GetTrapByStringId(assignment.ID);

                    if (trap != null)
                    {
                        powerLevel += trap.DeterminePowerLevel();
                    }
                    else
                    {
                        DKCLog.Error("Missing trap " + assignment.ID + ", in loc: " + locationIndex + " rm: " + roomIndex);
                    }
                }
            }
        }

        return powerLevel;
    }

    /// <summary>
    /// Rewrites the whole list in one bulk operation: all character slots first, then all trap
    /// slots, each as one JSON string.
    /// </summary>
    public void SaveIntoProfile(ListValue profileData)
    {
        if (profileData == null)
        {
            return;
        }

        profileData.BulkClear();

        SaveAssignments(profileData, m_characterAssignmentsByLocation);
        SaveAssignments(profileData, m_trapAssignmentsByLocation);

        profileData.FinishBulk();
    }

    /// <summary>
    /// Writes in row-major order, location outer and room inner, so the entry for a slot sits at
    /// location * m_roomCount + room within its section. LoadAssignments depends on this layout.
    /// </summary>
    private void SaveAssignments(ListValue profileData, List<List<Assignment>> assignments)
    {
        for (int locationIndex = 0; locationIndex < m_locationCount; ++locationIndex)
        {
            for (int roomIndex = 0; roomIndex < m_roomCount; ++roomIndex)
            {
                var assignment = assignments[locationIndex][roomIndex];
                var serializedAssignment = JsonUtility.ToJson(assignment);

                profileData.BulkAdd(serializedAssignment);
            }
        }
    }

    public void LoadFromProfile(ListValue profileData)
    {
        if (profileData == null)
        {
            return;
        }

        this.ClearAllAssignments();

        LoadAssignments(profileData, 0, m_characterAssignmentsByLocation);
        // Trap entries start after the character section, which holds m_locationCount *
        // m_roomCount entries. With 3 locations and 4 rooms, the character at location 1 room 2 is
        // entry 6 and the trap in the same slot is entry 18.
        LoadAssignments(profileData, m_locationCount * m_roomCount, m_trapAssignmentsByLocation);
    }

    /// <summary>
    /// Replaces each slot's Assignment object with the deserialized one rather than copying its ID,
    /// so references held to old slot objects no longer track the grid. Entries past the end of the
    /// list are skipped, leaving those slots as they were. No events are raised and no objects are
    /// notified.
    /// </summary>
    protected void LoadAssignments(ListValue profileData, int itemOffset, List<List<Assignment>> assignments)
    {
        if (profileData == null || profileData.Count == 0)
        {
            return;
        }

        for (int locationIndex = 0; locationIndex < m_locationCount; ++locationIndex)
        {
            for (int roomIndex = 0; roomIndex < m_roomCount; ++roomIndex)
            {
                int itemIndex = itemOffset + locationIndex * m_roomCount + roomIndex;

                if (profileData.Count > itemIndex)
                {
                    var serializedAssignment = profileData[itemIndex].ToString();
                    var assignment           = JsonUtility.FromJson<Assignment>(serializedAssignment);

                    assignments[locationIndex][roomIndex] = assignment;
                }
            }
        }
    }

    public void PostLoadProfile()
    {
    }

    /// <summary>
    /// Clears the setup with UnassignAll, which notifies the currently placed objects, then has the
    /// character collection load from userState before writing each monster's ID into its slot with
    /// SetAssignedID. Traps are processed only when the trap list is present. Slots are written
    /// without events, and the method returns true whenever it completes.
    /// </summary>
    public virtual bool LoadRemoteDungeon(UserState userState)
    {
        bool success = true;

        // clear all assignments
        // just for being sure that there weren't any previous assignment
        UnassignAll();

        m_characterCollection.LoadRemoteDungeon(userState);

        for (int i = 0; i < userState.mon.Count; i++)
        {
            var info = userState.mon[i];
            var loc  = info.loc;
            var rm   = info.rm;
            var id   = info.id;

            SetAssignedID(m_characterAssignmentsByLocation, loc, rm, id);
        }

        if (userState.tra != null)
        {
            m_trapCollection.LoadRemoteDungeon(userState);

            for (int i = 0; i < userState.tra.Count; i++)
            {
                var info = userState.tra[i];
                var loc  = info.loc;
                var rm   = info.rm;
                var id   = info.id;

                SetAssignedID(m_trapAssignmentsByLocation, loc, rm, id);
            }
        }

        return success;
    }

    /// <summary>
    /// UnassignAll raises unassignment events for everything currently placed.
    /// </summary>
    public void UnloadRemoteDungeon()
    {
        // clear all assignments
        UnassignAll();
    }

    /// <summary>
    /// Reused output lists for the user-state export. The list handed out through result is this
    /// same instance and is cleared on the next call.
    /// </summary>
    List<Monster> m_userStateCharacters;
    List<AppServer.Trap> m_userStateTraps;
    /// <summary>
    /// Emits one Monster per non-empty character slot, holding its level and room index. The
    /// location is always PvPDefenseLocationIndex whatever grid location the slot is in; for
    /// example, a defender at location 2 room 1 is written with loc set to that constant and rm set
    /// to 1.
    /// </summary>
    public void SaveCharactersForUserState(out List<Monster> result)
    {
        if (m_userStateCharacters == null)
        {
            m_userStateCharacters = new List<Monster>(8);
        }

        result = m_userStateCharacters;

        m_userStateCharacters.Clear();

        int locationIndex = EnvironmentManager.PvPDefenseLocationIndex;
        for (int i = 0; i < m_characterAssignmentsByLocation.Count; ++i)
        {
            for (int j = 0; j < m_characterAssignmentsByLocation[i].Count; ++j)
            {
                var assignment = m_characterAssignmentsByLocation[i][j];
                string id      = assignment.ID;

                if (!string.IsNullOrEmpty(id))
                {
                    Defender defender = m_characterCollection.GetDefenderByStringId(id);

                    var attribute = new Monster();

                    attribute.id = id;
                    attribute.lvl = defender.Level;
                    attribute.loc = locationIndex;
                    attribute.rm  = j;

                    m_userStateCharacters.Add(attribute);
                }
            }
        }
    }

    /// <summary>
    /// Trap counterpart of SaveCharactersForUserState, with the same list reuse and location rule.
    /// </summary>
    public void SaveTrapsForUserState(out List<AppServer.Trap> result)
    {
        if (m_userStateTraps == null)
        {
            m_userStateTraps = new List<AppServer.Trap>(8);
        }

        result = m_userStateTraps;

        m_userStateTraps.Clear();

        int locationIndex = EnvironmentManager.PvPDefenseLocationIndex;
        for (int i = 0; i < m_trapAssignmentsByLocation.Count; ++i)
        {
            for (int j = 0; j < m_trapAssignmentsByLocation[i].Count; ++j)
            {
                var assignment = m_trapAssignmentsByLocation[i][j];
                string id      = assignment.ID;

                if (!string.IsNullOrEmpty(id))
                {
                    Trap trap = m_trapCollection.GetTrapByStringId(id);

                    var attribute = new AppServer.Trap();

                    attribute.id  = id;
                    attribute.lvl = trap.Level;
                    attribute.loc = locationIndex;
                    attribute.rm  = j;

                    m_userStateTraps.Add(attribute);
                }
            }
        }
    }

    /// <summary>
    /// Delegates to the character collection only; the trap collection is not called.
    /// </summary>
    public void ClearOngoingEffect(ulong effectId)
    {
        m_characterCollection.ClearOngoingEffect(effectId);
    }

    /// <summary>
    /// The raid check runs before the active flag, and each collection is null-checked separately,
    /// so one missing collection still lets the other update.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        // if we are raiding, ignore updates, the Raid testcase
        // will be updating traps and defenders using other routines
        if (RaidManager.RaidShouldPause())
        {
            return;
        }

        // do not update if not active
        if (!m_active)
        {
            return;
        }

        if (m_characterCollection != null)
        {
            m_characterCollection.UpdateTime(deltaTime);
        }

        if (m_trapCollection != null)
        {
            m_trapCollection.UpdateTime(deltaTime);
        }
    }

    public void AddTime(double deltaTime)
    {
    }
}
