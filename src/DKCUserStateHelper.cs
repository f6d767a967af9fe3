using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.Core;
using MelriLor.Core.Storage;

public static class DKCUserStateHelper
{
	/// <summary>
	/// Money values are stored as formatted strings while counts stay as numbers; keys beginning
	/// with "lt:" hold lifetime totals.
	/// </summary>
	public static string CreateJSON()
	{
		// Total seconds are divided by 3600 to give hours, so 7200 seconds becomes 2.
		string text = (SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600.0).CurrencyToString() as string;
		string text2 = SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.CurrencyToString() as string;
		string text3 = SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.CurrencyToString() as string;
		string text4 = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value.CurrencyToString() as string;
		string text5 = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value.CurrencyToString() as string;
		Dictionary<string, object> json = new Dictionary<string, object>
		{
			{
				"lt:Hours",
				text
			},
			{
				"lt:Purchases",
				SingletonInstance<LifetimeStats>.Instance.LifetimePurchases
			},
			{
				"lt:PrestigeCurrency",
				text2
			},
			{
				"lt:PremiumCurrency",
				text3
			},
			{
				"lt:PrestigeCount",
				SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges
			},
			{
				"PrestigeCurrency",
				text4
			},
			{
				"PremiumCurrency",
				text5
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
	/// Eight comma-separated fields in a fixed order with no header, so any reader depends on that
	/// order.
	/// </summary>
	public static string CreateCSV()
	{
		string text = string.Empty;
		// "e2" with the invariant culture gives fixed scientific form, so 1234.5 becomes
		// "1.23e+003" and no locale can insert a comma that would split a field.
		text = text + (SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600.0).ToString("e2", CultureInfo.InvariantCulture) + ",";
		text = text + SingletonInstance<LifetimeStats>.Instance.LifetimePurchases + ",";
		text = text + SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges + ",";
		text = text + SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";
		// The gap between lifetime earnings and the current wallet, taken as absolute; for 500
		// earned and 120 held it is 380.
		double num = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value);
		text = text + num.ToString("e2", CultureInfo.InvariantCulture) + ",";
		text = text + SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";
		num = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value);
		text = text + num.ToString("e2", CultureInfo.InvariantCulture) + ",";
		text += SingletonInstance<LifetimeStats>.Instance.TotalSecondsTravelledBackwards.ToString("e2", CultureInfo.InvariantCulture);
		return text;
	}

	private static List<Dictionary<string, object>> CreateMonsterData()
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		List<Defender> defenders = ManagerCollection.Get<CharacterManager>().Defenders;
		for (int i = 0; i < defenders.Count; i++)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["Id"] = defenders[i].Definition.ID;
			dictionary["Lv"] = defenders[i].Level;
			list.Add(dictionary);
		}
		return list;
	}

	private static List<Dictionary<string, object>> CreateRelicData()
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		List<Artifact> artifacts = ManagerCollection.Get<ArtifactManager>().Artifacts;
		for (int i = 0; i < artifacts.Count; i++)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["Id"] = artifacts[i].Definition.ID;
			dictionary["Lv"] = artifacts[i].Level;
			list.Add(dictionary);
		}
		return list;
	}
}
