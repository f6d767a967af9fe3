/*
 * Runs an audit, a raid against the player that is never PvP. Begin resets the stolen total and
 * elapsed time and starts the raiding party. Update is called each tick: it advances the party,
 * steals soft currency once per raider that reaches the end, and switches to Completing once the
 * raid is won or lost. The RaidManager status callback fires on every update, and chests are
 * peeked or taken through AuditManager's chest store for this raid.
 */
using UnityEngine;
using MelriLor.Core;


public class Audit : Raid
{
	private PvPRaidSetup m_raidSetup;
	private RaidDefinition m_definition;
	private string m_environmentDefinitionID;
	private double m_currencyLost;

	public RaidDefinition Definition 	{		get		{			return m_definition;		}	}
	public string EnvironmentDefinitionID 	{		get		{			return m_environmentDefinitionID;		}	}
	public double CurrencyLost 	{		get		{			return m_currencyLost;		}	}

	public override bool PlayerIsAttacker 	{		get		{			return false;		}	}

	public override bool IsPvP()
	{
		return false;
	}

	public void Begin(RaidDefinition raidDefinition, int levelOffset,RaidingParty raidingParty, Clicker.Core.CurrencyGeneratorGroup environment)
	{
		BeginBasic(raidingParty, environment, true);
		m_definition = raidDefinition;
		m_environmentDefinitionID = raidDefinition.LocationId;
		m_currencyLost = 0.0;
		m_timeElapsed = 0.0f;
		m_raidingParty.BeginRaid(raidDefinition, levelOffset, environment);
	}

	public override void Update(double deltaTime)
	{
		m_timeElapsed += (float)deltaTime;

		m_raidingParty.Update(deltaTime, CurrentState == State.Raiding);

		DetermineRoomIndexReached();

		if (CurrentState != State.Complete && CurrentState != State.Completing)
		{
			// HasStolenCurrency is set before the steal, so each raider triggers at most one steal
			// attempt. This holds even when StealSoftCurrency returns early because the state
			// isn't Raiding.
			for (int i = 0; i < m_raidingParty.AliveRaiders.Count; ++i)
			{
				Raider raider = m_raidingParty.AliveRaiders[i];
				if (raider.CurrentState == Raider.State.ReachedEnd && !raider.HasStolenCurrency)
				{
					raider.HasStolenCurrency = true;
					StealSoftCurrency();
				}
			}

			// Victory and defeat both lead to Completing and the same VictoryAnimation call.
			if (IsFinished())
			{
				CurrentState = State.Completing;
				VictoryAnimation();
			}
		}

		if (ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated != null)
		{
			ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated.Invoke(this);
		}
	}

	public override bool IsDefeated()
	{
		bool defeated = m_raidingParty.AliveRaiders.Count == 0;

		return defeated;
	}

	public override bool IsVictorious()
	{
		if (CurrentState == State.QuickVictory)
		{
			return true;
		}

		// Starts false for an empty party, so a wiped party is never victorious; otherwise every
		// alive raider must have reached the end.
		bool victorious = m_raidingParty.AliveRaiders.Count > 0;
		for (int i = 0; i < m_raidingParty.AliveRaiders.Count; ++i)
		{
			Raider raider = m_raidingParty.AliveRaiders[i];
			victorious &= raider.CurrentState == Raider.State.ReachedEnd;
		}

		return victorious;
	}

	private bool IsFinished()
	{
		bool finished = IsVictorious() || IsDefeated();

		return finished;
	}

	public override void CleanUp()
	{
		base.CleanUp();
		m_definition = null;
	}

	/// <summary>
	/// Takes EnemyGoldStealPercentage of the wallet only if more than 1 would remain. With 1000 and
	/// 0.1 it takes 100 and leaves 900; with 1.05 and 0.1 it would leave 0.945, so nothing is
	/// taken.
	/// </summary>
	public void StealSoftCurrency()
	{
		if(CurrentState != State.Raiding)
		{
			return;
		}

		RaidValues raidValues = ManagerCollection.Get<AuditManager>().RaidValues;
		Wallet softCurrency = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency);
		
		double percentage = softCurrency.Value * raidValues.EnemyGoldStealPercentage;

		if(softCurrency.Value - percentage > 1)
		{
			SingletonInstance<UserInterfaceManager>.Instance.TopBar.PlayCurrencyStolen(percentage.CurrencyToString());
			softCurrency.Add(-percentage, EconomyTracking.Context.Raid_Steal);
			m_currencyLost += percentage;
		}
	}

	public Chest GetCurrentChest()
	{
		return ManagerCollection.Get<AuditManager>().Chests.PeekCurrentChest(this);
	}

	public Chest TakeCurrentChest()
	{
		return ManagerCollection.Get<AuditManager>().Chests.TakeCurrentChest(this);
	}
}
