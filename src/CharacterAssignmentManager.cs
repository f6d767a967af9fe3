/*
 * Keeps track of which room each player-side defender and trap was placed in, keyed by definition
 * ID, and stores those records as JSON strings under two storage keys. DefenseSetup raises
 * assignment events, and the handlers add, update or remove records from them, then queue a save.
 * When a currency generator is bought for the first time, any record that points at that
 * generator's location and room is replayed through DefenseSetup. Event handling is switched off
 * during the replay so that the replayed assignment does not rewrite the records. SetDefenseSetup
 * must be called before any events arrive, and Shutdown detaches both subscriptions.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

public class CharacterAssignmentManager : MonoBehaviour, IProfileDelegate, IInitialised
{
    #region Classes
    /// <summary>
    /// Marked serializable so that JsonUtility writes these public fields. For traps, CharacterID
    /// holds the trap's definition ID.
    /// </summary>
    [Serializable]
    public class Assignment
    {
        public string CharacterID;
        public int AssignedLocation;
        public int AssignedRoom;
    }
    #endregion
    private const string PROFILE_KEY = "dojo:cam";
    private const string TRAPS_PROFILE_KEY = "dojo:cam_t";

    /// <summary>
    /// While true, both assignment handlers return at once. OnGeneratorPurchased sets it around its
    /// own replay calls, and IgnoreEvents and ResumeEvents set it from outside.
    /// </summary>
    private bool m_ignoringEvents;
    private DefenseSetup m_defenseSetup;
    /// <summary>
    /// The handlers update an existing record before adding a new one, so these lists hold at most
    /// one entry per ID.
    /// </summary>
    private List<Assignment> m_assignments = new List<Assignment>();
    private List<Assignment> m_trapAssignments = new List<Assignment>();

    #region Implementation
    public void Initialise()
    {
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
        SetDefenseSetup(null);
    }

    /// <summary>
    /// Handlers are removed from the old setup before the new one is hooked, so the same handler is
    /// never attached twice. Passing null only detaches.
    /// </summary>
    public void SetDefenseSetup(DefenseSetup defenseSetup)
    {
        if (m_defenseSetup != null)
        {
            m_defenseSetup.OnDefenderAssigned -= OnDefenderAssigned;
            m_defenseSetup.OnTrapAssigned -= OnTrapAssigned;
        }

        m_defenseSetup = defenseSetup;

        if (m_defenseSetup != null)
        {
            m_defenseSetup.OnDefenderAssigned += OnDefenderAssigned;
            m_defenseSetup.OnTrapAssigned += OnTrapAssigned;
        }
    }

    public void IgnoreEvents()
    {
        m_ignoringEvents = true;
    }

    public void ResumeEvents()
    {
        m_ignoringEvents = false;
    }

    private void OnDefenderAssigned(Defender defender, int environmentIndex, int roomIndex)
    {
        // Enemy defenders, a null defender and placements made outside the player's own dungeon
        // are not recorded.
        if (m_ignoringEvents || defender == null || EnvironmentManager.IsInOwnDungeon == false || defender.Team == Teams.Enemy)
        {
            return;
        }

        // An unassigned defender drops its record. A save is queued only if a record was found and
        // removed.
        if (defender.IsAssigned() == false)
        {
            for (int i = 0; i < m_assignments.Count; i++)
            {
                if (m_assignments[i].CharacterID == defender.Definition.ID)
                {
                    m_assignments.RemoveAt(i);
                    Profile.Instance.QueueSave(this);
                    break;
                }
            }
        }
        else
        {
            // Moving an already recorded defender overwrites its location and room. Otherwise a
            // new record is appended.
            bool foundAssignment = false;
            for (int i = 0; i < m_assignments.Count; i++)
            {
                Assignment assignment = m_assignments[i];
                if (assignment.CharacterID == defender.Definition.ID)
                {
                    assignment.AssignedRoom = roomIndex;
                    assignment.AssignedLocation = environmentIndex;
                    foundAssignment = true;
                    break;
                }
            }

            if (foundAssignment == false)
            {
                Assignment assignment = new Assignment();
                assignment.CharacterID = defender.Definition.ID;
                assignment.AssignedLocation = environmentIndex;
                assignment.AssignedRoom = roomIndex;
                m_assignments.Add(assignment);
            }

            Profile.Instance.QueueSave(this);
        }
    }

    private void OnTrapAssigned(Trap trap, int environmentIndex, int roomIndex)
    {
        // Unlike the defender handler, this one does not check whether the player is in their own
        // dungeon.
        if (m_ignoringEvents || trap == null || trap.Team == Teams.Enemy)
        {
            return;
        }

        if (trap.IsAssigned() == false)
        {
            for (int i = 0; i < m_trapAssignments.Count; i++)
            {
                if (m_trapAssignments[i].CharacterID == trap.Definition.ID)
                {
                    m_trapAssignments.RemoveAt(i);
                    Profile.Instance.QueueSave(this);
                    break;
                }
            }
        }
        else
        {
            bool foundAssignment = false;
            for (int i = 0; i < m_trapAssignments.Count; i++)
            {
                Assignment assignment = m_trapAssignments[i];
                if (assignment.CharacterID == trap.Definition.ID)
                {
                    assignment.AssignedRoom = roomIndex;
                    assignment.AssignedLocation = environmentIndex;
                    foundAssignment = true;
                    break;
                }
            }

            if (foundAssignment == false)
            {
                Assignment assignment = new Assignment();
                assignment.CharacterID = trap.Definition.ID;
                assignment.AssignedLocation = environmentIndex;
                assignment.AssignedRoom = roomIndex;
                m_trapAssignments.Add(assignment);
            }

            Profile.Instance.QueueSave(this);
        }
    }

    private void OnGeneratorPurchased(CurrencyGenerator generator, int increase)
    {
        // The record replay only runs when the whole count came from this purchase. For example,
        // Count 1 with increase 1 proceeds, while Count 4 with increase 1 returns.
        if (generator.Count != increase) // Not the first purchase.
        {
            return;
        }

        for (int i = 0; i < m_assignments.Count; i++)
        {
            Assignment assignment = m_assignments[i];
            // Location is matched against the generator's list index and room against the
            // generator's own index.
            if (assignment.AssignedLocation == generator.List.Index &&
                assignment.AssignedRoom == generator.Index)
            {
                // The flag is set around the call so that the assignment event it raises does not
                // change m_assignments.
                m_ignoringEvents = true;
                m_defenseSetup.AssignCharacter(assignment.CharacterID, assignment.AssignedLocation, assignment.AssignedRoom);
                m_ignoringEvents = false;
                // Only the first matching defender is replayed. The trap loop below is checked
                // separately.
                break;
            }
        }

        for (int i = 0; i < m_trapAssignments.Count; i++)
        {
            Assignment assignment = m_trapAssignments[i];
            if (assignment.AssignedLocation == generator.List.Index &&
                assignment.AssignedRoom == generator.Index)
            {
                m_ignoringEvents = true;
                m_defenseSetup.AssignTrap(assignment.CharacterID, assignment.AssignedLocation, assignment.AssignedRoom);
                m_ignoringEvents = false;
                break;
            }
        }
    }

     public string Id
     {
         // The runtime type name serves as this profile delegate's identifier.
         get { return GetType().Name; }
     }

     public void SaveProfile()
     {
         ListValue list = KeyValueStorage.GrabList(PROFILE_KEY);
         // The stored list is cleared and refilled in list order between BulkClear and FinishBulk,
         // so each save fully replaces the earlier contents.
         list.BulkClear();
         for (int i = 0; i < m_assignments.Count; i++)
         {
             Assignment assignment = m_assignments[i];
             list.Add(JsonUtility.ToJson(assignment));
         }

         list.FinishBulk();

         ListValue trapList = KeyValueStorage.GrabList(TRAPS_PROFILE_KEY);
         trapList.BulkClear();
         for (int i = 0; i < m_trapAssignments.Count; i++)
         {
             Assignment assignment = m_trapAssignments[i];
             trapList.Add(JsonUtility.ToJson(assignment));
         }

         trapList.FinishBulk();
     }

     public void LoadProfile()
     {
         ListValue list;
         // If a key is missing, that in-memory list is left as it is rather than cleared.
         if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out list))
         {
             m_assignments.Clear();
             for (int i = 0; i < list.Count; i++)
             {
                 // Each stored entry is turned back into text and parsed as one Assignment.
                 string json = list[i].ToString();
                 Assignment assignment = JsonUtility.FromJson<Assignment>(json);
                 m_assignments.Add(assignment);
             }
         }

         if (KeyValueStorage.TryGetKeyValue(TRAPS_PROFILE_KEY, out list))
         {
             m_trapAssignments.Clear();
             for (int i = 0; i < list.Count; i++)
             {
                 string json = list[i].ToString();
                 Assignment assignment = JsonUtility.FromJson<Assignment>(json);
                 m_trapAssignments.Add(assignment);
             }
         }
     }

     public void PostLoadProfile()
     {
     }
     #endregion
}
