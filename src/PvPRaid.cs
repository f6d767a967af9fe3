/*
 * A PvP raid in which the player attacks a PvPRaidSetup under a time limit. Begin sets up the
 * raiding party, timer and room count. Each Update counts the timer down, advances the party and
 * recomputes the room reached. The raid then becomes Completing once it is won or lost, or
 * Rampaging when no living defender is left ahead. Each Update then raises RaidManager's
 * OnRaidStatusUpdated, which EnvironmentRaidManager uses to award keys and, on Rampaging, to run
 * the victory scroll.
 */
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

public class PVPRaid : Raid
{
    private PvPRaidSetup m_raidSetup;

    private bool m_playerIsAttacker;
    private bool m_hasTimeLimit;
    private float m_timeRemaining;
    private List<SpellCard> m_spellCards;

    public PvPRaidSetup RaidSetup { get { return m_raidSetup; } }
    public override bool PlayerIsAttacker { get { return m_playerIsAttacker; } }
    public int MaxRooms { get; private set; }
    public float TimeRemaining { get { return m_timeRemaining; } }
    public List<SpellCard> SpellCards { get { return m_spellCards; } }

    public override bool IsPvP()
    {
        return true;
    }

    public void Begin(List<Character> raiders, List<SpellCard> spellCards, RaidingParty raidingParty, PvPRaidSetup environment)
    {
        BeginBasic(raidingParty, environment, false);
        m_raidSetup = environment;
        m_spellCards = spellCards;
        m_hasTimeLimit = true;
        m_timeRemaining = environment.TimeLimit;
        m_playerIsAttacker = true;

        // The room count equals the generators per group, so a full run reaches every room slot of
        // the environment.
        MaxRooms = ManagerCollection.Get<CurrencyGeneratorManager>().MaxGeneratorsPerGroup;

        m_raidingParty.BeginPvPRaid(raiders, environment);
    }

    public override void Update(double deltaTime)
    {
        if (m_hasTimeLimit)
        {
            if (m_timeRemaining > 0f)
            {
                m_timeRemaining -= (float)deltaTime;
                // When the timer crosses zero it is clamped to 0 and each alive raider is killed;
                // IsDefeated then reports defeat once no raider remains alive.
                if (m_timeRemaining <= 0f)
                {
                    // Out of time
                    m_timeRemaining = 0f;
                    for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
                    {
                        var raider = m_raidingParty.AliveRaiders[i];
                        raider.Kill();
                    }
                }
            }
        }

        m_timeElapsed += (float)deltaTime;

        m_raidingParty.Update(deltaTime, CurrentState == State.Raiding);

        // The room index is updated before the finish checks, so victory and rampaging use this
        // frame's progress.
        DetermineRoomIndexReached();
        if (CurrentState != State.Complete)
        {
            if (IsFinished())
            {
                CurrentState = State.Completing;
                VictoryAnimation();
            }
            else if (m_playerIsAttacker)
            {
                // No defenders left?
                // We're rampaging now
                bool anyRoomWithDefnder = false;
                var generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
                // Looks for a living defender in the room reached or any later room; finding none
                // switches the raid to Rampaging.
                for (int i = RoomIndexReached; i < generatorManager.MaxGeneratorsPerGroup; i++)
                {
                    var defender = ManagerCollection.Get<CharacterManager>().GetDefender(Environment.Index, i);
                    if (defender != null && defender.IsAlive())
                    {
                        anyRoomWithDefnder = true;
                        break;
                    }
                }

                if (!anyRoomWithDefnder)
                    CurrentState = State.Rampaging;
            }
        }

        // Raised on every Update whatever the state, so listeners see each frame's progress.
        if (ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated != null)
            ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated.Invoke(this);
    }

    public override bool IsDefeated()
    {
        bool defeated = (m_raidingParty.AliveRaiders.Count == 0);
        return defeated;
    }

    /// <summary>
    /// A quick victory always wins. As attacker, a completed raid that was not forfeited wins once
    /// RoomIndexReached is above MaxRooms / 2 in integer division: with MaxRooms 7 the half is 3,
    /// so reaching room 4 wins. Otherwise the attacker wins only by reaching MaxRooms. When the
    /// player is not the attacker, victory needs at least one alive raider, with every alive raider
    /// in ReachedEnd.
    /// </summary>
    public override bool IsVictorious()
    {
        if (CurrentState == State.QuickVictory)
            return true;

        if (m_playerIsAttacker)
        {
            if (CurrentState == State.Complete)
            {
                var attackManager = ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager;
                if (attackManager.DidForfeit)
                    return false;

                bool scoreHigherThanHalfwayMark = (RoomIndexReached > MaxRooms / 2);
                if (scoreHigherThanHalfwayMark)
                    return scoreHigherThanHalfwayMark;
            }

            if (m_hasTimeLimit && m_timeRemaining < 0f)
            {
                // Out of time
                return false;
            }

            return RoomIndexReached >= MaxRooms;
        }

        bool victory = (m_raidingParty.AliveRaiders.Count > 0);
        for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
        {
            var raider = m_raidingParty.AliveRaiders[i];
            victory &= (raider.CurrentState == Raider.State.ReachedEnd);
        }

        return victory;
    }

    bool IsFinished()
    {
        bool finished = IsVictorious() || IsDefeated();
        return finished;
    }

    public override void CleanUp()
    {
        base.CleanUp();
        m_raidSetup = null;
    }

    /// <summary>
    /// Leaves two seconds on the clock rather than zero, so the raid ends through the normal
    /// countdown in Update.
    /// </summary>
    public void SkipTimer()
    {
        m_timeRemaining = 2f;
    }
}
