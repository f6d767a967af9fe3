/*
 * Manages the nine attack slots that raiders fill in one defended room, three per range band.
 * AssignAttackerToSlot places a raider, and ShouldRaiderChangeSlot decides when to try again.
 * VacateSlot frees a slot, and FindFirstAttackerInRange picks a defender's target from the filled
 * slots. Slot positions become 0–1 fractions along the room between its start and end locators.
 * Raider.SlotRangeBand and SlotIndex mirror the slot a raider holds and are written when it is
 * assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DefendedRoom
{
	/// <summary>
	/// The search direction per band. For LongRanged, Descending means the search steps toward
	/// closer bands first.
	/// </summary>
	public static readonly Dictionary<Range, SlotSearchOrder> s_searchOrderLookup;
	static DefendedRoom()
	{
		s_searchOrderLookup = new Dictionary<Range, SlotSearchOrder>(3);
		s_searchOrderLookup[Range.Melee] = SlotSearchOrder.Ascending;
		s_searchOrderLookup[Range.Ranged] = SlotSearchOrder.Ascending;
		s_searchOrderLookup[Range.LongRanged] = SlotSearchOrder.Descending;
	}


	const int TOTAL_SLOTS = 9;
	public class AttackSlot
	{
		public Range Range;
		public Vector3 Position;
		public Raider Raider;
        public int SlotIndex;

        public AttackSlot(Range range, int index) { this.Range = range; SlotIndex = index; }
	}

	public enum SlotSearchOrder
	{
		Ascending,
		Descending,
	}


	/// <summary>
	/// Slots 0–2 are Melee, 3–5 Ranged and 6–8 LongRanged, and each SlotIndex counts from 0 within
	/// its band.
	/// </summary>
	AttackSlot[] m_slots = new AttackSlot[TOTAL_SLOTS];

	public DefendedRoom()
	{
		m_slots[0] = new AttackSlot(Range.Melee, 0);
		m_slots[1] = new AttackSlot(Range.Melee, 1);
		m_slots[2] = new AttackSlot(Range.Melee, 2);
		m_slots[3] = new AttackSlot(Range.Ranged, 0);
		m_slots[4] = new AttackSlot(Range.Ranged, 1);
		m_slots[5] = new AttackSlot(Range.Ranged, 2);
		m_slots[6] = new AttackSlot(Range.LongRanged, 0);
		m_slots[7] = new AttackSlot(Range.LongRanged, 1);
		m_slots[8] = new AttackSlot(Range.LongRanged, 2);
	}

	/// <summary>
	/// Returns true when the defender's own band is empty. It also returns true when the raider
	/// sits farther out than its attack range and some closer band has a free slot. A Melee raider
	/// in LongRanged checks Ranged first, then Melee.
	/// </summary>
	public bool ShouldRaiderChangeSlot(Defender defender, Raider raider)
	{
		Range defenderAttackRange = defender.Definition.AttackRange;

		// If no one is in the defender's range, the raider should move
		bool atleastOneRaiderInDefendersRange = IsAtleastOneRaiderInSpecificRange(defenderAttackRange);
		if (atleastOneRaiderInDefendersRange == false)
		{
			return true;
		}

		// If we are past our original slot check if a closer slot is free
		if (raider.SlotRangeBand > raider.Definition.AttackRange)
		{
			Range range = raider.SlotRangeBand;
			// Walks each closer band once, down to Melee, without wrapping.
			for (Range decrementedRange = range - 1; decrementedRange >= Range.Melee; decrementedRange = decrementedRange - 1)
			{
				bool slotInSpecificRangeEmpty = IsSlotEmptyInSpecificRange(decrementedRange);
				if (slotInSpecificRangeEmpty == true)
				{
					return true;
				}
			}
		}

		return false;
	}
	
    /// <summary>
    /// If the tower's current band is empty and closer than the attacker's band, that band is tried
    /// first. Otherwise the search starts at the attacker's band and cycles through all three.
    /// </summary>
    public bool AssignAttackerToSlot(Defender defender, Raider attacker)
    {
		// A raider that already holds a slot searches from its current band instead of its
		// definition's range.
		Range attackerAttackRange = (attacker.SlotIndex != -1) ? attacker.SlotRangeBand : attacker.Definition.AttackRange;
		bool slotFound = false;
			
		// Lets find out what range of attackers this tower hits first
		Range towerRangeBand = defender.GetCurrentAttackRangeBand();
			
		bool atleastOneRaiderInTowersRange = IsAtleastOneRaiderInSpecificRange(towerRangeBand);
		if (atleastOneRaiderInTowersRange == false)
		{
			if (towerRangeBand < attackerAttackRange)
			{
				// Try to assign the attacker to the same position as the tower
				slotFound = TryAssignRaiderInSpecificRange(attacker, towerRangeBand);
				if (slotFound == true)
				{
						return slotFound;
				}
			}
		}
			
		// Figure out search order
		SlotSearchOrder searchOrder = s_searchOrderLookup[attackerAttackRange];
			
		// The search stops when it returns to its start band. A Ranged attacker tries Ranged,
		// LongRanged, then Melee. A LongRanged attacker tries LongRanged, Ranged, then Melee. It
		// returns false when every slot is taken.
		Range searchRange = attackerAttackRange;
		// While there is possible slots that we should search in
		do
		{
			// Try to assign the attacker to an emtpy slot
			slotFound = TryAssignRaiderInSpecificRange(attacker, searchRange);
			if (slotFound == true)
			{
				return slotFound;
			}
				
			// Increment search slot
            if (searchOrder == SlotSearchOrder.Ascending)
			{
				searchRange = IncrementRange(searchRange);
			}
			else
			{
				searchRange = DecrementRange(searchRange);
			}
		}
		while (attackerAttackRange != searchRange);
			
		// No slots found
		return slotFound;
	}
	
	/// <summary>
	/// Clears only the first slot holding this exact reference. The raider's own SlotIndex and
	/// SlotRangeBand are left as they were.
	/// </summary>
	public void VacateSlot(Raider raider)
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (object.ReferenceEquals(m_slots[i].Raider, raider))
			{
				m_slots[i].Raider = null;
				break;
			}
		}
	}

	/// <summary>
	/// Scans slots in array order, Melee first, and skips bands beyond the defender's range. A
	/// raider that has reached its slot is taken at once. Otherwise a raider is taken once its
	/// RoomPosition reaches the position of slot 0 of the defender's band.
	/// </summary>
	public Raider FindFirstAttackerInRange(Defender defender)
	{
		Range defenderRange = defender.Definition.AttackRange;
		
		// Take steps for our room position to account for our range
		float targetPosition = DetermineAttackSlotRoomPosition(defender.RoomIndex, defenderRange, 0);

		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i].Raider == null || m_slots[i].Range > defenderRange)
			{
				continue;
			}

			if (m_slots[i].Raider.HasReachedAttackSlot == true)
			{
				return m_slots[i].Raider;
			}

			if (m_slots[i].Raider.RoomPosition >= targetPosition)
			{
				return m_slots[i].Raider;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns 0 for null, for an unassigned raider, or for a raider that holds no slot here.
	/// </summary>
	public float DetermineAttackSlotRoomPosition(Raider raider)
	{
		if (raider == null || raider.SlotIndex == -1)
		{
			return 0.0f;
		}
		
		AttackSlot attackSlot = FindRaidersAttackSlot(raider);
		
		if (attackSlot == null)
		{
			return 0.0f;
		}
		
		return DetermineAttackSlotRoomPosition(raider.RoomIndex, attackSlot.Range, attackSlot.SlotIndex);
	}

	public float DetermineAttackSlotRoomPosition(int roomIndex, Range desiredRange, int slotIndex)
	{
		if (slotIndex == -1)
		{
			return 0f;
		}
		// Fall back to the first room when the requested one is missing.
		RoomUI room = EnvironmentManager.Rooms.GetRoom(roomIndex) ?? EnvironmentManager.Rooms.GetRoom(0);
		RaidLocators locators = room.RaidLocators;
		
		float startPosition   = locators.StartLocator.localPosition.x;
		float endPosition     = locators.EndLocator.localPosition.x;
		Transform attackSlot  = locators.GetRaiderLocator(desiredRange, slotIndex);
		
		float localPosition = attackSlot.localPosition.x;

		// With start 0, end 10 and a slot at 4, the result is 0.4. The start and end locators must
		// differ, or the division gives no usable value.
		return (localPosition - startPosition) / (endPosition - startPosition);
	}
	
	/// <summary>
	/// Wraps past the last band back to Melee.
	/// </summary>
	private Range IncrementRange(Range range)
	{
		Range newRange = range + 1;
		if ((int)newRange >= 3)
		{
			newRange = Range.Melee;
		}
		return newRange;
	}
	
	/// <summary>
	/// Wraps below Melee to LongRanged.
	/// </summary>
	private Range DecrementRange(Range range)
	{
		Range newRange = range - 1;
		if ((int)newRange < 0)
		{
			newRange = Range.LongRanged;
		}
		return newRange;
	}
	
	/// <summary>
	/// Takes the lowest free slot in the band and copies its band and index onto the raider.
	/// </summary>
	private bool TryAssignRaiderInSpecificRange(Raider raider, Range range)
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i].Range == range && m_slots[i].Raider == null)
			{
				m_slots[i].Raider = raider;

				raider.SlotRangeBand = range;
				raider.SlotRangeBand = m_slots[i].Range;
				raider.SlotIndex     = m_slots[i].SlotIndex;

				return true;
			}
		}

		return false;
	}
	
	private bool IsSlotEmptyInSpecificRange(Range range)
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i].Range != range)
			{
				continue;
			}

			if (m_slots[i].Raider == null)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Checks all three slots of the band and does not stop early.
	/// </summary>
	private bool IsAtleastOneRaiderInSpecificRange(Range range)
	{
		bool atleastOneRaiderInRange = false;
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i].Range != range)
			{
				continue;
			}
			
			atleastOneRaiderInRange |= (m_slots[i].Raider != null);
		}

		return atleastOneRaiderInRange;
	}

	private AttackSlot FindRaidersAttackSlot(Raider raider)
	{
		if (raider == null)
		{
			return null;
		}

		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (object.ReferenceEquals(m_slots[i].Raider, raider))
			{
				return m_slots[i];
			}
		}
		
		return null;
	}
}
