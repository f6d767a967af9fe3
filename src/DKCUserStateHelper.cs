/*
 * Builds snapshots of the player's account state from the lifetime stats, the profile wallets, the
 * defenders and the artifacts. CreateJSON nests per-monster and per-relic lists into a dictionary
 * and serializes it with Json.Serialize. CreateCSV writes a flat line of eight numeric fields.
 * Both read the singletons at the moment they are called, so the output reflects the current
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.Core;
using MelriLor.Core.Storage;

public static class DKCUserStateHelper
{
	public static string CreateJSON()
	{
		// Play time is converted from seconds to hours, so 7200 seconds becomes 2.
		string hours = (SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600.0).CurrencyToString();
		string lifetimePrestigeCurrency = SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.CurrencyToString();
		string lifetimePremiumCurrency = SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.CurrencyToString();
		string prestigeCurrency = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value.CurrencyToString();
		string premiumCurrency = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value.CurrencyToString();
		// Keys prefixed with "lt:" hold lifetime totals, and the unprefixed currency keys hold
		// current wallet balances. Purchases and prestige counts stay raw numbers, while the
		// currency values are preformatted strings.
		Dictionary<string, object> json = new Dictionary<string, object>
		{
			{
				"lt:Hours",
				hours
			},
			{
				"lt:Purchases",
				SingletonInstance<LifetimeStats>.Instance.LifetimePurchases
			},
			{
				"lt:PrestigeCurrency",
				lifetimePrestigeCurrency
			},
			{
				"lt:PremiumCurrency",
				lifetimePremiumCurrency
			},
			{
				"lt:PrestigeCount",
				SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges
			},
			{
				"PrestigeCurrency",
				prestigeCurrency
			},
			{
				"PremiumCurrency",
				premiumCurrency
			},
			{
				"Monsters",
				CreateMonsterData()
			},
			{
				"Relics",
				CreateRelicData()
			}
		};
		return Json.Serialize(json);
	}

	/// <summary>
	/// The fields come in a fixed order with no header row and no trailing comma: hours, purchases,
	/// prestiges, lifetime premium, premium gap, lifetime prestige, prestige gap, and seconds
	/// travelled backwards.
	/// </summary>
	public static string CreateCSV()
	{
		string csv = string.Empty;
		// The invariant culture keeps the decimal separator as '.', so no field can add a stray
		// comma. Two hours formats as "2.00e+000".
		csv = csv + (SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600.0).ToString("e2", CultureInfo.InvariantCulture) + ",";
		csv = csv + SingletonInstance<LifetimeStats>.Instance.LifetimePurchases + ",";
		csv = csv + SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges + ",";
		csv = csv + SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";
		// The gap is the absolute difference between the lifetime amount earned and the current
		// wallet balance.
		double gap = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value);
		csv = csv + gap.ToString("e2", CultureInfo.InvariantCulture) + ",";
		csv = csv + SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";
		gap = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value);
		csv = csv + gap.ToString("e2", CultureInfo.InvariantCulture) + ",";
		csv += SingletonInstance<LifetimeStats>.Instance.TotalSecondsTravelledBackwards.ToString("e2", CultureInfo.InvariantCulture);
		return csv;
	}

	/// <summary>
	/// Produces one {Id, Lv} entry per defender, in the same order as the manager's list. An empty
	/// list serializes as an empty array.
	/// </summary>
	private static List<Dictionary<string, object>> CreateMonsterData()
	{
		List<Dictionary<string, object>> monsters = new List<Dictionary<string, object>>();
		List<Defender> defenders = ManagerCollection.Get<CharacterManager>().Defenders;
		for (int i = 0; i < defenders.Count; i++)
		{
			Dictionary<string, object> monster = new Dictionary<string, object>();
			monster["Id"] = defenders[i].Definition.ID;
			monster["Lv"] = defenders[i].Level;
			monsters.Add(monster);
		}
		return monsters;
	}

	/// <summary>
	/// Mirrors CreateMonsterData for artifacts, writing each one's definition ID and level.
	/// </summary>
	private static List<Dictionary<string, object>> CreateRelicData()
	{
		List<Dictionary<string, object>> relics = new List<Dictionary<string, object>>();
		List<Artifact> artifacts = ManagerCollection.Get<ArtifactManager>().Artifacts;
		for (int i = 0; i < artifacts.Count; i++)
		{
			Dictionary<string, object> relic = new Dictionary<string, object>();
			relic["Id"] = artifacts[i].Definition.ID;
			relic["Lv"] = artifacts[i].Level;
			relics.Add(relic);
		}
		return relics;
	}
}
