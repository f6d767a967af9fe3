using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit with health, a level, an attack and two spells (active and passive). Defenders, raiders
/// and projectiles share this base; subclasses decide the team, when attacks happen and how damage
/// is dealt.
/// </summary>
public abstract class Character : IAnimatedUnit
{
	/// <summary>
	/// Which side of a fight a power level is worked out for.
	/// </summary>
	public enum Side
	{
		Attack,
		Defense
	}

	/// <summary>
	/// The dungeon whose global bonuses count when stats are worked out. Attack is the player's
	/// dungeon under attack, Enemy a dungeon being raided, Current whichever is shown, Any no
	/// particular one, and None leaves global bonuses out. TrapInfo casts 1 and 3, so Attack
	/// must stay 1 and Any 3.
	/// </summary>
	public enum DungeonOfInterest
	{
		None = 0,
		Attack = 1,
		Enemy = 2,
		Any = 3,
		Current = 4
	}

	/// <summary>
	/// A shot queued by the attack, spawned by the raid that owns the attacker.
	/// </summary>
	public class ProjectileSpawn
	{
		public Character Target;

		public ProjectileSpawn(Character target)
		{
			Target = target;
		}
	}

	public Action Attack;
	public Action DealDamageTarget;
	public Action HealthChanged;
	public Action<DamageInfo> Healed;
	public Action Killed;

	public event Action<DamageInfo> Hurt;

	protected CharacterManager m_manager;
	protected CharacterDefinition m_definition;
	protected CharacterLevelDefinition m_levelDefinition;
	protected int m_level;
	protected int m_environmentIndex;
	protected int m_roomIndex;
	protected float m_roomPosition;
	protected float m_targetPosition;
	protected bool m_isAttacking;
	protected ISpell m_activeSpell;
	protected ISpell m_passiveSpell;

	private int m_health;
	private int m_maxHealth;
	private int m_hitsTaken;
	private float m_dmgMultiplier = 1f;
	private HashSet<ulong> m_ongoingEffects = new HashSet<ulong>();
	private List<ulong> m_ongoingMultiplierEffects = new List<ulong>();
	private Queue<ProjectileSpawn> m_projectileQueue = new Queue<ProjectileSpawn>();

	public Character(CharacterManager manager, CharacterDefinition definition, int level)
	{
		m_manager = manager;
		m_definition = definition;
		// Level is at least 1, the first row of the level table.
		m_level = Mathf.Max(1, level);
		m_levelDefinition = m_manager.CharacterLevelDatabase.GetDataForLevel(m_level);
		m_environmentIndex = -1;
		m_roomIndex = -1;

		m_activeSpell = SpellFactory.CreateFromDefinitionID(this, m_definition.SpellID);
		m_passiveSpell = SpellFactory.CreateFromDefinitionID(this, m_definition.PassiveID);

		RecalculateMaxHealth();
		m_health = m_maxHealth;
	}

	#region Properties

	public CharacterDefinition Definition
	{
		get { return m_definition; }
	}

	public abstract Teams Team { get; }

	public virtual int Level
	{
		get { return m_level; }
	}

	public Faction FactionAffiliation
	{
		get { return m_definition.FactionAffiliation; }
	}

	public ISpell ActiveSpell
	{
		get { return m_activeSpell; }
	}

	public ISpell PassiveSpell
	{
		get { return m_passiveSpell; }
	}

	/// <summary>
	/// Setting health raises HealthChanged; it is not clamped here.
	/// </summary>
	public int Health
	{
		get { return m_health; }
		protected set
		{
			m_health = value;
			if (HealthChanged != null)
			{
				HealthChanged();
			}
		}
	}

	public int MaxHealth
	{
		get { return m_maxHealth; }
	}

	/// <summary>
	/// Health over max health, 0 when max health is 0.
	/// </summary>
	public float HealthRatio
	{
		get { return m_maxHealth > 0 ? (float)m_health / m_maxHealth : 0f; }
	}

	/// <summary>
	/// Number of hits that did damage since the character was made.
	/// </summary>
	public int HitsTaken
	{
		get { return m_hitsTaken; }
	}

	public virtual int EnvironmentIndex
	{
		get { return m_environmentIndex; }
	}

	public virtual int RoomIndex
	{
		get { return m_roomIndex; }
	}

	public float RoomPosition
	{
		get { return m_roomPosition; }
	}

	#endregion

	#region Health

	public bool IsAlive()
	{
		return m_health > 0;
	}

	public virtual bool IsTargetable()
	{
		return IsAlive();
	}

	/// <summary>
	/// Faction advantage of the damage's faction over this one scales the amount first. Returns
	/// true when this hit killed the character; a dead character takes no damage.
	/// </summary>
	public virtual bool Damage(DamageInfo damageInfo)
	{
		if (!IsAlive())
		{
			return false;
		}

		int amount = ManagerCollection.Get<FactionsManager>().ComputeRpsDamage(damageInfo.FactionAffiliation, FactionAffiliation, damageInfo.Amount);
		DamageInfo dealt = new DamageInfo(amount, damageInfo.Type, damageInfo.FactionAffiliation);

		m_hitsTaken++;
		Health = Mathf.Max(0, m_health - amount);

		if (Hurt != null)
		{
			Hurt(dealt);
		}

		m_activeSpell.WhenDamageReceived();
		m_passiveSpell.WhenDamageReceived();

		if (!IsAlive())
		{
			OnKilled();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Dead characters are not healed; health stops at max health.
	/// </summary>
	public virtual void Heal(DamageInfo damageInfo)
	{
		if (!IsAlive())
		{
			return;
		}

		Health = Mathf.Min(m_maxHealth, m_health + damageInfo.Amount);

		if (Healed != null)
		{
			Healed(damageInfo);
		}

		m_activeSpell.WhenHealed();
		m_passiveSpell.WhenHealed();
	}

	public void Kill()
	{
		if (IsAlive())
		{
			Health = 0;
			OnKilled();
		}
	}

	/// <summary>
	/// Brings a dead character back at full health; a living one is topped up.
	/// </summary>
	public virtual void Revive()
	{
		Health = m_maxHealth;
	}

	protected virtual void OnKilled()
	{
		m_isAttacking = false;

		m_activeSpell.WhenDied();
		m_passiveSpell.WhenDied();

		if (Killed != null)
		{
			Killed();
		}
	}

	/// <summary>
	/// A rise in max health is added to current health; a fall only caps it.
	/// </summary>
	public void RecalculateMaxHealth()
	{
		int previousMaxHealth = m_maxHealth;
		m_maxHealth = DetermineMaxHealth(DungeonOfInterest.Current);

		if (previousMaxHealth == 0 || m_maxHealth == previousMaxHealth)
		{
			return;
		}

		if (IsAlive())
		{
			int health = m_health + Mathf.Max(0, m_maxHealth - previousMaxHealth);
			Health = Mathf.Min(health, m_maxHealth);
		}
	}

	/// <summary>
	/// Base health times the level multiplier, raised by the character's own health effects and,
	/// unless forDungeon is None, by the global ones of its team for that dungeon.
	/// </summary>
	protected virtual int DetermineMaxHealth(DungeonOfInterest forDungeon)
	{
		float health = m_definition.BaseHealth;
		if (m_levelDefinition != null)
		{
			health *= m_levelDefinition.HealthMultiplier;
		}

		float multiplier = 1f;
		for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
			if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing())
			{
				float healthMultiplier = ongoingEffect.LevelledMultiply(ongoingEffect.Definition.BaseHealthMultiplier);
				if (SpellHelper.IsValidMultiplier(healthMultiplier))
				{
					multiplier += healthMultiplier;
				}
			}
		}

		if (forDungeon != DungeonOfInterest.None)
		{
			DefenseSetupType setupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
			bool ownDungeon = ShouldApplyGlobalMultiplierForOwnDungeon(setupType.IsOwnDungeon(), forDungeon);
			multiplier += ManagerCollection.Get<CharacterEffectManager>().GlobalHealthMultiplierBonus(ownDungeon, this);
		}

		return Mathf.FloorToInt(health * multiplier);
	}

	/// <summary>
	/// Whether the bonuses meant for the player's own dungeon apply: Current and Any follow the
	/// dungeon on show, Attack is always the own dungeon, Enemy and None never are.
	/// </summary>
	public static bool ShouldApplyGlobalMultiplierForOwnDungeon(bool isOwnDungeon, DungeonOfInterest forDungeon)
	{
		switch (forDungeon)
		{
			case DungeonOfInterest.Attack:
				return true;
			case DungeonOfInterest.Current:
			case DungeonOfInterest.Any:
				return isOwnDungeon;
			default:
				return false;
		}
	}

	#endregion

	#region Attack

	public int DetermineMinDamage()
	{
		float damage = m_definition.MinDamage;
		if (m_levelDefinition != null)
		{
			damage *= m_levelDefinition.MinDamageMultiplier;
		}
		return Mathf.FloorToInt(damage);
	}

	public int DetermineMaxDamage()
	{
		float damage = m_definition.MaxDamage;
		if (m_levelDefinition != null)
		{
			damage *= m_levelDefinition.MaxDamageMultiplier;
		}
		return Mathf.FloorToInt(damage);
	}

	/// <summary>
	/// Range with int arguments excludes the maximum, so the roll stays below DetermineMaxDamage
	/// unless min and max are equal.
	/// </summary>
	public int GenerateRandomUnmodifiedAttackDamage()
	{
		return UnityEngine.Random.Range(DetermineMinDamage(), DetermineMaxDamage());
	}

	public float ModifyAttackDamage(float baseDamage)
	{
		return ModifyAttackDamage(baseDamage, DungeonOfInterest.Current);
	}

	/// <summary>
	/// Attack damage effects add together (+0.5 and +0.25 give 1.75), then the faction damage
	/// multiplier applies. The result is never negative.
	/// </summary>
	public float ModifyAttackDamage(float baseDamage, DungeonOfInterest forDungeon)
	{
		float multiplier = 1f;
		for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
			if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing())
			{
				float damageMultiplier = ongoingEffect.LevelledMultiply(ongoingEffect.Definition.AttackDamageMultiplier);
				if (SpellHelper.IsValidMultiplier(damageMultiplier))
				{
					multiplier += damageMultiplier;
				}
			}
		}

		return Mathf.Max(0f, baseDamage * multiplier * m_dmgMultiplier);
	}

	/// <summary>
	/// Sets the faction damage multiplier (1 is no bonus).
	/// </summary>
	public void ModifyDmgMultiplier(float multiplier)
	{
		m_dmgMultiplier = multiplier;
	}

	/// <summary>
	/// 1 plus the tap damage bonuses of the character's own effects.
	/// </summary>
	public float CalculateTapDamageMultiplier()
	{
		float multiplier = 1f;
		for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
			if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing())
			{
				float tapMultiplier = ongoingEffect.LevelledMultiply(ongoingEffect.Definition.TapDamageMultiplier);
				if (SpellHelper.IsValidMultiplier(tapMultiplier))
				{
					multiplier += tapMultiplier;
				}
			}
		}
		return multiplier;
	}

	/// <summary>
	/// Seconds between attacks.
	/// </summary>
	public float DetermineAttackCooldownTime()
	{
		float cooldown = m_definition.AttackCooldown;
		if (m_levelDefinition != null)
		{
			cooldown *= m_levelDefinition.AttackCooldownMultiplier;
		}
		return cooldown;
	}

	public Range GetCurrentAttackRangeBand()
	{
		return m_definition.AttackRange;
	}

	public float DetermineProjectileSpeedInRoomUnits()
	{
		return m_definition.AttackProjectileSpeed;
	}

	/// <summary>
	/// Room lengths per second.
	/// </summary>
	public float DetermineModifiedMovementSpeedInRoomUnits()
	{
		float speed = m_definition.MovementSpeed;
		if (m_levelDefinition != null)
		{
			speed *= m_levelDefinition.MovementSpeedMultipler;
		}
		return speed;
	}

	public float DeterminePowerLevel(Side side)
	{
		float powerLevel = side == Side.Attack ? m_definition.BasePowerLevel : m_definition.BaseDefensePowerLevel;
		if (m_levelDefinition != null)
		{
			powerLevel *= m_levelDefinition.PowerLevelMultiplier;
		}
		return powerLevel;
	}

	/// <summary>
	/// Queues a shot at the target; the raid spawns it with DequeueProjectile.
	/// </summary>
	protected void FireProjectile(Character target)
	{
		m_projectileQueue.Enqueue(new ProjectileSpawn(target));
	}

	public bool HasProjectilesQueued()
	{
		return m_projectileQueue.Count > 0;
	}

	public ProjectileSpawn DequeueProjectile()
	{
		return m_projectileQueue.Dequeue();
	}

	/// <summary>
	/// Deals the attack's damage, called from the attack animation.
	/// </summary>
	protected abstract void DealDamage();

	public void HandleAnimDealDamage()
	{
		DealDamage();
	}

	public virtual void HandleAnimDeathComplete()
	{
	}

	/// <summary>
	/// The attack animation ended, so the next attack may start.
	/// </summary>
	public void ResetAttack()
	{
		m_isAttacking = false;
	}

	public virtual void Knockback(float pushInRoomUnits)
	{
	}

	public void SetRoomPosition(float roomPosition)
	{
		m_roomPosition = roomPosition;
	}

	#endregion

	#region Spells

	public abstract bool IsAllowedToCastSpells();

	public abstract bool ShouldAutoCastCastableSpells();

	public abstract void OnSpellCast(ISpell spell);

	public virtual void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
	{
	}

	public void OnTap()
	{
		m_activeSpell.OnTap();
		m_passiveSpell.OnTap();
	}

	public virtual void UpdateTime(double deltaTime)
	{
		m_activeSpell.UpdateTime(deltaTime);
		m_passiveSpell.UpdateTime(deltaTime);
	}

	public bool HasOngoingEffect(ulong effectId)
	{
		return m_ongoingEffects.Contains(effectId);
	}

	/// <summary>
	/// Only the first add of an id counts. Multiplier effects are also kept apart, and change max
	/// health.
	/// </summary>
	public bool AddOngoingEffect(OngoingEffect ongoingEffect)
	{
		bool added = m_ongoingEffects.Add(ongoingEffect.Id);
		if (added && ongoingEffect.IsMultiplier())
		{
			m_ongoingMultiplierEffects.Add(ongoingEffect.Id);
			RecalculateMaxHealth();
		}
		return added;
	}

	public void ClearOngoingEffect(ulong effectId)
	{
		if (m_ongoingEffects.Remove(effectId) && m_ongoingMultiplierEffects.Remove(effectId))
		{
			RecalculateMaxHealth();
		}
	}

	public void StopAllEffects()
	{
		m_activeSpell.StopAllEffects();
		m_passiveSpell.StopAllEffects();
	}

	/// <summary>
	/// True while a stun effect on the character is running.
	/// </summary>
	public bool DetermineIfStunned()
	{
		foreach (ulong effectId in m_ongoingEffects)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(effectId);
			if (ongoingEffect != null && ongoingEffect.IsStun && ongoingEffect.IsActuallyOngoing())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True while a silence effect on the character is running.
	/// </summary>
	protected bool IsSilenced()
	{
		foreach (ulong effectId in m_ongoingEffects)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(effectId);
			if (ongoingEffect != null && ongoingEffect.Definition.Silence && ongoingEffect.IsActuallyOngoing())
			{
				return true;
			}
		}
		return false;
	}

	#endregion
}
