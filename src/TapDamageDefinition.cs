/*
 * Base tap damage for one generator level, keyed by that generator level ID, which is also exposed
 * as GeneratorLevelID.
 */
using System;
using UnityEngine;

[Serializable]
public class TapDamageDefinition : DatabaseDefinition
{
	[SerializeField] private string m_generatorLevelID;
    [SerializeField] private int m_baseTapDamage;

    public override string ID
    {
        get { return m_generatorLevelID; }
    }

    public string GeneratorLevelID
    {
        get { return m_generatorLevelID; }
    }

	public int BaseTapDamage
	{
		get { return m_baseTapDamage; }
	}
}
