using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Clicker.Core;
using Fabric.Crashlytics;
using MelriLor.Core;
using MelriLor.Core.Collections;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using MelriLor.PCubed.Services;
using static MelriLor.PCubed.Services.Message;
using UnityEngine;

/// <summary>
/// Static helpers for inbox messages: building client-side test and support messages, applying
/// debug commands, granting rewards, checking version and country requirements, and exporting
/// diagnostic snapshots.
/// </summary>
public class InboxManagerHelpers
{
	public class GeneratorInfo : SerializableDictionary<string, string>
	{
	}

	public const string GeneratorInfoFileName = "GeneratorInfo.data";

	public const string KVSFileName = "KVS.data";

	private static char[] m_skipRegex = " \n\t,|".ToCharArray();

	public static GeneratorInfo GetCurrentGeneratorInfo()
	{
		CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
		DateTime utcNow = DKCTime.UtcNow;
		double timestamp = DKCTime.ToTimestamp(utcNow);
		GeneratorInfo generatorInfo = new GeneratorInfo();
		generatorInfo.Add("DateTime Collected", $"{utcNow.ToLongDateString()} @ {utcNow.ToLongTimeString()}\n{timestamp}");
		string locationNamePrefix = "Global";
		AddDebugMultipliers(currencyGeneratorManager.ValueMultipliers, currencyGeneratorManager.SpeedMultipliers, locationNamePrefix, timestamp, generatorInfo);
		// Keys are built from the location and room names. The dictionary's Add throws if two
		// translated names collide.
		for (int i = 0; i < currencyGeneratorManager.GeneratorGroupsUnlocked; i++)
		{
			CurrencyGeneratorGroup currencyGeneratorGroup = currencyGeneratorManager.GetCurrencyGeneratorGroup(i);
			string locationNamePrefix2 = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(i));
			AddDebugMultipliers(currencyGeneratorGroup.ValueMultipliers, currencyGeneratorGroup.SpeedMultipliers, locationNamePrefix2, timestamp, generatorInfo);
			double trophyMultiplier = currencyGeneratorGroup.GetTrophyMultiplier();
			// A trophy multiplier of 1.0 or less has no effect and is left out.
			if (trophyMultiplier > 1.0)
			{
				string value = DebugMultiplierString(trophyMultiplier, trophyMultiplier, DKCTime.ToTimestamp(DateTime.MinValue), DKCTime.ToTimestamp(DateTime.MaxValue), timestamp, MultiplierTypes.Trophy, isDone: false);
				generatorInfo.Add($"{locationNamePrefix2} Trophy ValueMultiplier", value);
			}
			for (int j = 0; j < currencyGeneratorGroup.CountUnlockedGenerators(); j++)
			{
				CurrencyGenerator generator = currencyGeneratorGroup.GetGenerator(j);
				string locationNamePrefix3 = $"{Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(i))} @ {Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(i, j))}";
				AddDebugMultipliers(generator.ValueMultipliers, generator.SpeedMultipliers, locationNamePrefix3, timestamp, generatorInfo);
			}
		}
		return generatorInfo;
	}

	private static string DebugMultiplierString(CurrencyGeneratorMultiplier multiplier, double now)
	{
		double value = multiplier.GetValue(multiplier.StartTime);
		double value2 = multiplier.GetValue(now);
		bool isDone = multiplier.IsDone(now);
		return DebugMultiplierString(value, value2, multiplier.StartTime, multiplier.EndTime, now, multiplier.Type, isDone);
	}

	private static string DebugMultiplierString(double value, double valueNow, double startTimeStamp, double endTimeStamp, double now, MultiplierTypes multiplierType, bool isDone)
	{
		DateTime dateTime = DKCTime.ToDateTime(startTimeStamp);
		DateTime dateTime2 = DKCTime.ToDateTime(endTimeStamp);
		string text = string.Empty;
		// Trophy multipliers pass MinValue..MaxValue to mean a permanent range.
		if (dateTime == DateTime.MinValue && dateTime2 == DateTime.MaxValue)
		{
			text = "Time Range: Forever/Permanent";
		}
		else
		{
			double totalSeconds = (dateTime2 - dateTime).TotalSeconds;
			text = $"Time Range: ({$"{dateTime.ToShortDateString()}@{dateTime.ToShortTimeString()}"} , {$"{dateTime2.ToShortDateString()}@{dateTime2.ToShortTimeString()}"})";
			text += $"\nTime Stamp: ({startTimeStamp} , {endTimeStamp})";
			text += $"\nTime Length: {totalSeconds.TimeToString(0)} ({totalSeconds}";
			text += $"\nTime Remaining: {endTimeStamp - now}";
		}
		// A type counts as Online or Offline only when all its flag bits fall inside that mask. It
		// can be both, or neither.
		bool flag = (multiplierType & MultiplierTypes.AllOnline) == multiplierType;
		string arg = (flag ? "Online" : string.Empty);
		bool flag2 = (multiplierType & MultiplierTypes.AllOffline) == multiplierType;
		string arg2 = (flag2 ? "Offline" : string.Empty);
		string text2 = $"Spell Type: {multiplierType}";
		if (flag || flag2)
		{
			text2 = text2 + " - " + arg + " " + arg2;
		}
		// Only {0}..{3} are format slots. The spell type text is interpolated into the format
		// string beforehand, so it must not contain braces.
		string text3 = "Multiplier: {0}\nMultiplier Now: {1}\n" + $"{text2}\n" + "{2}\n" + "IsDone: {3}";
		object value3 = $"{value.CurrencyToString(3, false, false)} ({value:0.##})";
		object value4 = $"{valueNow.CurrencyToString(3, false, false)} ({valueNow:0.##})";
		return string.Format(text3, value3, value4, text, isDone);
	}

	private static List<string> DebugMultipliersString(List<CurrencyGeneratorMultiplier> multipliers, double now)
	{
		List<string> list = new List<string>();
		for (int i = 0; i < multipliers.Count; i++)
		{
			CurrencyGeneratorMultiplier multiplier = multipliers[i];
			string item = DebugMultiplierString(multiplier, now);
			list.Add(item);
		}
		return list;
	}

	private static void AddDebugMultipliers(MultiplierCollection valueMultipliers, MultiplierCollection speedMultipliers, string prefix, double now, IDictionary<string, string> container)
	{
		List<string> list = DebugMultipliersString(valueMultipliers.TimedMultipliers, now);
		for (int i = 0; i < list.Count; i++)
		{
			string key = $"{prefix} ValueMultiplier {i + 1}/{list.Count}";
			container.Add(key, list[i]);
		}
		List<string> list2 = DebugMultipliersString(speedMultipliers.TimedMultipliers, now);
		for (int j = 0; j < list2.Count; j++)
		{
			string key2 = $"{prefix} SpeedMultiplier {j + 1}/{list2.Count}";
			container.Add(key2, list2[j]);
		}
	}

	public static void SaveGeneratorInfoLocally(string fileName)
	{
		GeneratorInfo currentGeneratorInfo = GetCurrentGeneratorInfo();
		string text = GeneratorInfoSavePath(fileName);
		// The save path is stored in the snapshot itself, so a read-back shows where it was
		// written.
		currentGeneratorInfo.Add("Save Path", text);
		// The text is encoded as ASCII, so any non-ASCII characters in the names become '?'.
		byte[] bytes = Encoding.ASCII.GetBytes(JsonUtility.ToJson(currentGeneratorInfo));
		File.WriteAllBytes(text, bytes);
		UnityEngine.Debug.Log("Exported Generator Info to " + text);
	}

	public static string GeneratorInfoSavePath(string fileName)
	{
		return UnityEngine.Application.persistentDataPath + "/" + fileName;
	}

	public static GeneratorInfo GetSavedGeneratorInfo(string fileName)
	{
		try
		{
			string text = UnityEngine.Application.persistentDataPath + "/" + fileName;
			if (File.Exists(text))
			{
				byte[] bytes = File.ReadAllBytes(text);
				if (bytes != null)
				{
					string json = Encoding.ASCII.GetString(bytes);
					return JsonUtility.FromJson<GeneratorInfo>(json);
				}
			}
		}
		catch (IOException)
		{
		}
		// A missing file, an I/O failure or unreadable content gives null. JsonUtility parse
		// errors are not caught.
		return null;
	}

	public static ClientOnlyInboxMessage FakeDefenceMessage(int defenceKeys)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake Defense Message");
		dictionary.Add(InboxManager.Fields.RaidedScore, defenceKeys);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.Raided, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeDailyLoginMessage(string type)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake DailyLogin Message");
		dictionary.Add(InboxManager.Fields.DailyLoginEventType, type);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.DailyLoginEvent, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeDeepLinkMessage(string link)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake DeepLink Message");
		dictionary.Add(InboxManager.Fields.DeepLink, link);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.ExternalDeeplink, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static IInboxMessage FakeExportKVSLocallyMessage()
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake Export KVS Message");
		dictionary.Add(InboxManager.Fields.Command, 2);
		dictionary.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
		dictionary.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
		dictionary.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
		// Command 2 is stored as a number and, going by this message's body text, exports the
		// profile store when it is collected.
		LocalInboxMessage localInboxMessage = new LocalInboxMessage(InboxMessageType.CommandMessage, 0, 0, dictionary);
		localInboxMessage.RecipientType = MessageRecipientType.User;
		localInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
		localInboxMessage.GUID = Guid.NewGuid().ToString();
		return localInboxMessage;
	}

	public static IInboxMessage FakeExportGeneratorInfoLocallyMessage()
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake Export Generator Info Message");
		// Command 3 exports generator info on collect.
		dictionary.Add(InboxManager.Fields.Command, 3);
		dictionary.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
		dictionary.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
		dictionary.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
		LocalInboxMessage localInboxMessage = new LocalInboxMessage(InboxMessageType.CommandMessage, 0, 0, dictionary);
		localInboxMessage.RecipientType = MessageRecipientType.User;
		localInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
		localInboxMessage.GUID = Guid.NewGuid().ToString();
		return localInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeCustomerMessageMessage(double softCurrencySeconds = 0.0, int premiumCurrency = 0, int prestigeCurrency = 0, int raidKeysCurrency = 0, string chestID = "0", string defenderIDs = "0", string defenderTypes = "0", string defenderLevels = "0", string defenderDupes = "0", string assignType = "Add")
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake Customer Message");
		dictionary.Add(InboxManager.Fields.SoftCurrency, softCurrencySeconds);
		dictionary.Add(InboxManager.Fields.PremiumCurrency, premiumCurrency);
		dictionary.Add(InboxManager.Fields.PrestigeCurrency, prestigeCurrency);
		dictionary.Add(InboxManager.Fields.RaidKeyCurrency, raidKeysCurrency);
		dictionary.Add(InboxManager.Fields.ChestID, chestID);
		dictionary.Add(InboxManager.Fields.DefenderId, defenderIDs);
		dictionary.Add(InboxManager.Fields.DefenderType, defenderTypes);
		dictionary.Add(InboxManager.Fields.DefenderLevel, defenderLevels);
		dictionary.Add(InboxManager.Fields.DefenderAssignType, assignType);
		dictionary.Add(InboxManager.Fields.DefenderDuplicates, defenderDupes);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage MonthlyCardMessage(string title, string body, string chestId, int daysDurat)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, title);
		dictionary.Add(InboxManager.Fields.Body, body);
		dictionary.Add(InboxManager.Fields.MonthlyCardReward, InboxManager.Fields.ToggleOn);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(daysDurat));
		clientOnlyInboxMessage.SetChest(chestId);
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeCommandMessage(InboxManager.InboxMessageCommand commandType, object parameter, bool autoClaim, bool removeOnCollect)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake Command Message");
		dictionary.Add(InboxManager.Fields.Command, (int)commandType);
		dictionary.Add(InboxManager.Fields.CommandParameter, parameter);
		dictionary.Add(InboxManager.Fields.AutoClaim, autoClaim ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
		dictionary.Add(InboxManager.Fields.RemoveOnCollect, removeOnCollect ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CommandMessage, -1, dictionary);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeLimitedTimeOfferMessage(DateTime endTime, string eventID, string productID)
	{
		IDictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add(InboxManager.Fields.Title, "Fake LimitedTimeOffer Message");
		dictionary.Add(InboxManager.Fields.EventID, eventID);
		dictionary.Add(InboxManager.Fields.ProductID, productID);
		string text = Guid.NewGuid().ToString();
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(text, InboxMessageType.LimitedTimeOffer, 0, dictionary);
		clientOnlyInboxMessage.RecipientType = MessageRecipientType.ClientOnly;
		clientOnlyInboxMessage.SetExpiryDate(endTime);
		// This replaces the GUID that was passed to the constructor with a new one.
		clientOnlyInboxMessage.GUID = Guid.NewGuid().ToString();
		return clientOnlyInboxMessage;
	}

	public static bool AddPlayerXP(IInboxMessage message)
	{
		string text = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (text.Length < 1)
		{
			return false;
		}
		double result = 0.0;
		// When parsing fails the value stays 0, and the command is still applied and reports
		// success. The same holds in SetPlayerLevel and SetSoftCurrency.
		if (!double.TryParse(text, out result))
		{
			DKCLog.Error("Can not parse " + text + " to double");
		}
		PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
		playerLevel.AddXP((int)result);
		return true;
	}

	public static bool SetPlayerLevel(IInboxMessage message)
	{
		string text = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (text.Length < 1)
		{
			return false;
		}
		double result = 0.0;
		if (!double.TryParse(text, out result))
		{
			DKCLog.Error("Can not parse " + text + " to double");
		}
		PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
		// The integer part is the level and the fraction is the XP progress: 12.25 becomes level
		// 12 at 0.25 progress.
		int num = (int)result;
		double xpProgress = result - (double)num;
		playerLevel.SetLevel(num, xpProgress);
		return true;
	}

	public static bool SetSoftCurrency(IInboxMessage message)
	{
		string text = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (text.Length < 1)
		{
			return false;
		}
		double result = 0.0;
		if (!double.TryParse(text, out result))
		{
			DKCLog.Error("Can not parse " + text + " to double");
		}
		SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Set(result);
		return true;
	}

	public static void ExportGeneratorInfo()
	{
		SaveGeneratorInfoLocally("GeneratorInfo.data");
	}

	public static void ExportKVS()
	{
		string text = UnityEngine.Application.persistentDataPath + "/KVS.data";
		KeyValueStorage.Instance.ExportToFile(text);
		DKCLog.Error("Saved to external Storage");
	}

	public static IEnumerator UploadKVS()
	{
		// Every check logs and ends the coroutine. It uploads nothing after getting the service.
		if (App.CurrentLoadStep < App.LoadStep.Done)
		{
			DKCLog.Error("Require everything to be loaded first");
			yield break;
		}
		OnlineServiceManager onlineManager = ManagerCollection.Get<OnlineServiceManager>();
		if (onlineManager.State != OnlineServiceManager.OnlineState.Online)
		{
			DKCLog.Error("Must be online to upload state");
			yield break;
		}
		PrivateUserStateService privateStateService = onlineManager.GetPCubedService<PrivateUserStateService>();
		if (privateStateService == null)
		{
			DKCLog.Error("Can not get PrivateUserStateService from PCubed");
			yield break;
		}
	}

	public static bool ClaimReward(IInboxMessage message)
	{
		// Soft currency in the message counts seconds of income: 30 seconds at 200 per second of
		// online output grants 6000.
		RewardContent rewardContent = new RewardContent(0.0, 0, 0, 0, 0, null, null, null, null);
		double num = SingletonInstance<CurrencyGeneratorManager>.Instance.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline);
		rewardContent.SoftCurrency = message.GetOrNull<double>(InboxManager.Fields.SoftCurrency) * num;
		rewardContent.PremiumCurrency = message.GetOrNull<int>(InboxManager.Fields.PremiumCurrency);
		rewardContent.PrestigeCurrency = message.GetOrNull<int>(InboxManager.Fields.PrestigeCurrency);
		rewardContent.RaidKeysCurrency = message.GetOrNull<int>(InboxManager.Fields.RaidKeyCurrency);
		ChestType type = ChestType.GiftBox;
		ChestMode chestMode = ChestMode.Inbox;
		string chestID = message.Get(InboxManager.Fields.ChestID, string.Empty);
		List<Chest> chests = GetChests(chestID);
		if (chests == null)
		{
			Crashlytics.RecordCustomException("CanNotClaimMessageException", "Something went wrong getting the chests", string.Empty);
			return false;
		}
		// Chests are made before character rewards are resolved, so a bad chest id aborts the
		// claim before any relic is levelled. Relic levels are applied immediately inside that
		// call.
		if (!CreateCharacterRewards(message, rewardContent))
		{
			return false;
		}
		for (int i = 0; i < chests.Count; i++)
		{
			// The first chest sets the type and mode shown for the combined chest, and every
			// chest's contents are merged into one. With no chests, the GiftBox/Inbox defaults
			// stay.
			if (i == 0)
			{
				type = chests[0].Definition.Type;
				chestMode = chests[0].Definition.ChestMode;
			}
			MultiplierTypes desiredType = MultiplierTypes.OnlineSpellOrTrophy;
			RewardContent rewardContent2 = ManagerCollection.Get<RewardManager>().CreateRewardContents(chests[i].Definition.RewardID, desiredType, null);
			if (rewardContent2 != null)
			{
				rewardContent.AddContents(rewardContent2);
			}
		}
		Chest chestToAdd = new FakeChest(rewardContent, type, message.GUID, chestMode);
		ManagerCollection.Get<ChestRewardManager>().ObtainChest(chestToAdd, EconomyTracking.Context.Inbox, null);
		return true;
	}

	private static List<Chest> GetChests(string chestID)
	{
		List<Chest> list = new List<Chest>();
		// A string of one character or fewer yields an empty list, so a single-character chest id
		// is never made and the "0" default means no chest.
		if (chestID.Length > 1)
		{
			// Ids may be separated by spaces, newlines, tabs, commas or pipes, and empty entries
			// are dropped, so "a, b" yields two ids.
			string[] array = chestID.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < array.Length; i++)
			{
				Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(array[i]);
				if (chest == null)
				{
					Crashlytics.RecordCustomException("CanNotClaimMessageException", "Can not get chest with id: '" + array[i] + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
					// One unknown id fails the whole claim: null tells the caller to abort rather
					// than grant a partial set.
					return null;
				}
				list.Add(chest);
			}
		}
		return list;
	}

	public static bool CreateCharacterRewards(IInboxMessage message, RewardContent rewardContent)
	{
		string text = message.Get(InboxManager.Fields.DefenderId, string.Empty).Trim();
		// As with chest ids, one character or fewer (including the "0" default) means there are no
		// character rewards, which is not a failure.
		if (text.Length <= 1)
		{
			return true;
		}
		string text2 = message.Get(InboxManager.Fields.DefenderLevel, "0").Trim();
		string text3 = message.Get(InboxManager.Fields.DefenderDuplicates, "0").Trim();
		string text4 = message.Get(InboxManager.Fields.DefenderType, InboxManager.Fields.DefenderTypeDefender).Trim();
		string[] array = text.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] array2 = text2.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] array3 = text3.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] array4 = text4.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		if (array4 == null || array4.Length == 0)
		{
			Crashlytics.RecordCustomException("CanNotClaimMessageException", "Must have at least 1 type to claim", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
			return false;
		}
		string left = message.Get(InboxManager.Fields.DefenderAssignType, InboxManager.Fields.AssignTypeAdd);
		// Enum.Parse throws on an assign type that does not name a RewardType member. The match is
		// case-sensitive.
		CharacterReward.RewardType type = (CharacterReward.RewardType)Enum.Parse(typeof(CharacterReward.RewardType), left);
		for (int k = 0; k < array.Length; k++)
		{
			string typeText = array4[Mathf.Min(k, array4.Length - 1)];
			if (!IsKnownDefenderType(typeText))
			{
				Crashlytics.RecordCustomException("CanNotClaimMessageException", "Unknown Defender Type '" + typeText + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
				return false;
			}
		}
		for (int i = 0; i < array.Length; i++)
		{
			CharacterReward characterReward = new CharacterReward(array[i].ToLower());
			// Shorter level, duplicate and type lists reuse their last entry: ids "a,b,c" with
			// levels "5" give every id level 5. An empty level or duplicate list throws here.
			characterReward.Levels = int.Parse(array2[Mathf.Min(i, array2.Length - 1)]);
			characterReward.Duplicates = int.Parse(array3[Mathf.Min(i, array3.Length - 1)]);
			characterReward.Type = type;
			string text5 = array4[Mathf.Min(i, array4.Length - 1)];
			if (text5.Equals(InboxManager.Fields.DefenderTypeDefender, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Characters.Add(characterReward);
				continue;
			}
			if (text5.Equals(InboxManager.Fields.DefenderTypeSpellCard, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Spells.Add(characterReward);
				continue;
			}
			if (text5.Equals(InboxManager.Fields.DefenderTypeTrap, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Traps.Add(characterReward);
				continue;
			}
			if (text5.Equals(InboxManager.Fields.DefenderTypeRelic, StringComparison.OrdinalIgnoreCase))
			{
				ArtifactManager artifactManager = ManagerCollection.Get<ArtifactManager>();
				Artifact artifactByID = artifactManager.GetArtifactByID(characterReward.ID);
				if (artifactByID == null)
				{
					DKCLog.Error("Could not find Artifact with ID " + characterReward.ID);
					continue;
				}
				// Relics are applied to the artifact directly instead of being added to the reward
				// content. A level count of 0 leaves the relic untouched, even a locked one.
				if (characterReward.Levels == 0)
				{
					continue;
				}
				int level = artifactByID.Level;
				int num = characterReward.Levels;
				// Add raises the level by Levels: level 3 plus 2 targets 5. Any other assign type
				// treats Levels as the target level itself.
				if (type == CharacterReward.RewardType.Add)
				{
					num += level;
				}
				if (!artifactByID.IsUnlocked)
				{
					artifactManager.UnlockArtifact(artifactByID);
				}
				while (artifactByID.Level < num)
				{
					// The loop stops when levelling fails, so it cannot spin forever.
					if (!artifactManager.LevelArtifact(artifactByID))
					{
						DKCLog.Error($"Could not upgrade artifact from {level} to {num}. Currently at {artifactByID.Level}");
						break;
					}
				}
			}
			else
			{
				Crashlytics.RecordCustomException("CanNotClaimMessageException", "Unknown Defender Type '" + text5 + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
				return false;
			}
		}
		return true;
	}

	private static bool IsKnownDefenderType(string typeText)
	{
		return typeText.Equals(InboxManager.Fields.DefenderTypeDefender, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeSpellCard, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeTrap, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeRelic, StringComparison.OrdinalIgnoreCase);
	}

	public static bool MeetsRequiredVersion(IInboxMessage message)
	{
		string text = message.GetOrNull(InboxManager.Fields.RequiredVersion);
		if (text == null)
		{
			return true;
		}
		// The comparison result is negative, zero or positive. The branches read positive as the
		// running app being newer than the required version.
		int num = SingletonBehaviour<global::MelriLor.Core.Application>.Instance.CompareApplicationVersion(text);
		string text2 = message.GetOrNull(InboxManager.Fields.RequiredVersionParameter);
		if (text2 == InboxManager.Fields.VersionTypeAny)
		{
			return true;
		}
		if (text2 == InboxManager.Fields.VersionTypeEqual)
		{
			return num == 0;
		}
		if (text2 == InboxManager.Fields.VersionTypeEqualOrGreater)
		{
			return num >= 0;
		}
		if (text2 == InboxManager.Fields.VersionTypeEqualOrLower)
		{
			return num <= 0;
		}
		if (text2 == InboxManager.Fields.VersionTypeGreater)
		{
			return num > 0;
		}
		if (text2 == InboxManager.Fields.VersionTypeLower)
		{
			return num < 0;
		}
		// An absent or unrecognised version parameter lets the message through.
		return true;
	}

	public static bool MeetsRequiredCountry(IInboxMessage message)
	{
		// A missing country field reads as 0 here. Unknown values hide the message.
		switch ((InboxManager.InboxMessageCountry)message.GetOrNull<int>(InboxManager.Fields.RequiredCountry))
		{
		case InboxManager.InboxMessageCountry.Global:
			return true;
		case InboxManager.InboxMessageCountry.OnlyChina:
			return ManagerCollection.Get<RestrictionsManager>().Restrictions.UseChineseInboxMessages;
		case InboxManager.InboxMessageCountry.NotChina:
			return !ManagerCollection.Get<RestrictionsManager>().Restrictions.UseChineseInboxMessages;
		default:
			return false;
		}
	}

	public static bool MeetsRequirements(IInboxMessage message)
	{
		if (!MeetsRequiredVersion(message))
		{
			return false;
		}
		if (!MeetsRequiredCountry(message))
		{
			return false;
		}
		return true;
	}
}
