/*
 * Mirrors a trap's state on a UI panel: SetTrap stores the trap and refreshes at once, and Update
 * refreshes every frame while one is set. The busy and assigned markers and the darkenator follow
 * the trap's flags; the room label shows translated location and room names whenever the trap's
 * room index is not -1. Unassigned references are skipped.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class TrapStatus: MonoBehaviour
{
	[SerializeField]
	private GameObject m_busyStatus;
	[SerializeField]
	private GameObject m_assignedStatus;
	[SerializeField]
	private GameObject m_darkenator;
	[SerializeField]
	private Text m_roomLocation;

	private Trap m_trap;

	public void SetTrap(Trap trap)
	{
		m_trap = trap;
		UpdateTrapStatus();
	}

	public void Update()
	{
		if(m_trap != null)
		{
			UpdateTrapStatus();
		}
	}

	public void UpdateTrapStatus()
	{
		if(m_trap == null)
		{
			return;
		}

		if(m_assignedStatus != null)
		{
			m_assignedStatus.SetActive(m_trap.IsAssigned());
		}

		if(m_busyStatus != null)
		{
			m_busyStatus.SetActive(m_trap.IsBusy());
		}

		if(m_darkenator != null)
		{
			m_darkenator.SetActive(m_trap.IsAssigned());
		}

		if(m_roomLocation != null)
		{
			// Unlike MonsterStatus, which checks IsAssigned, the label here depends only on the
			// room index being set.
			if(m_trap.RoomIndex != -1)
			{
				string location = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(m_trap.EnvironmentIndex));
				string room = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(m_trap.EnvironmentIndex, m_trap.RoomIndex));

				m_roomLocation.gameObject.SetActive(true);
				m_roomLocation.SetLocalisedTextParams (location, room);
			}
			else
			{
				m_roomLocation.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Only the room label is hidden; the markers keep their state and the stored trap stays, so
	/// the next Update shows the label again.
	/// </summary>
	public void SetEmpty()
	{
		if(m_roomLocation != null)
		{
			m_roomLocation.gameObject.Hide();
		}
	}
}
