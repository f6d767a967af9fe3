/*
 * Serialized spell record keyed by m_spellId. It holds targeting, cast trigger, chance, cooldown,
 * stacking, chaining settings with per-level multipliers, and up to two effect ids. The read-only
 * properties expose a subset of these fields, and the remaining serialized fields have no getter
 * in this class.
 */
using System;
using UnityEngine;

[Serializable]
public class SpellDefinition : DatabaseDefinition {
    [SerializeField]
    string m_spellId;
    public override string ID
    {
        get { return m_spellId; }
    }

	[SerializeField] SpellTargetType m_targetType;
	[SerializeField] SpellTargetLocation m_targetLocation;
	[SerializeField] SpellTargeting m_target;
	[SerializeField] SpellCastTrigger m_trigger;
	[SerializeField] int m_triggerValue;

	[SerializeField] float m_chance;
	[SerializeField] float m_cooldownSeconds;
	[SerializeField] int m_stackingMax;

    [SerializeField]
    float m_chainingChance;
	[SerializeField] float m_chainDelaySeconds;
	[SerializeField] float m_chainingTargetsMin;
	[SerializeField] float m_chainingTargetsMax;
    [SerializeField] SpellTargetType m_chainingTargetType;
    [SerializeField] SpellTargetLocation m_chainingTargetLocation;
    [SerializeField] SpellTargeting m_chainingTarget;
    [SerializeField]
    bool m_chainingCanStack; 
	[SerializeField] float m_chainingChanceLevelMultiplier;
	[SerializeField] float m_chainingTargetsMinLevelMultiplier;
	[SerializeField] float m_chainingTargetsMaxLevelMultiplier;

	[SerializeField] string m_spellEffectId1;
	[SerializeField] string m_spellEffectId2;

	public SpellTargetLocation TargetLocation { get { return m_targetLocation; } }
	public SpellTargeting Targeting { get { return m_target; } }
	public SpellTargetType TargetType { get { return m_targetType; } }
    /// <summary>
    /// Returns the serialized trigger value, the same field that sits next to the cast trigger.
    /// </summary>
    public int MaxTargets { get { return m_triggerValue; } }
    public SpellCastTrigger CastTrigger { get { return m_trigger; } }
    /// <summary>
    /// Returns the raw serialized chance without any scaling.
    /// </summary>
    public float SuccessChance { get { return m_chance; } }
    public float CooldownSeconds { get { return m_cooldownSeconds; } }
    public int Stacking { get { return m_stackingMax; } }
    /// <summary>
    /// Returns the base chaining chance, without applying its level multiplier.
    /// </summary>
    public float ChanceToChain { get { return m_chainingChance; } }
    /// <summary>
    /// Effect1 and Effect2 return ids only. Resolving them to effect definitions happens elsewhere.
    /// </summary>
    public string Effect1 { get { return m_spellEffectId1; } }
    public string Effect2 { get { return m_spellEffectId2; } }
    

}
