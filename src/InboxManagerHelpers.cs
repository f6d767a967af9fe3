/*
 * Collects debug information about currency multipliers, builds test inbox messages, and acts on
 * inbox messages when they are received or claimed. GetCurrentGeneratorInfo walks the global
 * multipliers, each unlocked location and each unlocked room in turn. It turns every timed value
 * and speed multiplier into a multi-line description, stored under a readable key in one string
 * dictionary that can be saved as JSON under persistent storage. The command handlers read a text
 * parameter from a message and push it into player XP, player level or soft-currency state.
 * ClaimReward merges message currencies, chest contents and character rewards into one
 * RewardContent and grants it as a single chest. MeetsRequirements gates a message on app version
 * and region.
 */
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

public class InboxManagerHelpers
{
	/// <summary>
	/// Flat label-to-text map of multiplier descriptions, such as "Global ValueMultiplier 1/2",
	/// which SaveGeneratorInfoLocally passes to JsonUtility as a whole.
	/// </summary>
	public class GeneratorInfo : SerializableDictionary<string, string>
	{
	}

	/// <summary>
	/// Same file name as the literal that ExportGeneratorInfo passes; all of these files are placed
	/// directly under Application.persistentDataPath.
	/// </summary>
	public const string GeneratorInfoFileName = "GeneratorInfo.data";

	public const string KVSFileName = "KVS.data";

	/// <summary>
	/// Separator characters for string.Split rather than a pattern: space, newline, tab, comma and
	/// pipe all split list fields, so "a, b|c" gives a, b and c once empty entries are dropped.
	/// </summary>
	private static char[] m_skipRegex = " \n\t,|".ToCharArray();

	/// <summary>
	/// Entries are added in a fixed order: capture time, global multipliers, then for each unlocked
	/// location its own multipliers, an optional trophy entry and each unlocked room's multipliers.
	/// </summary>
	public static GeneratorInfo GetCurrentGeneratorInfo()
	{
		CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
		// Now is captured once and the same timestamp goes to every description, so Time Remaining
		// and IsDone are all measured against one instant.
		DateTime utcNow = DKCTime.UtcNow;
		double timestamp = DKCTime.ToTimestamp(utcNow);
		GeneratorInfo generatorInfo = new GeneratorInfo();
		// The first entry records both the readable date and time and the numeric timestamp,
		// separated by a newline.
		generatorInfo.Add("DateTime Collected", $"{utcNow.ToLongDateString()} @ {utcNow.ToLongTimeString()}\n{timestamp}");
		string locationNamePrefix = "Global";
		AddDebugMultipliers(currencyGeneratorManager.ValueMultipliers, currencyGeneratorManager.SpeedMultipliers, locationNamePrefix, timestamp, generatorInfo);
		// The loop index doubles as the location index passed to GetLocationName and GetRoomName.
		for (int i = 0; i < currencyGeneratorManager.GeneratorGroupsUnlocked; i++)
		{
			CurrencyGeneratorGroup currencyGeneratorGroup = currencyGeneratorManager.GetCurrencyGeneratorGroup(i);
			string locationName = Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(i));
			AddDebugMultipliers(currencyGeneratorGroup.ValueMultipliers, currencyGeneratorGroup.SpeedMultipliers, locationName, timestamp, generatorInfo);
			double trophyMultiplier = currencyGeneratorGroup.GetTrophyMultiplier();
			// A trophy multiplier of 1.0 or less changes nothing and is left out. It has no time
			// bounds, so MinValue and MaxValue timestamps mark an unbounded range, and both the
			// start and current value are the present trophy value.
			if (trophyMultiplier > 1.0)
			{
				string trophyDescription = DebugMultiplierString(trophyMultiplier, trophyMultiplier, DKCTime.ToTimestamp(DateTime.MinValue), DKCTime.ToTimestamp(DateTime.MaxValue), timestamp, MultiplierTypes.Trophy, isDone: false);
				generatorInfo.Add($"{locationName} Trophy ValueMultiplier", trophyDescription);
			}
			// Room keys combine location and room names as "<Location> @ <Room>", which keeps
			// rooms with the same name in different locations apart.
			for (int j = 0; j < currencyGeneratorGroup.CountUnlockedGenerators(); j++)
			{
				CurrencyGenerator generator = currencyGeneratorGroup.GetGenerator(j);
				string roomNamePrefix = $"{Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(i))} @ {Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(i, j))}";
				AddDebugMultipliers(generator.ValueMultipliers, generator.SpeedMultipliers, roomNamePrefix, timestamp, generatorInfo);
			}
		}
		return generatorInfo;
	}

	/// <summary>
	/// Evaluates the multiplier at its own start time and at now, so the description shows both its
	/// initial strength and its current one.
	/// </summary>
	private static string DebugMultiplierString(CurrencyGeneratorMultiplier multiplier, double now)
	{
		double startValue = multiplier.GetValue(multiplier.StartTime);
		double valueNow = multiplier.GetValue(now);
		bool isDone = multiplier.IsDone(now);
		return DebugMultiplierString(startValue, valueNow, multiplier.StartTime, multiplier.EndTime, now, multiplier.Type, isDone);
	}

	/// <summary>
	/// Returns a multi-line block with these lines in order: Multiplier, Multiplier Now, Spell
	/// Type, the time section and IsDone.
	/// </summary>
	private static string DebugMultiplierString(double startValue, double valueNow, double startTimeStamp, double endTimeStamp, double now, MultiplierTypes multiplierType, bool isDone)
	{
		DateTime startDateTime = DKCTime.ToDateTime(startTimeStamp);
		DateTime endDateTime = DKCTime.ToDateTime(endTimeStamp);
		string timeRange = string.Empty;
		// Only the exact MinValue to MaxValue pair counts as permanent; any other range prints
		// dates, raw timestamps, length and remaining time.
		if (startDateTime == DateTime.MinValue && endDateTime == DateTime.MaxValue)
		{
			timeRange = "Time Range: Forever/Permanent";
		}
		else
		{
			double totalSeconds = (endDateTime - startDateTime).TotalSeconds;
			timeRange = $"Time Range: ({$"{startDateTime.ToShortDateString()}@{startDateTime.ToShortTimeString()}"} , {$"{endDateTime.ToShortDateString()}@{endDateTime.ToShortTimeString()}"})";
			timeRange += $"\nTime Stamp: ({startTimeStamp} , {endTimeStamp})";
			timeRange += $"\nTime Length: {totalSeconds.TimeToString(0)} ({totalSeconds}";
			// Remaining time is end minus now in timestamp units and turns negative once the end
			// has passed.
			timeRange += $"\nTime Remaining: {endTimeStamp - now}";
		}
		// This is a subset test on flags: it passes only when every bit set in the type is also
		// set in AllOnline. A type can pass both this and the offline test, giving "Online
		// Offline", and a type of zero always passes both.
		bool isOnline = (multiplierType & MultiplierTypes.AllOnline) == multiplierType;
		string onlineText = (isOnline ? "Online" : string.Empty);
		bool isOffline = (multiplierType & MultiplierTypes.AllOffline) == multiplierType;
		string offlineText = (isOffline ? "Offline" : string.Empty);
		string spellTypeText = $"Spell Type: {multiplierType}";
		if (isOnline || isOffline)
		{
			spellTypeText = spellTypeText + " - " + onlineText + " " + offlineText;
		}
		// The spell-type line is baked in by interpolation, while the values, the time section and
		// IsDone fill placeholders {0} to {3} through string.Format.
		string format = "Multiplier: {0}\nMultiplier Now: {1}\n" + $"{spellTypeText}\n" + "{2}\n" + "IsDone: {3}";
		// Each value is shown twice: as abbreviated currency text to 3 places and as the raw
		// number with up to two decimals, so 1.5 prints as "(1.5)".
		object multiplierText = $"{startValue.CurrencyToString(3, false, false)} ({startValue:0.##})";
		object multiplierNowText = $"{valueNow.CurrencyToString(3, false, false)} ({valueNow:0.##})";
		return string.Format(format, multiplierText, multiplierNowText, timeRange, isDone);
	}

	/// <summary>
	/// Produces one description per multiplier in list order, and that order decides the n/count
	/// numbering in AddDebugMultipliers.
	/// </summary>
	private static List<string> DebugMultipliersString(List<CurrencyGeneratorMultiplier> multipliers, double now)
	{
		List<string> descriptions = new List<string>();
		for (int i = 0; i < multipliers.Count; i++)
		{
			CurrencyGeneratorMultiplier multiplier = multipliers[i];
			string description = DebugMultiplierString(multiplier, now);
			descriptions.Add(description);
		}
		return descriptions;
	}

	/// <summary>
	/// Adds value multipliers first, then speed multipliers, under keys like "Global
	/// ValueMultiplier 2/3": the index is 1-based and the total is repeated on every key. An empty
	/// collection adds nothing.
	/// </summary>
	private static void AddDebugMultipliers(MultiplierCollection valueMultipliers, MultiplierCollection speedMultipliers, string prefix, double now, IDictionary<string, string> container)
	{
		List<string> valueDescriptions = DebugMultipliersString(valueMultipliers.TimedMultipliers, now);
		for (int i = 0; i < valueDescriptions.Count; i++)
		{
			string valueKey = $"{prefix} ValueMultiplier {i + 1}/{valueDescriptions.Count}";
			container.Add(valueKey, valueDescriptions[i]);
		}
		List<string> speedDescriptions = DebugMultipliersString(speedMultipliers.TimedMultipliers, now);
		for (int j = 0; j < speedDescriptions.Count; j++)
		{
			string speedKey = $"{prefix} SpeedMultiplier {j + 1}/{speedDescriptions.Count}";
			container.Add(speedKey, speedDescriptions[j]);
		}
	}

	/// <summary>
	/// Appends the destination path as an extra entry so the file records where it was written,
	/// then serialises to JSON and writes ASCII bytes, replacing any existing file. Encoding.ASCII
	/// turns non-ASCII characters, such as those in translated names, into '?'.
	/// </summary>
	public static void SaveGeneratorInfoLocally(string fileName)
	{
		GeneratorInfo currentGeneratorInfo = GetCurrentGeneratorInfo();
		string savePath = GeneratorInfoSavePath(fileName);
		currentGeneratorInfo.Add("Save Path", savePath);
		byte[] bytes = Encoding.ASCII.GetBytes(JsonUtility.ToJson(currentGeneratorInfo));
		File.WriteAllBytes(savePath, bytes);
		UnityEngine.Debug.Log("Exported Generator Info to " + savePath);
	}

	/// <summary>
	/// Joins the folder and name with '/'; GetSavedGeneratorInfo builds the same path by its own
	/// concatenation, so the two must stay in step.
	/// </summary>
	public static string GeneratorInfoSavePath(string fileName)
	{
		return UnityEngine.Application.persistentDataPath + "/" + fileName;
	}

	/// <summary>
	/// Returns null when the file is missing or an IOException occurs; other exceptions, such as
	/// JsonUtility rejecting malformed JSON, are not caught here.
	/// </summary>
	public static GeneratorInfo GetSavedGeneratorInfo(string fileName)
	{
		try
		{
			string path = UnityEngine.Application.persistentDataPath + "/" + fileName;
			if (File.Exists(path))
			{
				byte[] bytes = File.ReadAllBytes(path);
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
		return null;
	}

	/// <summary>
	/// Each Fake builder follows the same pattern: a Title plus type-specific fields, a fresh GUID,
	/// and an expiry seven days from now unless noted.
	/// </summary>
	public static ClientOnlyInboxMessage FakeDefenceMessage(int defenceKeys)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake Defense Message");
		fields.Add(InboxManager.Fields.RaidedScore, defenceKeys);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.Raided, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeDailyLoginMessage(string type)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake DailyLogin Message");
		fields.Add(InboxManager.Fields.DailyLoginEventType, type);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.DailyLoginEvent, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	public static ClientOnlyInboxMessage FakeDeepLinkMessage(string link)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake DeepLink Message");
		fields.Add(InboxManager.Fields.DeepLink, link);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.ExternalDeeplink, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	/// <summary>
	/// Local command message that asks the inbox to run the KVS export. AutoClaim is on and
	/// RemoveOnCollect is off, so the message stays after collecting. It expires after 24 hours,
	/// and its GUID is set after construction rather than passed in.
	/// </summary>
	public static IInboxMessage FakeExportKVSLocallyMessage()
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake Export KVS Message");
		fields.Add(InboxManager.Fields.Command, (int)InboxManager.InboxMessageCommand.ExportKVS);
		fields.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
		fields.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
		fields.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
		LocalInboxMessage localInboxMessage = new LocalInboxMessage(InboxMessageType.CommandMessage, 0, 0, fields);
		localInboxMessage.RecipientType = MessageRecipientType.User;
		localInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
		localInboxMessage.GUID = Guid.NewGuid().ToString();
		return localInboxMessage;
	}

	/// <summary>
	/// Same shape and body as the KVS export message, but it carries the ExportGeneratorInfo
	/// command.
	/// </summary>
	public static IInboxMessage FakeExportGeneratorInfoLocallyMessage()
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake Export Generator Info Message");
		fields.Add(InboxManager.Fields.Command, (int)InboxManager.InboxMessageCommand.ExportGeneratorInfo);
		fields.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
		fields.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
		fields.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
		LocalInboxMessage localInboxMessage = new LocalInboxMessage(InboxMessageType.CommandMessage, 0, 0, fields);
		localInboxMessage.RecipientType = MessageRecipientType.User;
		localInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
		localInboxMessage.GUID = Guid.NewGuid().ToString();
		return localInboxMessage;
	}

	/// <summary>
	/// Fields match what ClaimReward and CreateCharacterRewards read. softCurrencySeconds is a
	/// number of seconds of online output: ClaimReward multiplies it by output per second. The "0"
	/// defaults are one character long, so GetChests and CreateCharacterRewards treat them as
	/// empty.
	/// </summary>
	public static ClientOnlyInboxMessage FakeCustomerMessageMessage(double softCurrencySeconds = 0.0, int premiumCurrency = 0, int prestigeCurrency = 0, int raidKeysCurrency = 0, string chestID = "0", string defenderIDs = "0", string defenderTypes = "0", string defenderLevels = "0", string defenderDupes = "0", string assignType = "Add")
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake Customer Message");
		fields.Add(InboxManager.Fields.SoftCurrency, softCurrencySeconds);
		fields.Add(InboxManager.Fields.PremiumCurrency, premiumCurrency);
		fields.Add(InboxManager.Fields.PrestigeCurrency, prestigeCurrency);
		fields.Add(InboxManager.Fields.RaidKeyCurrency, raidKeysCurrency);
		fields.Add(InboxManager.Fields.ChestID, chestID);
		fields.Add(InboxManager.Fields.DefenderId, defenderIDs);
		fields.Add(InboxManager.Fields.DefenderType, defenderTypes);
		fields.Add(InboxManager.Fields.DefenderLevel, defenderLevels);
		fields.Add(InboxManager.Fields.DefenderAssignType, assignType);
		fields.Add(InboxManager.Fields.DefenderDuplicates, defenderDupes);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	/// <summary>
	/// CustomerSupport message with MonthlyCardReward switched on. It expires daysDurat days from
	/// now, and the chest is attached through SetChest instead of the ChestID field.
	/// </summary>
	public static ClientOnlyInboxMessage MonthlyCardMessage(string title, string body, string chestId, int daysDurat)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, title);
		fields.Add(InboxManager.Fields.Body, body);
		fields.Add(InboxManager.Fields.MonthlyCardReward, InboxManager.Fields.ToggleOn);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(daysDurat));
		clientOnlyInboxMessage.SetChest(chestId);
		return clientOnlyInboxMessage;
	}

	/// <summary>
	/// Generic command message: the parameter is stored as given, and the toggles become ToggleOn
	/// or ToggleOff values for the inbox to read back.
	/// </summary>
	public static ClientOnlyInboxMessage FakeCommandMessage(InboxManager.InboxMessageCommand commandType, object parameter, bool autoClaim, bool removeOnCollect)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake Command Message");
		fields.Add(InboxManager.Fields.Command, (int)commandType);
		fields.Add(InboxManager.Fields.CommandParameter, parameter);
		fields.Add(InboxManager.Fields.AutoClaim, autoClaim ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
		fields.Add(InboxManager.Fields.RemoveOnCollect, removeOnCollect ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CommandMessage, -1, fields);
		clientOnlyInboxMessage.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
		return clientOnlyInboxMessage;
	}

	/// <summary>
	/// Limited-time offer keyed by event and product IDs; unlike the other builders it expires at
	/// the given endTime.
	/// </summary>
	public static ClientOnlyInboxMessage FakeLimitedTimeOfferMessage(DateTime endTime, string eventID, string productID)
	{
		IDictionary<string, object> fields = new Dictionary<string, object>();
		fields.Add(InboxManager.Fields.Title, "Fake LimitedTimeOffer Message");
		fields.Add(InboxManager.Fields.EventID, eventID);
		fields.Add(InboxManager.Fields.ProductID, productID);
		string guid = Guid.NewGuid().ToString();
		ClientOnlyInboxMessage clientOnlyInboxMessage = new ClientOnlyInboxMessage(guid, InboxMessageType.LimitedTimeOffer, 0, fields);
		clientOnlyInboxMessage.RecipientType = MessageRecipientType.ClientOnly;
		clientOnlyInboxMessage.SetExpiryDate(endTime);
		clientOnlyInboxMessage.GUID = Guid.NewGuid().ToString();
		return clientOnlyInboxMessage;
	}

	/// <summary>
	/// Returns false only for an empty parameter. Text that fails to parse is logged, TryParse
	/// leaves xp at 0, and the method still adds 0 and returns true. The cast truncates, so "150.9"
	/// adds 150.
	/// </summary>
	public static bool AddPlayerXP(IInboxMessage message)
	{
		string parameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (parameter.Length < 1)
		{
			return false;
		}
		double xp = 0.0;
		if (!double.TryParse(parameter, out xp))
		{
			DKCLog.Error("Can not parse " + parameter + " to double");
		}
		PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
		playerLevel.AddXP((int)xp);
		return true;
	}

	/// <summary>
	/// The integer part is the level and the fraction is progress toward the next level, so "12.25"
	/// sets level 12 with 0.25 progress. Text that fails to parse is logged and reaches SetLevel(0,
	/// 0).
	/// </summary>
	public static bool SetPlayerLevel(IInboxMessage message)
	{
		string parameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (parameter.Length < 1)
		{
			return false;
		}
		double levelWithProgress = 0.0;
		if (!double.TryParse(parameter, out levelWithProgress))
		{
			DKCLog.Error("Can not parse " + parameter + " to double");
		}
		PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
		int level = (int)levelWithProgress;
		double xpProgress = levelWithProgress - level;
		playerLevel.SetLevel(level, xpProgress);
		return true;
	}

	/// <summary>
	/// Passes the parsed amount to the wallet's Set, so text that fails to parse is logged and then
	/// sets 0.
	/// </summary>
	public static bool SetSoftCurrency(IInboxMessage message)
	{
		string parameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
		if (parameter.Length < 1)
		{
			return false;
		}
		double softCurrency = 0.0;
		if (!double.TryParse(parameter, out softCurrency))
		{
			DKCLog.Error("Can not parse " + parameter + " to double");
		}
		SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Set(softCurrency);
		return true;
	}

	public static void ExportGeneratorInfo()
	{
		SaveGeneratorInfoLocally("GeneratorInfo.data");
	}

	/// <summary>
	/// Writes the key-value storage to KVS.data under persistentDataPath and logs the outcome on
	/// the error channel.
	/// </summary>
	public static void ExportKVS()
	{
		string path = UnityEngine.Application.persistentDataPath + "/KVS.data";
		KeyValueStorage.Instance.ExportToFile(path);
		DKCLog.Error("Saved to external Storage");
	}

	/// <summary>
	/// Coroutine that checks its preconditions in order (loading finished, online state,
	/// PrivateUserStateService available) and ends with a logged error at the first one that fails.
	/// </summary>
	public static IEnumerator UploadKVS()
	{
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

	/// <summary>
	/// Merges currencies, every listed chest's contents and character rewards into one
	/// RewardContent, then grants it as a single FakeChest tagged with the message GUID. The first
	/// chest's type and mode decide how it is shown; with no chests it is a GiftBox in Inbox mode.
	/// </summary>
	public static bool ClaimReward(IInboxMessage message)
	{
		RewardContent rewardContent = new RewardContent(0.0, 0, 0, 0, 0, null, null, null, null);
		double onlineOutputPerSecond = SingletonInstance<CurrencyGeneratorManager>.Instance.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline);
		// Soft currency is stored as seconds of output: 60 seconds at 10 per second of online
		// output gives 600.
		rewardContent.SoftCurrency = message.GetOrNull<double>(InboxManager.Fields.SoftCurrency) * onlineOutputPerSecond;
		rewardContent.PremiumCurrency = message.GetOrNull<int>(InboxManager.Fields.PremiumCurrency);
		rewardContent.PrestigeCurrency = message.GetOrNull<int>(InboxManager.Fields.PrestigeCurrency);
		rewardContent.RaidKeysCurrency = message.GetOrNull<int>(InboxManager.Fields.RaidKeyCurrency);
		ChestType type = ChestType.GiftBox;
		ChestMode chestMode = ChestMode.Inbox;
		string chestID = message.Get(InboxManager.Fields.ChestID, string.Empty);
		// Null means an id could not be resolved; an empty list means no chests were requested.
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
			// Only the first chest sets the presentation type and mode of the combined chest.
			if (i == 0)
			{
				type = chests[0].Definition.Type;
				chestMode = chests[0].Definition.ChestMode;
			}
			// Each chest's reward table is resolved with OnlineSpellOrTrophy as the desired
			// multiplier type; a null result is skipped rather than failing the claim.
			MultiplierTypes desiredType = MultiplierTypes.OnlineSpellOrTrophy;
			RewardContent chestContents = ManagerCollection.Get<RewardManager>().CreateRewardContents(chests[i].Definition.RewardID, desiredType, null);
			if (chestContents != null)
			{
				rewardContent.AddContents(chestContents);
			}
		}
		Chest chestToAdd = new FakeChest(rewardContent, type, message.GUID, chestMode);
		ManagerCollection.Get<ChestRewardManager>().ObtainChest(chestToAdd, EconomyTracking.Context.Inbox, null);
		return true;
	}

	/// <summary>
	/// Returns an empty list for an id text one character long or shorter, such as the "0" default.
	/// Returns null as soon as any id cannot be made, dropping chests already made. "a|b, c" makes
	/// three chests in that order.
	/// </summary>
	private static List<Chest> GetChests(string chestID)
	{
		List<Chest> chests = new List<Chest>();
		if (chestID.Length > 1)
		{
			string[] ids = chestID.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < ids.Length; i++)
			{
				Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(ids[i]);
				if (chest == null)
				{
					Crashlytics.RecordCustomException("CanNotClaimMessageException", "Can not get chest with id: '" + ids[i] + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
					return null;
				}
				chests.Add(chest);
			}
		}
		return chests;
	}

	/// <summary>
	/// Ids, levels, duplicates and types are parallel lists, and shorter lists reuse their last
	/// entry: ids "x,y,z" with levels "1,2" gives levels 1, 2, 2. Types are all validated before
	/// anything is applied. Relic rewards are applied at once, while the others are only added to
	/// rewardContent.
	/// </summary>
	public static bool CreateCharacterRewards(IInboxMessage message, RewardContent rewardContent)
	{
		string idsText = message.Get(InboxManager.Fields.DefenderId, string.Empty).Trim();
		// Text of length 0 or 1, including the "0" default, means there are no character rewards,
		// and that counts as success.
		if (idsText.Length <= 1)
		{
			return true;
		}
		string levelsText = message.Get(InboxManager.Fields.DefenderLevel, "0").Trim();
		string duplicatesText = message.Get(InboxManager.Fields.DefenderDuplicates, "0").Trim();
		string typesText = message.Get(InboxManager.Fields.DefenderType, InboxManager.Fields.DefenderTypeDefender).Trim();
		string[] ids = idsText.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] levels = levelsText.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] duplicates = duplicatesText.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		string[] types = typesText.Split(m_skipRegex, StringSplitOptions.RemoveEmptyEntries);
		// Types is empty when the type field holds only separators.
		if (types == null || types.Length == 0)
		{
			Crashlytics.RecordCustomException("CanNotClaimMessageException", "Must have at least 1 type to claim", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
			return false;
		}
		string assignTypeText = message.Get(InboxManager.Fields.DefenderAssignType, InboxManager.Fields.AssignTypeAdd);
		// Enum.Parse here is case-sensitive and throws on an unknown assign type rather than
		// returning false.
		CharacterReward.RewardType type = (CharacterReward.RewardType)Enum.Parse(typeof(CharacterReward.RewardType), assignTypeText);
		for (int k = 0; k < ids.Length; k++)
		{
			string typeText = types[Mathf.Min(k, types.Length - 1)];
			if (!IsKnownDefenderType(typeText))
			{
				Crashlytics.RecordCustomException("CanNotClaimMessageException", "Unknown Defender Type '" + typeText + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
				return false;
			}
		}
		for (int i = 0; i < ids.Length; i++)
		{
			CharacterReward characterReward = new CharacterReward(ids[i].ToLower());
			// int.Parse throws on non-numeric level or duplicate text; Mathf.Min picks the last
			// entry once a list runs out.
			characterReward.Levels = int.Parse(levels[Mathf.Min(i, levels.Length - 1)]);
			characterReward.Duplicates = int.Parse(duplicates[Mathf.Min(i, duplicates.Length - 1)]);
			characterReward.Type = type;
			string typeText = types[Mathf.Min(i, types.Length - 1)];
			if (typeText.Equals(InboxManager.Fields.DefenderTypeDefender, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Characters.Add(characterReward);
				continue;
			}
			if (typeText.Equals(InboxManager.Fields.DefenderTypeSpellCard, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Spells.Add(characterReward);
				continue;
			}
			if (typeText.Equals(InboxManager.Fields.DefenderTypeTrap, StringComparison.OrdinalIgnoreCase))
			{
				rewardContent.Traps.Add(characterReward);
				continue;
			}
			if (typeText.Equals(InboxManager.Fields.DefenderTypeRelic, StringComparison.OrdinalIgnoreCase))
			{
				ArtifactManager artifactManager = ManagerCollection.Get<ArtifactManager>();
				Artifact artifactByID = artifactManager.GetArtifactByID(characterReward.ID);
				if (artifactByID == null)
				{
					DKCLog.Error("Could not find Artifact with ID " + characterReward.ID);
					continue;
				}
				// Zero levels leaves the relic untouched; it is not even unlocked.
				if (characterReward.Levels == 0)
				{
					continue;
				}
				int level = artifactByID.Level;
				int targetLevel = characterReward.Levels;
				// Add raises the relic by Levels from its current level, so level 3 with Levels 2
				// targets 5. Any other assign type treats Levels as the absolute target, and a
				// target at or below the current level only unlocks.
				if (type == CharacterReward.RewardType.Add)
				{
					targetLevel += level;
				}
				if (!artifactByID.IsUnlocked)
				{
					artifactManager.UnlockArtifact(artifactByID);
				}
				// Levels up one step per call and stops with a logged error if the manager
				// refuses, which can leave the relic partly upgraded.
				while (artifactByID.Level < targetLevel)
				{
					if (!artifactManager.LevelArtifact(artifactByID))
					{
						DKCLog.Error($"Could not upgrade artifact from {level} to {targetLevel}. Currently at {artifactByID.Level}");
						break;
					}
				}
			}
			else
			{
				Crashlytics.RecordCustomException("CanNotClaimMessageException", "Unknown Defender Type '" + typeText + "'", new System.Diagnostics.StackTrace(fNeedFileInfo: true));
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Case-insensitive match against the four types that CreateCharacterRewards handles; both must
	/// list the same set.
	/// </summary>
	private static bool IsKnownDefenderType(string typeText)
	{
		return typeText.Equals(InboxManager.Fields.DefenderTypeDefender, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeSpellCard, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeTrap, StringComparison.OrdinalIgnoreCase)
			|| typeText.Equals(InboxManager.Fields.DefenderTypeRelic, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// A missing RequiredVersion means no restriction. Each VersionType maps to a sign test on the
	/// comparison result, and a missing or unknown parameter also passes.
	/// </summary>
	public static bool MeetsRequiredVersion(IInboxMessage message)
	{
		string requiredVersion = message.GetOrNull(InboxManager.Fields.RequiredVersion);
		if (requiredVersion == null)
		{
			return true;
		}
		int versionComparison = SingletonBehaviour<global::MelriLor.Core.Application>.Instance.CompareApplicationVersion(requiredVersion);
		string versionParameter = message.GetOrNull(InboxManager.Fields.RequiredVersionParameter);
		if (versionParameter == InboxManager.Fields.VersionTypeAny)
		{
			return true;
		}
		if (versionParameter == InboxManager.Fields.VersionTypeEqual)
		{
			return versionComparison == 0;
		}
		if (versionParameter == InboxManager.Fields.VersionTypeEqualOrGreater)
		{
			return versionComparison >= 0;
		}
		if (versionParameter == InboxManager.Fields.VersionTypeEqualOrLower)
		{
			return versionComparison <= 0;
		}
		if (versionParameter == InboxManager.Fields.VersionTypeGreater)
		{
			return versionComparison > 0;
		}
		if (versionParameter == InboxManager.Fields.VersionTypeLower)
		{
			return versionComparison < 0;
		}
		return true;
	}

	/// <summary>
	/// Only Global, OnlyChina and NotChina can pass; any other stored value rejects the message.
	/// </summary>
	public static bool MeetsRequiredCountry(IInboxMessage message)
	{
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

	/// <summary>
	/// Version is checked before country, and both must pass.
	/// </summary>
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
