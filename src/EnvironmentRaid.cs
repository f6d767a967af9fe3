/*
 * Keeps the scene objects for one environment's raid in step with the game model: a defender and a
 * trap visual per room, plus attacker, projectile, impact and spell visuals. Defender and trap
 * visuals live in fixed-length slot lists indexed by room, while the other lists grow as items are
 * added and shrink on removal or cleanup. Visibility goes through SetShowState, which enables or
 * disables renderers and UI graphics instead of deactivating objects, and Show flips all of them
 * at once. FactionsManager counts rise when a defender or raider visual is created and fall when
 * it is destroyed, each time followed by redistributing the HP or damage buff.
 */
using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

public class EnvironmentRaid
{
    /// <summary>
    /// One slot per room, indexed by room index; null means that room has no defender visual.
    /// </summary>
    private List<RaidDefender> m_defenders;
    private List<RaidAttacker> m_raiders;
    private List<RaidProjectile> m_projectiles;
    private List<RaidProjectileImpact> m_projectileImpacts;
    /// <summary>
    /// Same slot layout as m_defenders, one trap visual or null per room.
    /// </summary>
    private List<RaidTrap> m_traps;
    private List<SpellVisual> m_spellVisuals;
    private EnvironmentRaidManager m_raidManager;
    /// <summary>
    /// Compared with EnvironmentManager.CurrentEnvironmentIndex to decide whether visuals and room
    /// UI for this environment may be shown.
    /// </summary>
    private int m_environmentIndex;
    /// <summary>
    /// Last value passed to Show; it starts false, so raiders added before Show(true) get their
    /// health display turned off.
    /// </summary>
    private bool m_isShowing;

    public EnvironmentRaid(EnvironmentRaidManager raidManager, int index)
    {
        m_raidManager = raidManager;
        m_environmentIndex = index;
        m_raiders = new List<RaidAttacker>(32);
        m_projectiles = new List<RaidProjectile>(32);
        m_projectileImpacts = new List<RaidProjectileImpact>(32);
        m_spellVisuals = new List<SpellVisual>(16);
        CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        m_defenders = new List<RaidDefender>(generatorManager.MaxGeneratorsPerGroup);
        // Filling with nulls makes Count equal MaxGeneratorsPerGroup so slots can be assigned by
        // index; capacity alone leaves Count at 0 and m_defenders[roomIndex] would throw. For
        // example, 10 generators per group gives slots 0 to 9.
        for (int i = 0; i < generatorManager.MaxGeneratorsPerGroup; ++i)
        {
            m_defenders.Add(null);
        }

        m_traps = new List<RaidTrap>(generatorManager.MaxGeneratorsPerGroup);
        for (int i = 0; i < generatorManager.MaxGeneratorsPerGroup; ++i)
        {
            m_traps.Add(null);
        }
    }

    /// <summary>
    /// Reconciles every room's slot with the current defense setup. Rooms with no assigned defender
    /// or trap are skipped, so whatever visual they hold stays. rooms.Count must not exceed the
    /// slot count, or indexing a slot throws.
    /// </summary>
    public void RefreshDefendersInEnvironment()
    {
        RoomCollection rooms = EnvironmentManager.Rooms;
        DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
        for (int i = 0; i < rooms.Count; ++i)
        {
            Defender defender = setup.GetAssignedCharacter(m_environmentIndex, i);
            if (defender != null)
            {
                UpdateDefender(defender, i);
            }
        }

        for (int i = 0; i < rooms.Count; ++i)
        {
            Trap trap = setup.GetAssignedTrap(m_environmentIndex, i);
            if (trap != null)
            {
                UpdateTrap(trap, i);
            }
        }
    }

    public void UpdateDefender(Defender defender, int roomIndex)
    {
        RaidDefender raidDefender = m_defenders[roomIndex];
        // Nothing is rebuilt when the slot already holds this same defender and it should still be
        // shown; otherwise the old visual is torn down and a new one may be created.
        if (raidDefender == null || raidDefender.Defender != defender || !defender.ShouldBeShownAsAssigned())
        {
            if (raidDefender != null)
            {
                // The faction count is decremented while the old Defender is still reachable
                // through the component, before the object is destroyed.
                ManagerCollection.Get<FactionsManager>().UpdateDefenderFactions(raidDefender.Defender.FactionAffiliation, FactionsManager.UpdateType.decrement);
                ShowDefender(raidDefender, roomIndex, true);
                // Remove the old defender
                GameObject.Destroy(raidDefender.gameObject);
                // Clearing the slot first means the slot stays null if the new defender is not
                // created below.
                m_defenders[roomIndex] = null;

                ManagerCollection.Get<FactionsManager>().DistributeHpBuff();
                // Faction.Null clears the master-defender assignment for this room.
                ManagerCollection.Get<FactionsManager>().AssignMasterDefender(Faction.Null, roomIndex);
            }

            // A defender is only given a visual when it belongs to the environment currently
            // displayed; a defender for another environment leaves the slot empty.
            if (defender.ShouldBeShownAsAssigned() && defender.EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex)
            {
                // Create the new defender
                raidDefender = CreateRaidDefender(defender, roomIndex);
                m_defenders[roomIndex] = raidDefender;
                ShowDefender(raidDefender, roomIndex);
                // The new faction is counted before the HP buff is redistributed, so the buff
                // reflects this defender.
                ManagerCollection.Get<FactionsManager>().UpdateDefenderFactions(defender.FactionAffiliation, FactionsManager.UpdateType.increment);
                ManagerCollection.Get<FactionsManager>().DistributeHpBuff();
                ManagerCollection.Get<FactionsManager>().AssignMasterDefender(defender.FactionAffiliation, roomIndex);
            }
        }
    }

    public void UpdateTrap(Trap trap, int roomIndex)
    {
        RaidTrap raidTrap = m_traps[roomIndex];
        // Same replacement rule as UpdateDefender, without faction bookkeeping; trap visuals are
        // created whenever the trap is assigned, with no check against the current environment.
        if (raidTrap == null || raidTrap.Trap != trap || !trap.IsAssigned())
        {
            if (raidTrap != null)
            {
                ShowTrap(raidTrap, roomIndex, true);
                GameObject.Destroy(raidTrap.gameObject);
                m_traps[roomIndex] = null;
            }

            if (trap.IsAssigned())
            {
                raidTrap = CreateRaidTrap(trap, roomIndex);
                m_traps[roomIndex] = raidTrap;
                ShowTrap(raidTrap, roomIndex);
            }
        }
    }

    /// <summary>
    /// Instantiates the defender template under the room's defender locator. SetParent with false
    /// keeps the template's local values, SetAsFirstSibling puts it first in the locator's child
    /// order, and the world position, not the local one, is then zeroed.
    /// </summary>
    private RaidDefender CreateRaidDefender(Defender defender, int roomIndex)
    {
        RoomUI room = EnvironmentManager.Rooms.GetRoom(roomIndex);
        Transform defenderLocator = room.RaidLocators.DefenderLocator;
        GameObject defenderObject = GameObject.Instantiate(ManagerCollection.Get<RaidManager>().DefenderTemplate);
        defenderObject.transform.SetParent(defenderLocator, false);
        defenderObject.transform.SetAsFirstSibling();
        defenderObject.transform.position = Vector3.zero;
        RaidDefender raidDefender = defenderObject.GetComponent<RaidDefender>();
        raidDefender.Initialise(defender, room);
        return raidDefender;
    }

    private RaidTrap CreateRaidTrap(Trap trap, int roomIndex)
    {
        RoomUI room = EnvironmentManager.Rooms.GetRoom(roomIndex);
        Transform trapLocator = room.RaidLocators.TrapLocator;
        GameObject trapObject = GameObject.Instantiate(ManagerCollection.Get<RaidManager>().TrapTemplate);
        trapObject.transform.SetParent(trapLocator, false);
        trapObject.transform.SetAsFirstSibling();
        trapObject.transform.position = Vector3.zero;
        RaidTrap raidTrap = trapObject.GetComponent<RaidTrap>();
        raidTrap.Initialise(trap, room);
        return raidTrap;
    }

	/// <summary>
	/// Creates one attacker visual per alive raider, all parented under the raid manager's start
	/// locator. A raider is visible only when its own ShouldShow passes and this environment is the
	/// current one.
	/// </summary>
	public void AddRaiders(Raid raid)
	{
        for (int i = 0; i < raid.RaidingParty.AliveRaiders.Count; ++i)
        {
            GameObject attackerObject = GameObject.Instantiate(ManagerCollection.Get<RaidManager>().AttackerTemplate);
            attackerObject.transform.SetParent(m_raidManager.RaidLocators.StartLocator, false);
            attackerObject.transform.SetAsFirstSibling();
            attackerObject.transform.position = Vector3.zero;
            RaidAttacker raider = attackerObject.GetComponent<RaidAttacker>();
            raider.Initialise(raid.RaidingParty.AliveRaiders[i], raid.RaidingParty);
            raider.SetHealthShowStatus(m_isShowing);
            SetShowState(raider, raider.ShouldShow(m_environmentIndex) && EnvironmentManager.CurrentEnvironmentIndex == m_environmentIndex);
            m_raiders.Add(raider);
            ManagerCollection.Get<FactionsManager>().UpdateRaiderFactions(raider.Raider.FactionAffiliation, FactionsManager.UpdateType.increment);
        }
        // The damage buff is redistributed once, after every new raider has been counted.
        ManagerCollection.Get<FactionsManager>().DistributeDmgBuff();
	}

    public void AddProjectile(Projectile projectile)
    {
        GameObject projectileObject = GameObject.Instantiate(ManagerCollection.Get<RaidManager>().ProjectileTemplate);
        projectileObject.transform.SetParent(m_raidManager.RaidLocators.StartLocator, false);
        projectileObject.transform.SetAsFirstSibling();
        projectileObject.transform.position = Vector3.zero;
        RaidProjectile raidProjectile = projectileObject.GetComponent<RaidProjectile>();
		// Initialise moves the projectile to this start point; it is Vector3.zero when no source
		// character or projectile locator is found.
		Vector3 projectileStart = GetCharacterProjectilePosition(projectile);
        raidProjectile.Initialise(projectile, projectileStart);
        SetShowState(raidProjectile, raidProjectile.ShouldShow(m_environmentIndex) && EnvironmentManager.CurrentEnvironmentIndex == m_environmentIndex);
        m_projectiles.Add(raidProjectile);
    }

    public void AddProjectileImpact(Projectile projectile, Vector3 spawnPosition)
    {
        // Nothing is spawned for a null projectile or one without a target.
        if (projectile == null || projectile.Target == null)
        {
            return;
        }

        CharacterDefinition staticData = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(projectile.Attacker.Definition.ID, false);
        CharacterVisualDefinition visuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(staticData);

        // Attackers whose visuals have no impact template get no impact object, so nothing is
        // added to m_projectileImpacts.
        if (visuals.ProjectileImpactTemplate != null)
        {
            GameObject projectileObject = GameObject.Instantiate(visuals.ProjectileImpactTemplate);
            RaidProjectileImpact raidProjectile = projectileObject.AddComponent(typeof(RaidProjectileImpact)) as RaidProjectileImpact;
            raidProjectile.Initialise(projectile.EnvironmentIndex);
            projectileObject.transform.SetParent(EnvironmentManager.GetFloor(projectile.RoomIndex).RaidLocators.AttackerLocator, false);
            projectileObject.transform.SetAsFirstSibling();
            // spawnPosition is the fallback; it is replaced below when the target's visual is
            // found.
            projectileObject.transform.localPosition = spawnPosition;

            // Match the y and z of the targeted character
            if (projectile.Target is Raider)
            {
                // For a raider target the impact takes the raider's whole local position.
                for (int i = 0; i < m_raiders.Count; ++i)
                {
                    if (m_raiders[i].Character == projectile.Target)
                    {
                        projectileObject.transform.localPosition = m_raiders[i].transform.localPosition;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_defenders.Count; ++i)
                {
                    if (m_defenders[i] == null || m_defenders[i].Character == null)
                    {
                        continue;
                    }

                    // Defender slots may be null, so they are checked before comparing characters.
                    if (m_defenders[i].Character == projectile.Target)
                    {
                        Vector3 position = m_defenders[i].transform.position;
                        Vector3 localPosition = m_defenders[i].transform.localPosition;
                        // Mixes the defender's world x with its local y and z. For world x 3.5 and
                        // local (0, 1.2, -0.5) the impact is placed at local (3.5, 1.2, -0.5).
                        projectileObject.transform.localPosition = new Vector3(position.x, localPosition.y, localPosition.z);
                        break;
                    }
                }
            }

            // Defender attacks face right; every other attacker faces left, done by rotating 180
            // degrees about Y to mirror the effect.
            RaidCharacter.SpawnFacingDirection direction = projectile.Attacker is Defender ? RaidCharacter.SpawnFacingDirection.Right : RaidCharacter.SpawnFacingDirection.Left;
            if (direction == RaidCharacter.SpawnFacingDirection.Left)
            {
                projectileObject.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
            }

            // Impacts are shown on environment match alone, without consulting m_isShowing.
            SetShowState(raidProjectile, EnvironmentManager.CurrentEnvironmentIndex == m_environmentIndex);

            m_projectileImpacts.Add(raidProjectile);
        }
    }

    public void AddSpellVisual(SpellVisual visual)
    {
        m_spellVisuals.Add(visual);
        // Uses the visual's own environment index rather than m_environmentIndex.
        bool show = visual.EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex;
        SetShowState(visual, show);
    }

    public void Show(bool show)
    {
        // Repeated calls with the same value do nothing, so toggles are cheap.
        if (m_isShowing != show)
        {
            m_isShowing = show;
            // Room UI is only touched when this environment is the one displayed.
            if (EnvironmentManager.CurrentEnvironmentIndex == m_environmentIndex)
            {
                RoomCollection rooms = EnvironmentManager.Rooms;
                for (int i = 0; i < rooms.Count; ++i)
                {
                    RaidDefender defender = m_defenders[i];
                    // A null slot is passed on so ShowDefender clears that room's defender UI.
                    ShowDefender(defender, i);
                }
                for (int i = 0; i < rooms.Count; ++i)
                {
                    RaidTrap trap = m_traps[i];
                    ShowTrap(trap, i);
                }
            }

            // This loop runs after ShowDefender and ShowTrap, so m_isShowing overrides the
            // ShouldShow-based state they set.
            for (int i = 0; i < m_defenders.Count; ++i)
            {
                if (m_defenders[i] != null)
                {
                    SetShowState(m_defenders[i], m_isShowing);
                }
            }
            for (int i = 0; i < m_traps.Count; ++i)
            {
                if (m_traps[i] != null)
                {
                    m_traps[i].SetHealthShowStatus(m_isShowing);
                    SetShowState(m_traps[i], m_isShowing);
                }
            }
            for (int i = 0; i < m_raiders.Count; ++i)
            {
                m_raiders[i].SetHealthShowStatus(m_isShowing);
                SetShowState(m_raiders[i], m_isShowing);
            }
            for (int i = 0; i < m_projectiles.Count; ++i)
            {
                SetShowState(m_projectiles[i], m_isShowing);
            }
            for (int i = 0; i < m_spellVisuals.Count; ++i)
            {
                SetShowState(m_spellVisuals[i], m_isShowing);
            }
            for (int i = 0; i < m_projectileImpacts.Count; ++i)
            {
                SetShowState(m_projectileImpacts[i], m_isShowing);
            }
        }
    }

    /// <summary>
    /// Notifies the room's defender UI of the change, with null when the slot is empty; for a live
    /// visual it also sets visibility from ShouldShow and refreshes the UI.
    /// </summary>
    private void ShowDefender(RaidDefender raidDefender, int roomIndex, bool forceStatusOff = false)
    {
        RoomUI room = EnvironmentManager.Rooms.GetRoom(roomIndex);
        if (raidDefender == null)
        {
            room.PurchasedState.DefenderUI.OnDefenderChanged(null, m_environmentIndex, roomIndex);
        }
        else
        {
            room.PurchasedState.DefenderUI.OnDefenderChanged(raidDefender.Defender, m_environmentIndex, roomIndex);
            SetShowState(raidDefender, raidDefender.ShouldShow(m_environmentIndex));
            room.PurchasedState.DefenderUI.Refresh();
        }
    }

    /// <summary>
    /// Trap counterpart of ShowDefender, using OnTrapChanged on the same room UI.
    /// </summary>
    private void ShowTrap(RaidTrap raidTrap, int roomIndex, bool forceStatusOff = false)
    {
        RoomUI room = EnvironmentManager.Rooms.GetRoom(roomIndex);
        if (raidTrap == null)
        {
            room.PurchasedState.DefenderUI.OnTrapChanged(null, m_environmentIndex, roomIndex);
        }
        else
        {
            room.PurchasedState.DefenderUI.OnTrapChanged(raidTrap.Trap, m_environmentIndex, roomIndex);
            SetShowState(raidTrap, raidTrap.ShouldShow(m_environmentIndex));
            room.PurchasedState.DefenderUI.Refresh();
        }
    }

    public void RemoveProjectile(Projectile projectile)
    {
        // Iterating backwards keeps RemoveAt from skipping entries, and every visual wrapping this
        // projectile is removed and destroyed.
        for (int i = m_projectiles.Count - 1; i >= 0; --i)
        {
            if (m_projectiles[i].Projectile == projectile)
            {
                RaidProjectile raidProjectile = m_projectiles[i];
                m_projectiles.RemoveAt(i);
                GameObject.Destroy(raidProjectile.gameObject);
            }
        }
    }

    public void RemoveProjectileImpact(RaidProjectileImpact projectile)
    {
        // Same backward removal as RemoveProjectile, matching the impact component itself.
        for (int i = m_projectileImpacts.Count - 1; i >= 0; --i)
        {
            if (m_projectileImpacts[i] == projectile)
            {
                RaidProjectileImpact impact = m_projectileImpacts[i];
                m_projectileImpacts.RemoveAt(i);
                GameObject.Destroy(impact.gameObject);
            }
        }

    }

    public void RemoveSpellVisual(SpellVisual visual)
    {
        // Only drops the visual from the list; it is neither killed nor destroyed here.
        if (m_spellVisuals.Contains(visual))
        {
            m_spellVisuals.Remove(visual);
        }
    }

    private void SetShowState(MonoBehaviour character, bool show)
    {
        // Unity's overloaded equality also treats a destroyed component as null here.
        if (character == null)
        {
            return;
        }

        Renderer renderer = character.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.enabled = show;
        }

        // Passing true includes inactive children, so renderers under disabled objects are set
        // too; the result also contains the root's own renderer.
        Renderer[] renderers = character.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].enabled = show;
        }

        Graphic graphic = character.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.enabled = show;
        }

        Graphic[] graphics = character.GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < graphics.Length; ++i)
        {
            graphics[i].enabled = show;
        }
    }

    public void CleanUpPostRaid()
    {
        // Spell visuals go first because CleanUpSpellVisuals matches targets against m_raiders,
        // which CleanUpRaiders then empties. Defenders and traps are kept.
        CleanUpSpellVisuals();
        CleanUpRaiders();
        CleanUpProjectiles();
    }

    public void CleanUpAfterPrestige()
    {
        // Unlike CleanUpPostRaid this also destroys defender and trap visuals and refreshes every
        // room's defender UI.
        CleanUpSpellVisuals();
        CleanUpDefenders();
        CleanUpTraps();
        RefreshAllDefenderStatus();
        CleanUpRaiders();
        CleanUpProjectiles();
    }

    public void CleanUpForPvP()
    {
        CleanUpAfterPrestige();
    }

    public void CleanUpDefenders()
    {
        // Slots are set to null but the list keeps its length, so room indexing still works
        // afterwards.
        for (int i = 0; i < m_defenders.Count; ++i)
        {
            if (m_defenders[i] != null)
            {
                ManagerCollection.Get<FactionsManager>().UpdateDefenderFactions(m_defenders[i].Defender.FactionAffiliation, FactionsManager.UpdateType.decrement);
                GameObject.Destroy(m_defenders[i].gameObject);
                m_defenders[i] = null;
            }
        }

        // HP buff is redistributed once after all decrements.
        ManagerCollection.Get<FactionsManager>().DistributeHpBuff();
    }

    public void CleanUpTraps()
    {
        for (int i = 0; i < m_traps.Count; ++i)
        {
            if (m_traps[i] != null)
            {
                GameObject.Destroy(m_traps[i].gameObject);
                m_traps[i] = null;
            }
        }
    }

    public void RefreshAllDefenderStatus()
    {
        // Refreshes each room's defender UI after slots change, covering rooms whose visual was
        // just destroyed.
        RoomCollection rooms = EnvironmentManager.Rooms;
        for (int i = 0; i < rooms.Count; i++)
        {
            rooms.GetRoom(i).PurchasedState.DefenderUI.Refresh();
        }
    }

    private void CleanUpRaiders()
    {
        // Backward iteration allows RemoveAt; entries whose object is already destroyed compare
        // null and are just dropped.
        for (int i = m_raiders.Count - 1; i >= 0; --i)
        {
            if (m_raiders[i] == null)
            {
                m_raiders.RemoveAt(i);
            }
            else
            {
                // Faction decrement happens before the raider is removed and destroyed, while its
                // Raider data is still reachable.
                ManagerCollection.Get<FactionsManager>().UpdateRaiderFactions(m_raiders[i].Raider.FactionAffiliation, FactionsManager.UpdateType.decrement);
                RaidAttacker raider = m_raiders[i];
                m_raiders.RemoveAt(i);
                GameObject.Destroy(raider.gameObject);
            }
        }
        ManagerCollection.Get<FactionsManager>().DistributeDmgBuff();
    }

    private void CleanUpProjectiles()
    {
        // Same backward pattern as CleanUpRaiders, with no faction bookkeeping; impacts are
        // cleared in the second loop.
        for (int i = m_projectiles.Count - 1; i >= 0; --i)
        {
            if (m_projectiles[i] == null)
            {
                m_projectiles.RemoveAt(i);
            }
            else
            {
                RaidProjectile projectile = m_projectiles[i];
                m_projectiles.RemoveAt(i);
                GameObject.Destroy(projectile.gameObject);
            }
        }

        for (int i = m_projectileImpacts.Count - 1; i >= 0; --i)
        {
            if (m_projectileImpacts[i] == null)
            {
                m_projectileImpacts.RemoveAt(i);
            }
            else
            {
                RaidProjectileImpact impact = m_projectileImpacts[i];
                m_projectileImpacts.RemoveAt(i);
                GameObject.Destroy(impact.gameObject);
            }
        }
    }

    private void CleanUpSpellVisuals()
    {
        for (int i = m_spellVisuals.Count - 1; i >= 0; --i)
        {
            bool shouldRemove = false;
            SpellVisual spellVisual = m_spellVisuals[i];
            // A visual whose target is gone is killed and dropped from the list.
            if (spellVisual.Target == null)
            {
                spellVisual.Kill();
                shouldRemove = true;
            }

            if (!shouldRemove)
            {
                // A visual targeting a raider that is about to be cleaned up is killed and
                // dropped.
                for (int j = 0; j < m_raiders.Count; ++j)
                {
                    if (m_raiders[j].Character == spellVisual.Target)
                    {
                        spellVisual.Kill();
                        shouldRemove = true;
                        break;
                    }
                }
            }

            if (!shouldRemove)
            {
                // Visuals targeting a defender, directly or through
                // FollowFloorSpellLocation.FollowTarget, are killed, but shouldRemove is left
                // unchanged here, so their entry stays in the list.
                for (int j = 0; j < m_defenders.Count; ++j)
                {
                    if (m_defenders[j] != null && m_defenders[j].Character == spellVisual.Target)
                    {
                        spellVisual.Kill();
                        break;
                    }

                    if (m_defenders[j] != null && spellVisual.Target is FollowFloorSpellLocation && m_defenders[j].Character == (spellVisual.Target as FollowFloorSpellLocation).FollowTarget)
                    {
                        spellVisual.Kill();
                        break;
                    }
                }
            }

            if (shouldRemove)
            {
				m_spellVisuals.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Builds a projectile start point from the attacker's projectile locator: world x of the
    /// locator, its local y, and the character's local z. For locator world x 2.0, local y 0.8 and
    /// character local z -1 the result is (2.0, 0.8, -1).
    /// </summary>
    private Vector3 GetCharacterProjectilePosition(Projectile projectile)
    {
		if (projectile.Attacker is Defender)
		{
			// Defender attackers are found by the projectile's room slot; an empty slot or missing
			// locator falls through to the raider lookup.
			RaidDefender defender = m_defenders[projectile.RoomIndex];
			if (defender != null)
			{
				GameObject locator = defender.VisualComponents.Locators.Projectile;
				if (locator != null)
				{
                    Vector3 position = locator.transform.position;
                    Vector3 localPosition = locator.transform.localPosition;
                    Vector3 parentLocalPosition = defender.transform.localPosition;
                    return new Vector3(position.x, localPosition.y, parentLocalPosition.z);
				}
			}
		}

        RaidCharacter raider = GetRaider(projectile.Attacker);
        if (raider != null)
        {
            GameObject locator = raider.VisualComponents.Locators.Projectile;
            if (locator != null)
            {
                Vector3 position = locator.transform.position;
                Vector3 localPosition = locator.transform.localPosition;
                Vector3 parentLocalPosition = raider.transform.localPosition;
                return new Vector3(position.x, localPosition.y, parentLocalPosition.z);
            }
        }

        // Returned when neither a defender nor a raider visual with a projectile locator is found.
        return Vector3.zero;
    }

    /// <summary>
    /// Linear search returning the first raider visual for this character, or null.
    /// </summary>
    private RaidCharacter GetRaider(Character character)
    {
        for (int i = 0; i < m_raiders.Count; ++i)
        {
            if (m_raiders[i] != null && m_raiders[i].Character == character)
            {
                return m_raiders[i];
            }
        }

        return null;
    }
}
