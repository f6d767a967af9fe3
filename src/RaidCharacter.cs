/*
 * Base for anything drawn in a raid (characters, projectiles and their impacts) that builds a
 * visual child from a definition template, keeps its visual components and sound controller, and
 * places the object along a room. Subclasses call InitialiseVisualsFromDefinition, then
 * InitialiseCallbacks to react to the underlying Character's heal, hurt and kill events, and
 * ClearCallbacks to detach. Positioning interpolates between two room points, bending the path
 * toward the raider's party-slot locator through a smoothed offset held across calls.
 */
using UnityEngine;

public abstract class RaidCharacter : MonoBehaviour
{
    public IAnimatedUnit Character { get { return m_character; } }
    public CharacterVisualDefinition VisualDefinition { get { return m_visualDefinition; } }
    public CharacterVisualComponents VisualComponents { get { return m_visualComponents; } }

    public ACharacterSoundController SoundController { get { return m_soundController; } }

    protected IAnimatedUnit m_character;
    protected GameObject m_visualObject;
    protected CharacterVisualComponents m_visualComponents;
    protected CharacterVisualDefinition m_visualDefinition;
    protected ACharacterSoundController m_soundController;
    /// <summary>
    /// m_currentOffset and m_offsetVelocity carry SmoothDamp state between CalculatePosition calls,
    /// so the offset eases in over frames instead of jumping.
    /// </summary>
    private Vector3 m_currentOffset;
    private Vector3 m_offsetVelocity;

    protected IFloor GetCurrentFloor()
    {
        return EnvironmentManager.GetFloor( m_character.RoomIndex );
    }

    /// <summary>
    /// Only acts when the unit is a Character; calling it twice subscribes each handler twice, so
    /// it should be paired with ClearCallbacks.
    /// </summary>
    protected void InitialiseCallbacks()
    {
        Character character = m_character as Character;
        if( character != null )
        {
            character.Healed += OnHealed;
            character.Hurt += OnHurt;
            character.Killed += OnKilled;
        }
    }

    protected void ClearCallbacks()
    {
        Character character = m_character as Character;
        if( character != null )
        {
            character.Healed -= OnHealed;
            character.Hurt -= OnHurt;
            character.Killed -= OnKilled;
        }
    }


    /// <summary>
    /// Sorting is applied here as well because CreateVisualFromTemplate skips it when the object is
    /// inactive.
    /// </summary>
    protected virtual void OnEnable()
    {
        if( m_visualComponents != null )
        {
            SetSortingOffset();
        }
    }

    public enum CharacterType
    {
        Character = 0,
        Projectile,
        ProjectileImpact
    }

    public enum SpawnFacingDirection
    {
        Left,
        Right
    }

    protected void InitialiseVisualsFromDefinition( string id, SpawnFacingDirection direction = SpawnFacingDirection.Left, CharacterType characterType = CharacterType.Character )
    {
        // Visuals are built once; later calls leave the existing object and definition untouched.
        if( m_visualObject != null )
        {
            return;
        }

        m_visualDefinition = ManagerCollection.Get<CharacterManager>().FindVisualsFromID( id );
        if( characterType == CharacterType.Projectile )
        {
            CreateVisualFromTemplate( m_visualDefinition.ProjectileTemplate, direction );
        }
        else if(characterType == CharacterType.ProjectileImpact)
        {
            CreateVisualFromTemplate(m_visualDefinition.ProjectileImpactTemplate, direction);
        }
        else if( characterType == CharacterType.Character )
        {
            CreateVisualFromTemplate( m_visualDefinition.Template, direction );
        }
    }

    protected void CreateVisualFromTemplate( GameObject template, SpawnFacingDirection direction )
    {
        if( template != null )
        {
            m_visualObject = Instantiate( template, transform );
            m_visualObject.transform.localPosition = Vector3.zero;
            m_visualComponents = m_visualObject.GetComponent<CharacterVisualComponents>();
            m_soundController = m_visualObject.GetComponent<ACharacterSoundController>();
            if( m_soundController != null )
            {
                m_soundController.Initialize( this );
            }
            else
            {
                DKCLog.Warning( "Sound controller missing from " + template.name + "!" );
            }
            if( direction == SpawnFacingDirection.Left )
            {
                // Right-facing spawns keep the template's orientation; left-facing ones are turned
                // 180° about the up axis.
                m_visualObject.transform.Rotate( Vector3.up, 180 );
            }
        }
        else
        {
            // With no template, an object named Missing Visuals gets an Animator, visual
            // components, a RaidCharacterSoundController and a sphere child, scaled up 20×, so
            // later calls still find the components; it is not turned for facing.
            m_visualObject = new GameObject( "Missing Visuals" );
            m_visualObject.transform.parent = transform;
            m_visualObject.transform.localPosition = Vector3.zero;
            m_visualObject.AddComponent<Animator>();
            m_visualComponents = m_visualObject.AddComponent<CharacterVisualComponents>();
            m_soundController = m_visualObject.AddComponent<RaidCharacterSoundController>();
            GameObject cubeTemp = GameObject.CreatePrimitive( PrimitiveType.Sphere );
            cubeTemp.transform.parent = m_visualObject.transform;
            m_visualObject.transform.localScale = Vector3.one * 20.0f;
            m_soundController.Initialize( this );
        }

        //Set the sorting for all characters, regardless of state
        //Things will want to put them into the correct state
        if ( gameObject.activeInHierarchy )
        {
            SetSortingOffset();
        }
    }

    protected void DisplayDamageNumbers( DamageInfo damageInfo )
    {
        Transform displayLocation = GetCurrentFloor().DamageNumberContainer;
        // Numbers are skipped when the floor's container is inactive.
        if( !displayLocation.gameObject.activeInHierarchy )
        {
            return;
        }

        Vector3 position = transform.position;
        // Falls back to the character's own position, with a warning, when no locators are set.
        if( VisualComponents != null && VisualComponents.Locators != null )
        {
            position = VisualComponents.Locators.Damage.transform.position;
        }
        else
        {
            DKCLog.Warning( "RaidCharacter: Missing CharacterLocators!" );
        }

        ManagerCollection.Get<DamageNumberUI.DamageNumbersManager>().SpawnNumbers( damageInfo, displayLocation, position );
    }

    protected void MoveToWorldPositionBetween(Vector3 start, Vector3 end)
    {
        // Uses the unit's current room position as the target, so centreLerp in CalculatePosition
        // is 1.
        MoveToWorldPositionBetween(start, end, m_character.RoomPosition);
    }


    protected void MoveToWorldPositionBetween(Vector3 startPos, Vector3 endPos, float targetPosition)
    {
        transform.localPosition = CalculatePosition(startPos, endPos, targetPosition);
    }

    protected Vector3 CalculatePosition(Vector3 startPos, Vector3 endPos, float targetPosition)
    {
        Vector3 offset = PartyOffsetPosition(m_visualComponents.Bounds, m_character);

        // A zero offset (no slot, room or locators, or a locator at the origin) takes the plain
        // lerp by targetPosition; otherwise the lerp is by RoomPosition, and targetPosition only
        // sets how far the path bends.
        if(offset != Vector3.zero)
        {
            // y and z become relative to the start, so at full centreLerp the path's height and
            // depth land on the locator's.
            offset = new Vector3(offset.x, offset.y - startPos.y, offset.z - startPos.z);
            m_currentOffset = Vector3.SmoothDamp(m_currentOffset, offset, ref m_offsetVelocity, 0.05f);

            float roomPos = m_character.RoomPosition;

            // centreLerp is 1 when the unit sits at targetPosition and falls to 0 once the two are
            // a full unit apart.
            float centreLerp = Mathf.Clamp01(1 - Mathf.Abs(roomPos - targetPosition));

            // Example with a locator offset of x = 2: at centreLerp 0 the start moves by -2 and
            // the end by +2 in x, both keeping start's y and z; at centreLerp 1 the ends return to
            // start.x and end.x, and y and z shift by the offset. Both ends take y and z from
            // startPos.
            Vector3 adjustedStartPos = new Vector3(startPos.x - m_currentOffset.x, startPos.y, startPos.z) + (m_currentOffset * centreLerp);
            Vector3 adjustedEndPos = new Vector3(endPos.x + m_currentOffset.x, startPos.y, startPos.z) - (new Vector3(m_currentOffset.x, -m_currentOffset.y, -m_currentOffset.z) * centreLerp);

            Vector3 position = Vector3.Lerp(adjustedStartPos, adjustedEndPos, roomPos);
            return position;
        }
        else
        {
            Vector3 position = Vector3.Lerp(startPos, endPos, targetPosition);
            return position;
        }
    }

    protected Vector3 DetermineStartPosition(Vector3 start, Vector3 end)
    {
        Vector3 newPosistion;

        // Only x moves; the bounds call gets the points in the reverse order from
        // DetermineEndPosition.
        float offset = m_visualComponents.Bounds.OffsetOfEdgeClosestToEnd(end, start);
        newPosistion = start + new Vector3(offset, 0, 0);

        return newPosistion;
    }

    protected Vector3 DetermineEndPosition(Vector3 start, Vector3 end)
    {
        Vector3 newPosistion;

        float offset = m_visualComponents.Bounds.OffsetOfEdgeClosestToEnd(start, end);
        newPosistion = end + new Vector3(offset, 0, 0);

        return newPosistion;
    }

    public static Vector3 PartyOffsetPosition(CharacterBounds bounds, ISpellTarget character)
    {
        Vector3 offset = Vector3.zero;

        // Offset stays zero unless the target is a Raider with a slot, in a valid room whose
        // RoomUI and RaidLocators exist; the result is that slot's locator local position, chosen
        // by range band and index.
        if(character.RoomIndex >= 0)
        {
            Raider raider = character as Raider;
            if(raider != null && raider.SlotIndex >= 0)
            {
                RoomUI roomUi = EnvironmentManager.Rooms.GetRoom(character.RoomIndex);
                if(roomUi != null)
                {
                    RaidLocators raidLocators = roomUi.RaidLocators;
                    if(raidLocators != null)
                    {
                        offset = raidLocators.GetRaiderLocator(raider.SlotRangeBand, raider.SlotIndex).localPosition;
                    }
                }
            }
        }

        return offset;
    }

    protected abstract void SetSortingOffset();

    public abstract bool ShouldShow( int environmentIndex );

    /// <summary>
    /// Callbacks
    /// </summary>
    #region Callbacks
    protected virtual void OnHealed( DamageInfo damageInfo )
    {
        // Heal numbers appear only when this unit should be shown in the environment currently
        // displayed.
        if( ShouldShow( EnvironmentManager.CurrentEnvironmentIndex ) )
        {
            DisplayDamageNumbers( damageInfo );
        }
    }

    /// <summary>
    /// Hurt only animates here; no numbers are spawned.
    /// </summary>
    protected virtual void OnHurt( DamageInfo damageInfo )
    {
        m_visualComponents.Animator.Hurt();
    }

    protected virtual void OnKilled()
    {
        m_soundController.PlayDeathSound();
    }

    /// <summary>
    /// InitialiseCallbacks doesn't subscribe the stun handlers.
    /// </summary>
    protected virtual void OnStunned()
    {
        m_visualComponents.Animator.Stun();
    }

    protected virtual void OnStunExpired()
    {
        m_visualComponents.Animator.RestoreAfterStun();
    }
    #endregion //Callbacks
}
