/*
 * Drives a projectile's scene object from the Projectile model's state events. Initialise places
 * it, loads its visuals, pushes visual-derived data back into the model (wind-up, destroy-on-hit,
 * logical size, room position), subscribes to the model's events and calls both handlers at once
 * to catch up. Each state update moves it along the floor's start-to-end line by RoomPosition and
 * calls Continue for Launch, Impact and Death; Impact hides it and asks RaidManager to spawn the
 * impact effect. OnDestroy unsubscribes from the model.
 */
using UnityEngine;

public sealed class RaidProjectile : RaidCharacter, IAnimationStateCompleteListener
{
    private Projectile m_projectile;
	/// <summary>
	/// Captured once in Initialise and used for all later positioning and parenting.
	/// </summary>
	private IFloor m_floor;
    private ProjectileVisualComponents m_visuals;

    public Projectile Projectile { get { return m_projectile; } }

    public void Initialise(Projectile projectile, Vector3 startPosition)
    {
        // The base-class character and the typed field refer to the same Projectile.
        m_character = projectile;
        m_projectile = projectile;

        transform.localPosition = startPosition;
		m_floor = GetCurrentFloor();

        CharacterDefinition definition = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(projectile.Attacker.Definition.ID, true);
        SpawnFacingDirection direction = projectile.Attacker is Defender ? SpawnFacingDirection.Right : SpawnFacingDirection.Left;
        InitialiseVisualsFromDefinition(definition.ID, direction, RaidCharacter.CharacterType.Projectile);

        m_visuals = VisualComponents as ProjectileVisualComponents;
        if (m_visuals != null)
        {
            if (!m_visuals.PlayInMeleeRange)
            {
                // A raider target hides the projectile only once it is in the melee band and has
                // reached its attack slot; any other target hides it on the melee band alone.
                if (projectile.Target is Raider) {
                    if (projectile.Target.GetCurrentAttackRangeBand() == Range.Melee && ((Raider)projectile.Target).HasReachedAttackSlot)
                    {
                        gameObject.SetActive(false);
                    }
                } else if (projectile.Target.GetCurrentAttackRangeBand() == Range.Melee)
                {
                    gameObject.SetActive(false);
                }
            }

            // Read after any SetActive(false) above, so a hidden projectile never gets a wind-up.
            bool projectileVisible = gameObject.activeInHierarchy;
            m_projectile.SetWindUp(projectileVisible && m_visuals.HasWindUpAnimation);
            bool destroyOnHit = m_visuals.PlayType == ProjectileVisualComponents.PlayAnimType.DestroyOnHit;
            m_projectile.SetDestroyOnHit(destroyOnHit);
            float size = EnvironmentManager.EnvironmentRaidManager.RaidLocators.GetLogicalSize(m_visuals.Bounds.GetWidth());
            // Abs keeps the logical size non-negative whatever sign GetLogicalSize returns.
            m_projectile.SetSize(Mathf.Abs(size));
        }

		float position = m_floor.RaidLocators.GetLogicalPosition(startPosition.x, false);
        projectile.SetRoomPosition(position);
        m_projectile.OnStateChanged += OnStateChanged;
        m_projectile.OnStateUpdated += OnStateUpdated;

        // We may get created after we've done most of our initial behaviour because we're spawning on the other session
        OnStateChanged();
        OnStateUpdated();
    }

    /// <summary>
    /// Same setup as Initialise but with impact visuals and no visual-component settings, so
    /// m_visuals stays null and movement is never treated as static.
    /// </summary>
    public void InitialiseImpact(Projectile projectile, Vector3 startPosition)
    {
        m_character = projectile;
        m_projectile = projectile;

        transform.localPosition = startPosition;
		m_floor = GetCurrentFloor();

        CharacterDefinition definition = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(projectile.Attacker.Definition.ID, true);
        SpawnFacingDirection direction = projectile.Attacker is Defender ? SpawnFacingDirection.Right : SpawnFacingDirection.Left;
        InitialiseVisualsFromDefinition(definition.ID, direction, RaidCharacter.CharacterType.ProjectileImpact);

        bool sourceIsRaider = (projectile.Attacker is Raider);
		float position = m_floor.RaidLocators.GetLogicalPosition(startPosition.x, sourceIsRaider);
        projectile.SetRoomPosition(position);
        m_projectile.OnStateChanged += OnStateChanged;
        m_projectile.OnStateUpdated += OnStateUpdated;

        // We may get created after we've done most of our initial behaviour because we're spawning on the other session
        OnStateChanged();
        OnStateUpdated();
    }

	protected override void OnEnable()
	{
		base.OnEnable();
        // Null when we're initially enabling before being given data
        if (m_projectile != null)
        {
            OnStateChanged();
        }
	}

	void OnDestroy()
    {
        if (m_projectile != null)
        {
            // Unsubscribing keeps the model from calling handlers on a destroyed object.
            m_projectile.OnStateChanged -= OnStateChanged;
            m_projectile.OnStateUpdated -= OnStateUpdated;
        }
    }

	public override bool ShouldShow(int environmentIndex)
	{
		return (environmentIndex == m_projectile.EnvironmentIndex);
	}

    private void OnStateChanged()
    {
        switch (m_projectile.CurrentState)
        {
            case Projectile.State.Launch:
            case Projectile.State.InFlight:
			{
                // Launch and InFlight re-parent under the floor's attacker locator with unit scale
                // before positioning.
                transform.SetParent(m_floor.RaidLocators.AttackerLocator, false);
                transform.localScale = Vector3.one;
                UpdatePositionForCurrentState();
                break;
            }
            case Projectile.State.Impact:
            {
                //Impact effect
                gameObject.SetActive(false);
                SpawnImpact();
                UpdatePositionForCurrentState();
                if (m_visuals != null)
				{
                    SoundController.PlaySoundAtPoint(m_visuals.ImpactSound, transform.position, m_character.EnvironmentIndex);
					SoundController.PlaySoundAtPoint(CollectionAudioKey.Hit, m_projectile.Attacker, transform.position);
				}
                break;
            }
            case Projectile.State.Death:
            default:
            {
                break;
            }
        }
    }

    private void OnStateUpdated()
    {
        // Position is updated before Continue, so the model advances from where the object now is;
        // InFlight only moves.
        UpdatePositionForCurrentState();
        switch (m_projectile.CurrentState)
        {
            case Projectile.State.Launch:
            {
                m_projectile.Continue(Projectile.State.Launch);
                break;
            }
            case Projectile.State.Impact:
            {
                m_projectile.Continue(Projectile.State.Impact);
                break;
            }
            case Projectile.State.Death:
            {
                m_projectile.Continue(Projectile.State.Death);
                break;
            }
            default:
            {
                break;
            }
        }
    }

    private void UpdatePositionForCurrentState()
    {
        Projectile.State state = m_projectile.CurrentState;
        // Death and static visuals keep their current position.
        if (state == Projectile.State.Death || (m_visuals != null && m_visuals.MoveType == ProjectileVisualComponents.MovementType.Static))
        {
            // Do nothing, we're animating before we reach our new position
        }
        else
        {
            Vector3 start = m_floor.RaidLocators.StartLocator.localPosition;
            Vector3 end = m_floor.RaidLocators.EndLocator.localPosition;
            // Start and end take the object's current y and z, so only the horizontal line between
            // the locators is followed.
            start.y = transform.localPosition.y;
            end.y = start.y;
            start.z = transform.localPosition.z;
            end.z = start.z;
            MoveToWorldPositionBetween(start, end, m_projectile.RoomPosition);
        }
    }

    private void SpawnImpact()
    {
        Vector3 start = m_floor.RaidLocators.StartLocator.localPosition;
        Vector3 end = m_floor.RaidLocators.EndLocator.localPosition;
        // Unlike movement, the impact point is placed at y 0 on the same start-to-end line.
        start.y = 0;
        end.y = 0;
        start.z = transform.localPosition.z;
        end.z = start.z;
        Vector3 position = CalculatePosition(start, end, m_projectile.RoomPosition);
        ManagerCollection.Get<RaidManager>().OnProjectileImpactAdded(Projectile, position);
    }

	protected override void SetSortingOffset()
	{
	}

    public override string ToString()
    {
        return string.Format("PROJECTILE #{0}", m_projectile.ProjectileIndex);
    }

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_projectile.OnAnimationComplete();
        if (m_visuals != null && m_visuals.HideInMidRange)
        {
            // Hides the projectile after its animation when the chosen range band is Ranged or
            // closer.
            Range range = m_projectile.Target is Raider ? ((Raider)m_projectile.Target).SlotRangeBand : ((Raider)m_projectile.Attacker).SlotRangeBand;
            if (range <= Range.Ranged)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
