/*
 * Turns a screen tap into damage on an enemy, pokes at a defender and at a trap, with a small pool
 * of floating damage visuals. Update counts the time since the last applied tap. TryTap turns the
 * tap into a point on the room plane and tries the enemy hit, the defender poke and the trap poke
 * in turn, and any of them that succeeds resets the timer. Initialise must run before TryTap,
 * because TryTap needs the pool and the RaidManager reference that it sets up. Damage is a base
 * value from the room level, scaled by global, room and spell multipliers.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Clicker.Core;

public class TapDamageManager : MonoBehaviour, IInitialised
{
    private const int MAX_TAP_DAMAGE_VISUALS = 4;
    /// <summary>
    /// Global floor between applied taps, checked in TryTap before the longer per-action intervals.
    /// </summary>
    private const float MIN_TAP_INTERVAL = 0.034f;  // 30fps 

    [SerializeField] private TapDamageAnimator m_tapDamageVisuals;

    [SerializeField]
    [FormerlySerializedAs("m_tapInterval")]
    private float m_tapDamageInterval = 0.1f;
    [SerializeField] private float m_tapSpellInterval = 0.1f;

    /// <summary>
    /// Pool of animator instances. The most recently spawned one is kept at the end of the list.
    /// </summary>
    private List<TapDamageAnimator> m_tapDamageAnimators = new List<TapDamageAnimator>(MAX_TAP_DAMAGE_VISUALS);
    private RaidManager m_raidManager;

    /// <summary>
    /// Index of the animation variant to play next, advanced by each PlayNext call.
    /// </summary>
    private int m_currentTapDamageAnimation = 0;
    /// <summary>
    /// Seconds since the last tap that had an effect. It grows every frame and is reset only in
    /// TryTap, so all three intervals measure from that same moment.
    /// </summary>
    private float m_timeElapsed = 0f;

    /// <summary>
    /// Fills the pool with MAX_TAP_DAMAGE_VISUALS copies under this object. Calling it twice would
    /// add a second set.
    /// </summary>
    public void Initialise()
    {
        for (int i = 0; i < MAX_TAP_DAMAGE_VISUALS; i++)
        {
            TapDamageAnimator tapAnimator = Instantiate(m_tapDamageVisuals);
            tapAnimator.transform.SetParent(transform, false);

            m_tapDamageAnimators.Add(tapAnimator);
        }

        m_raidManager = ManagerCollection.Get<RaidManager>();
    }

    public void Shutdown()
    {
    }

    private void Update()
    {
        m_timeElapsed += Time.deltaTime;
    }

    /// <summary>
    /// Reuses the first hidden animator. If every one is visible, index 0 is taken, and that is
    /// never the one spawned last, because each spawn swaps the chosen animator to the end.
    /// Example: with [A,B,C,D], picking B gives [A,D,C,B].
    /// </summary>
    private void SpawnTapDamageVisual(Transform room, Transform target, Vector3 spawnPosition)
    {
        TapDamageAnimator visual = null;
        int index = 0;
        for (int i = 0; i < m_tapDamageAnimators.Count; i++)
        {
            if (!m_tapDamageAnimators[i].Visible)
            {
                index = i;
                break;
            }
        }

        visual = m_tapDamageAnimators[index];
        m_tapDamageAnimators[index] = m_tapDamageAnimators[m_tapDamageAnimators.Count - 1];
        m_tapDamageAnimators[m_tapDamageAnimators.Count - 1] = visual;

        // Parents without keeping the world pose, then sets the world position directly, so the
        // visual lands exactly on the spawn point.
        visual.transform.SetParent(room, false);
        visual.transform.position = spawnPosition;

        m_currentTapDamageAnimation = visual.PlayNext(m_currentTapDamageAnimation);
    }

    /// <summary>
    /// Returns true if any of the three actions took effect. All three are tried, even after one
    /// succeeds.
    /// </summary>
    public bool TryTap(Vector3 screenPosition, RaidLocators locators, int roomIndex)
    {
        if (m_timeElapsed < MIN_TAP_INTERVAL)
        {
            return false;
        }

        // Fallback point used when the ray misses the plane, for example if it runs parallel to it
        // or the plane is behind the camera.
        Vector3 tappedPosition = transform.position;
        Camera camera = SingletonInstance<Cameras>.Instance.EnvironmentCamera;

        // Puts the point on the near clip plane so the ray starts at the camera's visible front.
        screenPosition = new Vector3(screenPosition.x, screenPosition.y, camera.nearClipPlane);

        Ray tapRay = camera.ScreenPointToRay(screenPosition);
        // The plane passes through the attacker locator and faces back along its forward axis, so
        // taps are projected onto the depth where attackers stand.
        Plane roomPlane = new Plane(-locators.AttackerLocator.transform.forward, locators.AttackerLocator.transform.position);
        float distance;
        if (roomPlane.Raycast(tapRay, out distance))
        {
            tappedPosition = tapRay.GetPoint(distance);
        }

        bool tapApplied = false;
        // Always try to tap the monster first because their hit boxes are the biggest
        bool tappedEnemy = TapEnemyMonster(tappedPosition, locators, roomIndex);
        if (tappedEnemy)
        {
            // A tap that hits an enemy also blocks swiping for one second, so the same touch does
            // not also scroll.
            SingletonInstance<SwipeController>.Instance.DisableSwipeForSeconds(1f);
            tapApplied = true;
        }

        bool pokedDefender = PokeDefender(tappedPosition, locators, roomIndex);
        if(pokedDefender)
        {
            tapApplied = true;
        }

        bool pokedTrap = PokeTrap(tappedPosition, locators, roomIndex);
        if(pokedTrap)
        {
            tapApplied = true;
        }

        if (tapApplied)
        {
            m_timeElapsed = 0f;
        }

        return tapApplied;
    }

    /// <summary>
    /// Needs m_tapDamageInterval of quiet time. In the player's own dungeon it hits invading
    /// attackers. Elsewhere it hits defenders, but only in rooms the current PvP raid has already
    /// reached.
    /// </summary>
    private bool TapEnemyMonster(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {
        RaidCharacter targetRaidCharacter = null;

        if(m_timeElapsed < m_tapDamageInterval)
        {
            return false;
        }

        Vector3 targetPosition;
        if (EnvironmentManager.IsInOwnDungeon)
        {
            targetRaidCharacter = GetClosestToTap<RaidAttacker>(out targetPosition, tappedPosition, locators.AttackerLocator);
        }
        else
        {
            PVPRaid currentPvPRaid = m_raidManager.GetCurrentPvPRaid();

            if(roomIndex > currentPvPRaid.RoomIndexReached)
            {
                return false;
            }

            targetRaidCharacter = GetClosestToTap<RaidDefender>(out targetPosition, tappedPosition, locators.DefenderLocator);
        }

        if (targetRaidCharacter != null)
        {
            // The visual is parented to this manager and not to the room.
            SpawnTapDamageVisual(transform, targetRaidCharacter.transform, targetPosition);
            ApplyTapDamage(targetRaidCharacter.Character);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Trap pokes happen only in the player's own dungeon and need a direct hit on the trap's
    /// bounds.
    /// </summary>
    private bool PokeTrap(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        Vector3 targetPosition;
        bool directHit = true;

        RaidTrap raidTrap = GetClosestToTap<RaidTrap>(out targetPosition, tappedPosition, locators.TrapLocator, directHit);

        if(raidTrap != null)
        {
            return PokeRaidCharacter(raidTrap, directHit);
        }

        return false;
    }

    /// <summary>
    /// First looks for a defender under the tap. If there is none, it falls back to the nearest
    /// eligible defender. That fallback poke can still trigger OnTap, but it plays no sound.
    /// </summary>
    private bool PokeDefender(Vector3 tappedPosition, RaidLocators locators, int roomIndex)
    {
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }

        Vector3 targetPosition;
        bool directHit = true;
        
        RaidDefender raidDefender = GetClosestToTap<RaidDefender>(out targetPosition, tappedPosition, locators.DefenderLocator, directHit);
        // if we didn't directly hit, try again with poke the closest defender to the tap
        if (raidDefender == null)
        {
            directHit = false;
            raidDefender = GetClosestToTap<RaidDefender>(out targetPosition, tappedPosition, locators.DefenderLocator, directHit);
        }

        if (raidDefender != null)
        {
            return PokeRaidCharacter(raidDefender, directHit);
        }

        return false;
    }

    /// <summary>
    /// Picks the eligible child of container that is closest to the tap. A child is skipped if it
    /// is inactive, lacks a T, is in another environment or is not targetable. Returns null and a
    /// zero position if none qualify. On equal distances the earlier child wins, because the
    /// comparison is strict.
    /// </summary>
    private T GetClosestToTap<T>(out Vector3 targetPosition, Vector3 tappedPosition, Transform container, bool mustBeTapped = false) where T : RaidCharacter
    {
        T target = null;
        targetPosition = Vector3.zero;
        
        if (container == null)
        {
            return null;
        }

        float shortestDistance = float.PositiveInfinity;
        for (int i = 0; i < container.transform.childCount; ++i)
        {
            Transform child = container.GetChild(i);
            if(!child.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            T childRaidCharacter = child.GetComponent<T>();
            if(childRaidCharacter == null)
            {
                continue;
            }

            int childEnvironment = childRaidCharacter.Character.EnvironmentIndex;

            if(childEnvironment != EnvironmentManager.CurrentEnvironmentIndex)
            {
                continue;
            }

            if(!childRaidCharacter.Character.IsTargetable())
            {
                continue;
            }
            
            CharacterBounds bounds = child.GetComponentInChildren<CharacterBounds>();
            Vector3 characterPosition;
            if(bounds != null)
            {
                Bounds characterBounds = bounds.GetBounds();
                Vector3 mustBeTappedPosition = tappedPosition;
                // Flattens the tap to the character's depth, so the bounds check works like a 2D
                // test on screen.
                mustBeTappedPosition.z = characterBounds.center.z;  // Ignore the depth of the character

                if(mustBeTapped && !characterBounds.Contains(mustBeTappedPosition))
                {
                    continue;
                }

                characterPosition = characterBounds.center;
            }
            else
            {
                // A child without CharacterBounds is measured from its transform and is never
                // rejected by mustBeTapped.
                characterPosition = child.position;
            }

            float distance = Vector3.Distance(characterPosition, tappedPosition);
            if (distance < shortestDistance)
            {
                target = childRaidCharacter;
                targetPosition = characterPosition;
                shortestDistance = distance;
            }
        }

        return target;
    }

    /// <summary>
    /// Only a pass of the spell interval counts as success, and only that triggers OnTap. The poke
    /// sound depends only on directHit, so it can play even when the poke fails.
    /// </summary>
    private bool PokeRaidCharacter(RaidCharacter target, bool directHit)
    {
        if (target == null)
        {
            return false;
        }

        bool spellPoked = false;

        if(m_timeElapsed > m_tapSpellInterval)
        {
            target.Character.OnTap();
            spellPoked = true;
        }      
        
        if(directHit)
        {
            target.SoundController.PlayPokeSound();
        }
        
        return spellPoked;
    }

    private void ApplyTapDamage(ISpellTarget target)
    {
        if (target == null)
        {
            return;
        }

        // When the player is setting up their own PvP defence, taps deal no damage.
        if(ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnPvPDefense)
        {
            return;
        }

        float baseTapDamage = 0; 

        if (EnvironmentManager.IsInOwnDungeon)
        {
            // Default definition ID used when the room has no currency generator.
            string mineId = "LVL000";
            CurrencyGenerator generator = ManagerCollection.Get<CurrencyGeneratorManager>().GetGenerator(target.EnvironmentIndex, target.RoomIndex);
            if(generator != null)
            {
                mineId = generator.CurrentLevel.ID;
            }
            TapDamageDefinition roomTapDamageDefinition = ManagerCollection.Get<DatabaseManager>().TapDamageDatabase.GetDefinitionByStringId(mineId, true);
            baseTapDamage = roomTapDamageDefinition.BaseTapDamage;
        }
        else
        {
            baseTapDamage = ManagerCollection.Get<DatabaseManager>().PVPRaidValues.BaseTapDamage;
        }

        float globalMultiplier = ManagerCollection.Get<CharacterEffectManager>().GlobalTapDamageMultiplier(EnvironmentManager.IsInOwnDungeon);
        baseTapDamage *= globalMultiplier;

        if(EnvironmentManager.IsInOwnDungeon)
        {
            float roomMultiplier = ManagerCollection.Get<CharacterEffectManager>().RoomTapDamageMultiplier(target.EnvironmentIndex, target.RoomIndex);
            baseTapDamage *= roomMultiplier;
        }

        float spellMultiplier = 1f;

        // For an attacker, the spells of the room's defender react, and its multiplier scales the
        // damage.
        if (!(target is Defender))
        {
            int environment = target.EnvironmentIndex;
            int room = target.RoomIndex;

            Defender defender = ManagerCollection.Get<CharacterManager>().GetDefender(environment, room);
            if (defender != null)
            {
                defender.ActiveSpell.OnTapDamage();
                defender.PassiveSpell.OnTapDamage();

                spellMultiplier = defender.CalculateTapDamageMultiplier();
                baseTapDamage *= spellMultiplier;
            }
        }
        else if (!(target is Raider))
        {
            int environment = target.EnvironmentIndex;
            int room = target.RoomIndex;

            var enumerator = ManagerCollection.Get<RaidManager>().RaidersInRoom(environment, room);
            while (enumerator.MoveNext())
            {
                var raider = enumerator.Current;
                raider.ActiveSpell.OnTapDamage();
                raider.PassiveSpell.OnTapDamage();

                spellMultiplier += raider.CalculateTapDamageMultiplier() - 1f;
            }

            baseTapDamage *= spellMultiplier;
        }

        // Floors the result. Example: a base of 10, a global multiplier of 2 and a spell
        // multiplier of 1.7 give 34. A base of 3.9 gives 3.
        int damage = Mathf.FloorToInt(baseTapDamage);

        // Buffed damage type is used only when some multiplier raised the damage and a global tap
        // multiplier is also active. A spell bonus on its own still counts as plain Tap.
        if (globalMultiplier > 1f || spellMultiplier > 1f)
        {
            if (ManagerCollection.Get<CharacterEffectManager>().HasGlobalTapDamageMultiplier(EnvironmentManager.IsInOwnDungeon))
            {
                target.Damage(new DamageInfo(damage, DamageType.TapBuffed));                
            }
            else
            {
                target.Damage(new DamageInfo(damage, DamageType.Tap));                
            }
        }
        else
        {
            target.Damage(new DamageInfo(damage, DamageType.Tap));  
        }

        // Only taps on raiders count toward missions.
        if (target is Raider)
        {
            ManagerCollection.Get<MissionManager>().Tracker.OnTapRaider();
        }

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.AttackHit_Tap);
    }
}
