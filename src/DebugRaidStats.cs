/*
 * Debug overlay that refreshes a text field every frame. It shows the attacker and defender power
 * of the own audit defense setup, the audit level offset, and the IDs of the current environment's
 * audit and its chest.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugRaidStats : MonoBehaviour
{
	[SerializeField]
	private Text m_text;

	private string m_currentRaidID;

	private string m_chestID;

	private Audit m_audit;

	private void Awake()
	{
		Refresh();
	}

	private void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		float powerAttacker = PowerLevel.CalculateForSetup( DefenseSetupType.OwnAuditDefense , Character.Side.Attack );
		float powerDefender = PowerLevel.CalculateForSetup( DefenseSetupType.OwnAuditDefense , Character.Side.Defense );

		int levelOffset = ManagerCollection.Get<AuditManager>().GetRaidLeveloffset();

		Audit raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment( EnvironmentManager.CurrentEnvironmentIndex ) as Audit;
		// The raid and chest IDs are looked up only when a different audit with a new definition
		// ID appears. Otherwise the last values stay on screen, even after the raid ends.
		if(raid != m_audit)
		{
			m_audit = raid;
			if( raid != null )
			{
				if( raid.Definition != null )
				{
					if( string.IsNullOrEmpty( m_currentRaidID ) ||
						m_currentRaidID != raid.Definition.ID )
					{
						m_currentRaidID = raid.Definition.ID;

						Chest chest = raid.GetCurrentChest();
						if( chest != null)
						{
							m_chestID = chest.Definition.ID;
						}
					}
				}
			}
			
		}

		m_text.SetText(	"Power: {0}\nDPower: {1}\nLvlOffset: {2}\nRaidID: {3}\nChestID: {4}" , powerAttacker , powerDefender , levelOffset , m_currentRaidID , m_chestID	);
	}
}
