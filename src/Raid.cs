/*
 * Base for a single raid: subclasses supply the per-frame Update, the victory test and which side
 * the player is on, while this class holds the raiding party, environment, state and win
 * condition. BeginBasic starts a raid in the Starting state and, unless auditing, moves factions
 * to the raid faction's rooms. CleanUp returns the state to Inactive and moves factions back using
 * GetFaction. QuickVictory sets its state before computing the furthest room reached and playing
 * the end-of-raid animations.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Raid
{
    public enum State
    {
        Inactive,

        Starting,
        Raiding,
        Rampaging,

        QuickVictory,
        Completing,
        Complete
    }

    public enum WinState
    {
        None,
        Win,
        Loss,
        Forfeit,
        Conflict
    }

    public RaidingParty RaidingParty { get { return m_raidingParty; } }
    public IRaidEnvironment Environment { get { return m_environment; } }
    public State CurrentState { get; set; }
    public abstract bool PlayerIsAttacker { get; }
    public WinState WinCondition { get { return m_winCondition; } }
    public abstract bool IsPvP();
    public int RoomIndexReached { get; protected set; }
    public float TimeElapsed { get { return m_timeElapsed; } }

    public int PlayersRemainingAlive { get { return m_raidingParty.AliveRaiders.Count; } }
    /// <summary>
    /// Counts hits taken by dead raiders as well as living ones.
    /// </summary>
    public int RaidingPartyHits
    {
        get
        {
            int raidingPartyHits = 0;

            for (int i = 0; i < m_raidingParty.AliveRaiders.Count; ++i)
            {
                raidingPartyHits += m_raidingParty.AliveRaiders[i].HitsTaken;
            }

            for (int i = 0; i < m_raidingParty.DeadRaiders.Count; ++i)
            {
                raidingPartyHits += m_raidingParty.DeadRaiders[i].HitsTaken;
            }

            return raidingPartyHits;
        }
    }

    protected RaidingParty m_raidingParty;
    protected IRaidEnvironment m_environment;
    protected float m_timeElapsed;
    protected WinState m_winCondition;

    protected void BeginBasic(RaidingParty raidingParty, IRaidEnvironment environment, bool isAudit = false)
    {
        CurrentState = State.Starting;
        m_raidingParty = raidingParty;
        m_environment = environment;
        // -1 is the floor DetermineRoomIndexReached raises from; its normal branch only ever
        // increases the value.
        RoomIndexReached = -1;

        //Move factions to the new room index
        if (!isAudit)
        {
            ManagerCollection.Get<FactionsManager>().UpdateFactionRooms(ManagerCollection.Get<FactionsManager>().GetRaidFaction());
        }
    }

    public abstract void Update(double deltaTime);

    /// <summary>
    /// Defeat means no raider is left alive; subclasses may override this.
    /// </summary>
    public virtual bool IsDefeated()
    {
        bool raidersAreDefeated = m_raidingParty.AliveRaiders.Count == 0;
        return raidersAreDefeated;
    }

    public abstract bool IsVictorious();

    bool IsFinished()
    {
        bool ended = IsVictorious() || IsDefeated();
        return ended;
    }

    public void QuickVictory()
    {
        // State must be set first, because DetermineRoomIndexReached branches on QuickVictory.
        CurrentState = State.QuickVictory;
        DetermineRoomIndexReached();
        VictoryAnimation();
    }

    protected void DetermineRoomIndexReached()
    {
        // This function needs to run after the desired win state has been reached.
        if (CurrentState != State.QuickVictory)
        {
            // Normal branch: takes the highest room among living raiders, counting a raider that
            // reached the end as one room further. Example: raiders in room 2 and room 3, the
            // latter at ReachedEnd, give 4. Dead raiders are ignored.
            for (int i = 0; i < m_raidingParty.AliveRaiders.Count; i++)
            {
                Raider testRaider = m_raidingParty.AliveRaiders[i];
                int target;
                if (testRaider.CurrentState != Raider.State.ReachedEnd)
                {
                    target = testRaider.RoomIndex;
                }
                else
                {
                    target = testRaider.RoomIndex + 1;
                }

                if (target > RoomIndexReached)
                {
                    RoomIndexReached = target;
                }
            }
        }
        else
        {
            // if the player has won the battle, we set the maximum room reached that can be progressed to, capped by the floors we have unlocked
            // this will not match the player's floor report unless they have unlocked all floors
            if (m_raidingParty.AliveRaiders.Count > 0)
            {
                // Quick-victory branch: walks forward from the current value while that floor is
                // unlocked, so it stops on the first locked index; with no living raiders the
                // value is left as it was.
                while (m_environment.FloorIsUnlocked(RoomIndexReached))
                {
                    RoomIndexReached++;
                }
            }
        }
    }

    protected void VictoryAnimation()
    {
        if (PlayerIsAttacker)
        {
            if (IsVictorious())
            {
                // Victory values are spread over 0.85 × (living raiders / 9) plus a 0.05 base,
                // with the last raider in the list getting the smallest. Example with 4 raiders:
                // span ≈ 0.378, so i = 0 gets ≈ 0.428 and i = 3 gets 0.05; a lone raider gets ≈
                // 0.144.
                float animLength = m_raidingParty.AliveRaiders.Count / 9.0f;
                animLength *= 0.85f;

                float offset = 0.05f;
                for (int i = 0; i < m_raidingParty.AliveRaiders.Count; ++i)
                {
                    m_raidingParty.AliveRaiders[i].JumpToBottom();

                    // The guard avoids dividing by zero when only one raider is alive.
                    float position = m_raidingParty.AliveRaiders.Count > 1 ? (float)i / (float)(m_raidingParty.AliveRaiders.Count - 1) : 0.0f;
                    position = 1.0f - position;
                    position = offset + (position * animLength);

                    m_raidingParty.AliveRaiders[i].Victory(position);
                }
            }
            else
            {
                // Attacking player lost: living defenders of the current defense setup celebrate
                // instead.
                DefenseSetup defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
                List<Defender> defenders = defenseSetup.Defenders;
                for (int i = 0; i < defenders.Count; ++i)
                {
                    Defender defender = defenders[i];
                    if (defender.IsAlive())
                    {
                        defender.Victory();
                    }
                }
            }
        }
        else
        {
            // Player defending: defenders celebrate only when the raiders have not won; a raider
            // win plays nothing here.
            if (!IsVictorious())
            {
                DefenseSetup defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
                List<Defender> defenders = defenseSetup.Defenders;
                for (int i = 0; i < defenders.Count; ++i)
                {
                    Defender defender = defenders[i];
                    if (defender.IsAlive())
                    {
                        defender.Victory();
                    }
                }
            }
        }
    }

    public void SetWinCondition(WinState condition)
    {
        m_winCondition = condition;
    }

    /// <summary>
    /// Only the win condition, environment and state are reset before factions move back; the
    /// raiding party and RoomIndexReached keep their values.
    /// </summary>
    public virtual void CleanUp()
    {
        m_winCondition = WinState.None;
        m_environment = null;
        CurrentState = State.Inactive;
        ManagerCollection.Get<FactionsManager>().UpdateFactionRooms(ManagerCollection.Get<FactionsManager>().GetFaction());
    }
}
