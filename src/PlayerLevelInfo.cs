/*
 * Pairs one player-level definition with the spell it grants and acts as that spell's caster. The
 * constructor builds the spell through SpellFactory, and the Activate, UpdateTime and Deactivate
 * methods forward to it. SaveProfile and LoadProfile keep the spell's state in key-value storage
 * under a key built from the definition and spell IDs.
 */
using MelriLor.Core.Storage;

public sealed class PlayerLevelInfo : NonCharacterCaster
{
	private ISpell m_spell;

	private PlayerLevelDefinition m_definition;

	private string m_spellProfileKey;

	public int RequiredLevel
	{
		get
		{
			return m_definition.PlayerLevel;
		}
	}

	public int NextLevelCost
	{
		get
		{
			return m_definition.NextLevelCost;
		}
	}

	public string SpellID
	{
		get
		{
			return m_definition.SpellID;
		}
	}

	public ISpell Spell
	{
		get
		{
			return m_spell;
		}
	}

	/// <summary>
	/// As the caster, this reports the definition's spell level rather than the player level.
	/// </summary>
	public override int Level
	{
		get
		{
			return m_definition.SpellLevel;
		}
	}

	public PlayerLevelInfo(PlayerLevelDefinition definition)
	{
		m_definition = definition;
		// Passes itself as the caster, so the spell sees the Level property above.
		m_spell = SpellFactory.CreateFromDefinitionID(this, definition.SpellID);
		// For example, definition 3 with spell ID 7 gives the key "PL-3_s7".
		m_spellProfileKey = string.Format("PL-{0}_s{1}", definition.ID, definition.SpellID);
	}

	public void Activate()
	{
		m_spell.OnTimer();
	}

	public void UpdateTime(double deltaTime)
	{
		m_spell.UpdateTime(deltaTime);
	}

	public void Deactivate()
	{
		m_spell.StopAllEffects();
	}

	public void SaveProfile()
	{
		if (m_spell.CanSaveProfile())
		{
			DictionaryValue dictionaryValue = KeyValueStorage.GrabDictionary(m_spellProfileKey);
			// Clearing first means entries the spell no longer writes do not linger. FinishBulk
			// must come last to close the bulk update.
			dictionaryValue.BulkClear();
			m_spell.SaveProfile(dictionaryValue);
			dictionaryValue.FinishBulk();
		}
	}

	public void LoadProfile()
	{
		DictionaryValue value;
		KeyValueStorage.TryGetKeyValue<DictionaryValue>(m_spellProfileKey, out value);
		m_spell.LoadProfile(value);
	}
}
