/*
 * Tracks ongoing spell effects by numeric id and sums their levelled values into tap damage,
 * health, dungeon-dollar, wheel and raid-key multipliers. Each effect is held in a dictionary for
 * lookup and in an id list for iteration. RemoveOngoingEffect drops the dictionary entry at once
 * but defers cleanup to the next Update, which tells the defense, raid and visuals managers to
 * clear the id and then takes the id off the active list. Until then the id stays in the active
 * list while GetOngoingEffect returns null, so the queries skip it through their null checks.
 * Adding or removing an effect with a global health bonus makes every defender recalculate its max
 * health.
 */
using System.Collections.Generic;
using UnityEngine;
using AppServer;

/// This manager is used for when there is a long active effect on a character. 
public class CharacterEffectManager : MonoBehaviour
{
    /// <summary>
    /// Id-to-effect map; an entry leaves here as soon as the effect is removed.
    /// </summary>
    private Dictionary<ulong, OngoingEffect> m_ongoingEffects = new Dictionary<ulong, OngoingEffect>();
    /// <summary>
    /// Ids iterated by every query; removed ids stay here until the next Update.
    /// </summary>
    private List<ulong> m_activeEffects = new List<ulong>();
    /// <summary>
    /// Starts at 1, and TakeNextOngoingEffectId hands out 1, 2, 3 and so on.
    /// </summary>
    private ulong m_nextOngoingEffectId = 1;
    /// <summary>
    /// Effects removed since the last Update, kept so cleanup can still read their ids and
    /// definitions.
    /// </summary>
    private List<OngoingEffect> m_removedEffects = new List<OngoingEffect>();

    private void Update()
    {
        // Count taken once before the loop; the list is cleared after every entry has been
        // processed.
        int removalCount = m_removedEffects.Count;

		if (removalCount > 0)
		{
			// cleanup the explicitly removed effects
            for (int i = 0; i < removalCount; i++)
            {
                var effect = m_removedEffects[i];
                var effectId = effect.Id;
                ManagerCollection.Get<DefenseSetupManager>().ClearOngoingEffect(effectId);
                ManagerCollection.Get<RaidManager>().ClearOngoingEffect(effectId);

                ManagerCollection.Get<SpellVisualsManager>().End(effectId);
                m_activeEffects.Remove(effectId);

                // The removed effect object is still readable here, so its health bonus can be
                // checked after it has left the dictionary.
                if (IsGlobalHealthBonus(effect))
                {
                    RecalculateCharacterHealth();
                }
            }
			
			m_removedEffects.Clear();
        }
	}			


    public ulong TakeNextOngoingEffectId()
    {
        return m_nextOngoingEffectId++;
    }

    public void AddOngoingEffect(OngoingEffect ongoingEffect)
    {
        // Dictionary.Add throws on a repeated id, so each effect needs a fresh id from
        // TakeNextOngoingEffectId.
        m_ongoingEffects.Add(ongoingEffect.Id, ongoingEffect);
        m_activeEffects.Add(ongoingEffect.Id);

        if (IsGlobalHealthBonus(ongoingEffect))
        {
            RecalculateCharacterHealth();
        }
    }

	/// <summary>
	/// True only for Global, PlayersDungeon or EnemyDungeon effects whose levelled
	/// BaseHealthMultiplier passes SpellHelper.IsValidMultiplier.
	/// </summary>
	private bool IsGlobalHealthBonus(OngoingEffect effect)
	{
		var type = effect.SpellDefinition.TargetLocation;
		if (type == SpellTargetLocation.Global || type == SpellTargetLocation.PlayersDungeon || type == SpellTargetLocation.EnemyDungeon)
		{
			float healthBonus = effect.LevelledMultiply(effect.Definition.BaseHealthMultiplier);
			if (SpellHelper.IsValidMultiplier(healthBonus))
			{
				return true;
			}
		}
		return false;
	}

	private void RecalculateCharacterHealth()
	{
		List<Defender> defenders = ManagerCollection.Get<CharacterManager>().Defenders;
		for (int i = 0; i < defenders.Count; ++i)
		{
			defenders[i].RecalculateMaxHealth();
		}
	}


    /// <summary>
    /// Cleanup is deferred to Update; queries already ignore the effect because its lookup now
    /// returns null.
    /// </summary>
    public void RemoveOngoingEffect(OngoingEffect ongoingEffect)
    {
        m_ongoingEffects.Remove(ongoingEffect.Id);
        m_removedEffects.Add(ongoingEffect);
    }
    
    /// <summary>
    /// Yields null for an unknown or already removed id, because TryGetValue leaves the out value
    /// at its default.
    /// </summary>
    public OngoingEffect GetOngoingEffect(ulong id)
    {
        OngoingEffect effect;
        m_ongoingEffects.TryGetValue(id, out effect);
        return effect;
    }

    /// <summary>
    /// Unlike GlobalTapDamageMultiplier, effects cast by an Artifact are skipped here, so an
    /// artifact-only tap bonus can raise the multiplier while this still returns false. isDefense
    /// selects PlayersDungeon, otherwise EnemyDungeon.
    /// </summary>
    public bool HasGlobalTapDamageMultiplier(bool isDefense)
    {
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                SpellTargetLocation type = effect.SpellDefinition.TargetLocation;
                SpellTargetLocation playerType = isDefense ? SpellTargetLocation.PlayersDungeon : SpellTargetLocation.EnemyDungeon;
                bool isArtifact = effect.Caster as Artifact != null;
                if (isArtifact)
                {
                    continue;
                }

                if (type == SpellTargetLocation.Global || type == playerType)
                {
                    float tapMultiplier = effect.LevelledMultiply(effect.Definition.TapDamageMultiplier);
                    if (SpellHelper.IsValidMultiplier(tapMultiplier))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Bonuses add onto a base of 1: two matching effects worth 0.5 and 0.25 give 1.75.
    /// </summary>
    public float GlobalTapDamageMultiplier(bool isDefense)
    {
        float multiplier = 1.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                SpellTargetLocation type = effect.SpellDefinition.TargetLocation;
                SpellTargetLocation playerType = isDefense ? SpellTargetLocation.PlayersDungeon : SpellTargetLocation.EnemyDungeon;
                
                if (type == SpellTargetLocation.Global || type == playerType)
                {
                    float tapMultiplier = effect.LevelledMultiply(effect.Definition.TapDamageMultiplier);
                    if (SpellHelper.IsValidMultiplier(tapMultiplier))
                    {
                        multiplier += tapMultiplier;
                    }
                }
            }
        }
        return multiplier;
    }

    /// <summary>
    /// Matches only Room effects whose caster sits in the given environment and room, adding their
    /// tap bonuses onto 1.
    /// </summary>
    public float RoomTapDamageMultiplier(int environmentIndex, int roomIndex)
    {
        float multiplier = 1.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                SpellTargetLocation type = effect.SpellDefinition.TargetLocation;
                if (type == SpellTargetLocation.Room && effect.Caster.EnvironmentIndex == environmentIndex && effect.Caster.RoomIndex == roomIndex)
                {
                    float tapMultiplier = effect.LevelledMultiply(effect.Definition.TapDamageMultiplier);
                    if (SpellHelper.IsValidMultiplier(tapMultiplier))
                    {
                        multiplier += tapMultiplier;
                    }
                }
            }
        }

        return multiplier;
    }

    /// <summary>
    /// Starts from 0 because it returns a bonus, not a multiplier, and counts only effects cast by
    /// the same team as forUnit.
    /// </summary>
    public float GlobalHealthMultiplierBonus(bool isDefense, ISpellCaster forUnit)
    {
        float multiplier = 0.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
				if (forUnit.Team != effect.Caster.Team)
				{
					continue;
				}

                SpellTargetLocation type = effect.SpellDefinition.TargetLocation;
                SpellTargetLocation playerType = isDefense ? SpellTargetLocation.PlayersDungeon : SpellTargetLocation.EnemyDungeon;
                if (type == SpellTargetLocation.Global || type == playerType)
                {
                    float healthMultiplier = effect.LevelledMultiply(effect.Definition.BaseHealthMultiplier);
                    if (SpellHelper.IsValidMultiplier(healthMultiplier))
                    {
                        multiplier += healthMultiplier;
                    }
                }
            }
        }

        return multiplier;
    }

	/// <summary>
	/// Matches effects aimed at PvP or PvE, depending on the flag, or at all characters; only
	/// positive values are added to a base of 0.
	/// </summary>
	public float GlobalDungeonDollarsAddOn(bool pvp)
	{
		var targetType = pvp ? SpellTargetType.PVP : SpellTargetType.PVE;
        float multiplier = 0.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
				var type = effect.SpellDefinition.TargetType;
				if (type == targetType || type == SpellTargetType.AllCharacters)
				{
					float dungeonDollarsMultiplier = effect.LevelledMultiply(effect.Definition.DungeonDollarBonusIncrease);
					if (dungeonDollarsMultiplier > 0)
					{
						multiplier += dungeonDollarsMultiplier;
					}
				}
            }
        }
        return multiplier;
	}
	
	/// <summary>
	/// Uses no target filter: every active effect with a positive levelled prestige multiplier adds
	/// onto 1.
	/// </summary>
	public float GlobalDungeonDollarsPrestigeMultiplier()
	{
        float multiplier = 1.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                {
					float prestigeMultiplier = effect.LevelledMultiply(effect.Definition.DungeonDollarPrestigeMultiplier);
					if (prestigeMultiplier > 0)
					{
						multiplier += prestigeMultiplier;
					}
				}
            }
        }
        return multiplier;
	}
	
	/// <summary>
	/// Same summing as the prestige multiplier, using the definition's WheelMultiplier.
	/// </summary>
	public float GlobalWheelMultiplier()
	{
        float multiplier = 1.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                {
					float wheelMultiplier = effect.LevelledMultiply(effect.Definition.WheelMultiplier);
					if (wheelMultiplier > 0)
					{
						multiplier += wheelMultiplier;
					}
				}
            }
        }
        return multiplier;
	}

    /// <summary>
    /// Same summing, using BonusRaidKeyMultiplier; with no active effects it returns 1.
    /// </summary>
    public float GlobalBonusRaidKeyMultiplier()
    {
        float multiplier = 1.0f;
        for (int i = 0; i < m_activeEffects.Count; i++)
        {
            var effect = GetOngoingEffect(m_activeEffects[i]);
            if (effect != null)
            {
                {
                    float raidKeyMultiplier = effect.LevelledMultiply(effect.Definition.BonusRaidKeyMultiplier);
                    if (raidKeyMultiplier > 0)
                    {
                        multiplier += raidKeyMultiplier;
                    }
                }
            }
        }
        return multiplier;
    }
}
