/*
 * Shows a defender's state on a UI panel by switching status objects and a room label on or off.
 * SetDefender stores the defender and refreshes at once, and Update refreshes again every frame
 * while one is set, so the panel follows changes without further calls. Every serialized reference
 * is optional and is skipped when unassigned. SetEmpty hides the dead, busy and assigned markers
 * and the room label but keeps the stored defender, so the next Update brings them back.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class MonsterStatus: MonoBehaviour
{
	[SerializeField]
	private GameObject m_deadStatus;
	[SerializeField]
	private GameObject m_busyStatus;
	[SerializeField]
	private GameObject m_assignedStatus;
	[SerializeField]
	private GameObject m_darkenator;
	[SerializeField]
	private Text m_roomLocation;

	private Defender m_defender;

	public void SetDefender(Defender defender)
	{
		m_defender = defender;
		UpdateMonsterStatus();
	}

	public void Update()
	{
		if(m_defender != null)
		{
			UpdateMonsterStatus();
		}
	}

	public void UpdateMonsterStatus()
	{
		if(m_defender == null)
		{
			return;
		}

		if(m_roomLocation != null)
		{
			if(m_defender.IsAssigned())
			{
				// The environment and room indices are turned into translated names, which fill
				// the label's localised text as parameters.
				string location = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(m_defender.EnvironmentIndex));
				string room = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(m_defender.EnvironmentIndex, m_defender.RoomIndex));
				m_roomLocation.SetLocalisedTextParams (location, room);
				m_roomLocation.gameObject.SetActive(true);
			}
			else
			{
				m_roomLocation.gameObject.SetActive(false);
			}
		}

		if(m_assignedStatus != null)
		{
			m_assignedStatus.SetActive(m_defender.IsAssigned());
		}

		if(m_busyStatus != null)
		{
			m_busyStatus.SetActive(m_defender.IsBusy());
		}

		if(m_deadStatus != null)
		{
			// The dead marker is the inverse of IsAlive, unlike the other markers, which follow
			// their flag directly.
			m_deadStatus.SetActive(!m_defender.IsAlive());
		}

		if(m_darkenator != null)
		{
			m_darkenator.SetActive(m_defender.IsAssigned());
		}
	}

	/// <summary>
	/// Activates only the object equal to status among the three markers; passing null turns all of
	/// them off, and the darkenator is never touched.
	/// </summary>
	private void ShowStatus(GameObject status)
	{
		if(m_deadStatus != null)
		{
			m_deadStatus.SetActive(status == m_deadStatus);
		}

		if(m_busyStatus != null)
		{
			m_busyStatus.SetActive(status == m_busyStatus);
		}

		if (m_assignedStatus != null)
		{
			m_assignedStatus.SetActive(status == m_assignedStatus);
		}
	}

	public void SetEmpty()
	{
		ShowStatus(null);

		if(m_roomLocation != null)
		{
			m_roomLocation.gameObject.Hide();
		}
	}
}
