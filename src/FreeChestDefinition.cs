using System;

using UnityEngine;

/// <summary>
/// Defines the database value of for a chest
/// </summary>
[Serializable]
public class FreeChestDefinition : DatabaseDefinition
{
	#region Variables
	/// <summary>
	/// Serialized value returned as ID, so it is the key this entry is found by in the database.
	/// </summary>
	[SerializeField]
	private string m_chestId;

	/// <summary>
	/// Relative weight for picking this chest; its meaning depends on the code that sums the
	/// weightings.
	/// </summary>
	[SerializeField]
	private float m_weighting;
	#endregion

	#region Properties
	/// <summary>
	/// Gets the id.
	/// </summary>
	public override string ID { get { return m_chestId; } }

	/// <summary>
	/// Gets the weighting.
	/// </summary>
	public float Weighting { get { return m_weighting; } }
	#endregion
}
