/*
 * Counts per-session gameplay activity: defenders purchased, defenders assigned in the player's
 * own defense setup, normal couriers spawned and courier presents tapped. Initialise subscribes to
 * the manager and session-tracking events and Shutdown removes the same handlers. The two calls
 * must pair up to avoid duplicate counting or leftover handlers. Each session start resets all
 * four counters to zero.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Analytics;

public class SessionStats : SingletonInstance<SessionStats>, IInitialised
{
	private int m_monstersGained = 0;
	public int MonstersGained { get { return m_monstersGained; } }
	
	private int m_monstersAssigned = 0;
	public int MonstersAssigned { get { return m_monstersAssigned; } }
	
	private int m_courierSpawnCount = 0;
	public int CouriersSpawned { get { return m_courierSpawnCount; } }

	private int m_couriersTappedCount = 0;
	public int CouriersTapped { get { return m_couriersTappedCount; } }

	public void Initialise()
	{
		ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += OnDefenderGained;
		ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned += OnDefenderAssigned;
		ManagerCollection.Get<PresentManager>().OnCourierAdded += OnNormalCourierSpawned;
		ManagerCollection.Get<PresentManager>().OnCourierTapped += OnCourierTapped;

		Singleton<SessionTracking>.Instance.OnSessionStart += OnSessionStart;
		Singleton<SessionTracking>.Instance.OnSessionEnd += OnSessionEnd;
	}

	public void Shutdown()
	{
		ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= OnDefenderGained;
		ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned -= OnDefenderAssigned;
		ManagerCollection.Get<PresentManager>().OnCourierAdded -= OnNormalCourierSpawned;
		ManagerCollection.Get<PresentManager>().OnCourierTapped -= OnCourierTapped;

		Singleton<SessionTracking>.Instance.OnSessionStart -= OnSessionStart;
		Singleton<SessionTracking>.Instance.OnSessionEnd -= OnSessionEnd;
	}

	public void OnSessionStart()
	{
		m_monstersGained = 0;
		m_monstersAssigned = 0;
		m_courierSpawnCount = 0;
		m_couriersTappedCount = 0;
	}
	
	public void OnSessionEnd()
	{
	}

	public void OnDefenderGained( Defender d, int amount )
	{
		// Counts purchase events, not defenders: amount is ignored, so buying five at once adds
		// one.
		m_monstersGained++;
	}
	
	public void OnDefenderAssigned( Defender d, int environmentIndex, int roomIndex )
	{
		// Uses the defender's own indices rather than the handler's arguments; a negative index on
		// either keeps the assignment uncounted, as does any other setup type.
		if ( ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnAuditDefense && d.EnvironmentIndex >= 0 && d.RoomIndex >= 0 )
		{
			m_monstersAssigned++;
		}
	}

	public void OnNormalCourierSpawned()
	{
		m_courierSpawnCount++;
	}

	public void OnCourierTapped( BasePresent present )
	{
		// IsInstanceOfType also matches subclasses of CourierPresent; other present types are not
		// counted.
		if ( typeof(CourierPresent).IsInstanceOfType( present ) )
		{
			m_couriersTappedCount++;
		}
	}
}
