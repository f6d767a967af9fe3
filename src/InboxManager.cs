/*
 * Keeps the player's inbox: a list of messages merged from the online messaging service and from
 * client-only sources, plus a list of GUIDs of app-wide messages already read, with both kept in
 * key-value storage. RefreshMessages runs as a coroutine that asks the service to refresh and
 * retries after session errors. The service calls back into OnMessagesReceived, which prunes local
 * messages absent from the response, merges the received ones through AddServerMessage and
 * auto-claims where flagged. ClaimMessage picks a reward, command, raid-score or deep-link handler
 * by message type, and when that handler reports success, RemoveMessage marks the message read,
 * records or drops it, and saves. SaveProfile and LoadProfile turn messages into JSON entries
 * keyed by GUID and back, rebuilding them as client-only or local messages, and most changes end
 * by raising OnMessagesChanged and recomputing the inbox badge from the unseen count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// Passes itself to Profile.Instance.QueueSave as the profile delegate. Initialise must run before
/// RefreshMessages or OnMessagesReceived, because both dereference m_onlineServiceManager.
/// </summary>
public class InboxManager : MonoBehaviour, IProfileDelegate,IInitialised
{

	private OnlineServiceManager m_onlineServiceManager;

	/// <summary>
	/// ProcessCommandMessage parses the Command field as an integer and casts it to this enum, so
	/// these numbers are what a message must carry; for example "5" selects SetPlayerLevel.
	/// Renumbering them changes what existing messages do.
	/// </summary>
	public enum InboxMessageCommand
	{
		DoNothing = 0, 
		SkipNUF = 1, 
		ExportKVS = 2,
		ExportGeneratorInfo = 3,
		SetSoftCurrency = 4,
		SetPlayerLevel = 5,
		AddPlayerXP = 6
	}

	public enum InboxMessageCountry
	{
		Global = 0,
		OnlyChina = 1,
		NotChina = 2
	}

	/// <summary>
	/// Starts with an empty handler, so the bare OnMessagesChanged() calls below do not hit a null
	/// delegate when nothing has subscribed.
	/// </summary>
	public event Action OnMessagesChanged = () => { };
	
	/// <summary>
	/// Keys looked up in message.Data, and the string values compared against them (for example
	/// ToggleOn is "Yes"). Changing a string here stops it matching server data and previously
	/// saved messages.
	/// </summary>
	public struct Fields
	{
		public static readonly string Title = "title";
		public static readonly string Body = "text";
		public static readonly string PinnedMessage = "PinnedMessage";
		public static readonly string LocaliseMessage = "LocaliseMessage";
		public static readonly string ShowTimer = "ShowTimer";
		public static readonly string RequiredVersion = "RequiredVersion";
		public static readonly string RequiredVersionParameter = "RequiredVersion_Parameter";
		public static readonly string RequiredVersionDeleteOnNew = "RequiredVersion_DeleteOnNewVersion";
		public static readonly string VersionTypeAny = "Any";
		public static readonly string VersionTypeEqual = "Equal";
		public static readonly string VersionTypeEqualOrGreater = "EqualOrGreater";
		public static readonly string VersionTypeGreater = "Greater";
		public static readonly string VersionTypeEqualOrLower = "EqualOrLower";
		public static readonly string VersionTypeLower = "Lower";
		public static readonly string ToggleOn = "Yes";
		public static readonly string ToggleOff = "No";
		public static readonly string NeverExpires = "NeverExpires";
		public static readonly string SoftCurrency = "SoftCurrency";
		public static readonly string PremiumCurrency = "PremiumCurrency";
        public static readonly string PrestigeCurrency = "PrestigeCurrency";
        public static readonly string RaidKeyCurrency = "RaidKeyCurrency";
        public static readonly string ChestID = "ChestId";
		public static readonly string DefenderId = "DefenderId";
		public static readonly string DefenderLevel = "DefenderLevel";
		public static readonly string DefenderDuplicates = "DefenderDuplicates";
		public static readonly string DefenderAssignType = "DefenderAssignType";
		public static readonly string DefenderType = "DefenderType";
		public static readonly string DefenderTypeDefender = "Defender";
		public static readonly string DefenderTypeSpellCard = "SpellCard";
		public static readonly string DefenderTypeTrap = "Trap";
		public static readonly string DefenderTypeRelic = "Relic";
		public static readonly string AssignTypeAdd = "Add";
		public static readonly string AssignTypeSet = "Set";
        public static readonly string RaidedScore = "score";
        public static readonly string DeepLink = "Deeplink";
		public static readonly string Command = "Command";
		public static readonly string CommandParameter = "CommandParameter";
		public static readonly string AutoClaim = "AutoClaim";
		public static readonly string RemoveOnCollect = "RemoveOnCollect";
		public static readonly string EventID = "EventID";
		public static readonly string ProductID = "ProductID";
		public static readonly string PopupDisplayFrequency = "PopupDisplayFrequency";
		public static readonly string DailyLoginEventType = "DailyLoginEventType";
		public static readonly string RequiredCountry = "RequiredCountry";
		public static readonly string MonthlyCardReward = "MonthlyCardReward";
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers see, and can alter, entries that are
	/// read or expired as well as displayable ones.
	/// </summary>
	public List<IInboxMessage> AllMessages { get { return m_messages; } }

	/// <summary>
	/// Read messages whose recipient type is not ClientOnly stay in this list with IsRead set,
	/// which is why every getter below filters on IsRead.
	/// </summary>
	private List<IInboxMessage> m_messages = new List<IInboxMessage>();
	/// <summary>
	/// GUIDs of App-recipient messages the player has read. AddServerMessage skips any new App
	/// message whose GUID is here, so a re-downloaded message does not reappear. OnMessagesReceived
	/// prunes GUIDs the server stops returning.
	/// </summary>
	private List<String> m_globallyReadMessages = new List<string>();

	/// <summary>
	/// Set to true for each attempt in RefreshMessages and cleared when its loop ends. The public
	/// setter means other code can change it too.
	/// </summary>
	public bool IsRefreshing { get; set; }

	/// <summary>
	/// The first key holds a dictionary of one JSON string per message GUID. The key below holds
	/// the list of globally read GUIDs.
	/// </summary>
	private const String k_savedMessageKey = "msg:m";
	private const String k_savedGlobalMessageKey = "msg:gm";
	
	public void Initialise()
	{
		m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
	}

	public void Shutdown() { }

	/// <summary>
	/// Used as the method-group predicate for WaitWhile, which polls it once per frame.
	/// </summary>
	private bool GetIsRefreshing()
	{
		return this.IsRefreshing;
	}

	/// <summary>
	/// Must be run with StartCoroutine. It makes up to three attempts, and a further attempt
	/// happens only when the previous request failed with ExpiredSession or InvalidSession; success
	/// or any other failure ends the loop at once.
	/// </summary>
	public IEnumerator RefreshMessages()
	{
		// If we've already got a request going we should wait instead of doing another
		if (IsRefreshing) {
			Log.Debug("InboxManager::RefreshMessages | Retrieving Messages (wait for pending request)");
			// A second caller waits for the running refresh to finish and then returns without a
			// request of its own; the results arrive through the first request's
			// OnMessagesReceived.
			yield return new WaitWhile(GetIsRefreshing);
			yield break;
		}

		const int retryCount = 3;
		for (int i = 0; i < retryCount; ++i) {
			Log.Debug("InboxManager::RefreshMessages | Retrieving Messages (start new request). Attempt: {0}", i);
			IsRefreshing = true;
            

            MessagingService messagingService = m_onlineServiceManager.GetPCubedService<MessagingService>();
			// OnMessagesReceived is handed to the service as the callback, so the merge happens
			// there rather than after the Wait below.
			AsyncPCubedOperation<bool> messagingServiceRequest = messagingService.RefreshMessages(OnMessagesReceived);

			yield return StartCoroutine(messagingServiceRequest.Wait());

			if (!messagingServiceRequest.IsSuccessful) {
				// Sometimes we get these session errors... In this case we're just going to
				// wait a bit and then request a new session before having another go.
				if ((messagingServiceRequest.Request.Status != null) &&
				    (messagingServiceRequest.Request.Status.PCubedError == MelriLor.PCubed.Error.ExpiredSession ||
				    messagingServiceRequest.Request.Status.PCubedError == MelriLor.PCubed.Error.InvalidSession)) {

					// The back-off grows with the attempt: 0 seconds before the first retry login,
					// 5 before the second, 10 before the third. A fixed 5-second wait follows the
					// forced login. If the third attempt also hits a session error, the loop ends
					// after its waits.
					yield return new WaitForSeconds(5 * i);

					ManagerCollection.Get<OnlineServiceManager>().ForceNewLogin();
					yield return new WaitForSeconds(5);
					continue;
				}
			}
			// Reached on success and on non-session failures alike, so neither is retried.
			break;
		}
		// Cleared after the loop so any callers parked in WaitWhile(GetIsRefreshing) resume.
		IsRefreshing = false;
	}

	// Called when we've received messages from the service
	private void OnMessagesReceived(bool success)
	{
		if (success) {
            MessagingService messagingService = m_onlineServiceManager.GetPCubedService<MessagingService>();
			if (messagingService != null) {
				// Look at the messages we know about locally and see if we need to remove any. (potentially bad URLs)
                List<MelriLor.PCubed.Services.Message> receivedMessages = messagingService.AllMessages;
				DKCLog.Log("InboxManager: Received " + receivedMessages.Count + " messages from PCubed");
				// Delete any local messages that weren't in the response (assume currency,etc)
				for (int i = m_messages.Count - 1; i >= 0; --i) {
					IInboxMessage localMessage = m_messages[i];

					// client-only messages shouldn't be handled in the PCubed service responses
					if (localMessage is ClientOnlyInboxMessage) {
						continue;
					}

					bool stillExists = false;
					for (int j = receivedMessages.Count - 1; j >= 0; --j) {
						MelriLor.PCubed.Services.Message serverMessage = receivedMessages[j];
						if (serverMessage.GUID == localMessage.GUID) {
							stillExists = true;
							break;
						}
					}

					if (!stillExists) {
						DKCLog.Log(string.Format("InboxManager: Deleting Local Message {0}", localMessage.GUID));
						m_messages.RemoveAt(i);

						// Removing the GUID here keeps the global list in step with the server for
						// App messages the server has dropped.
						if (localMessage.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.App) {
							if (m_globallyReadMessages.Contains(localMessage.GUID)) {
								m_globallyReadMessages.Remove(localMessage.GUID);
							}

						}
					}
				}

				// Remove any Global Read Messages that no longer exist on the server.
				for (int i = m_globallyReadMessages.Count - 1; i >= 0; --i) {
					String guid = m_globallyReadMessages[i];

					bool stillExists = false;
					for (int j = 0; j < receivedMessages.Count; ++j) {
						MelriLor.PCubed.Services.Message serverMessage = receivedMessages[j];
						if (serverMessage.GUID == guid) {
							stillExists = true;
							break;
						}
					}

					if (!stillExists) {
						DKCLog.Log(string.Format("InboxManager: Deleting GlobalGUID {0}", guid));
						m_globallyReadMessages.RemoveAt(i);
					}
				}

				// Add the new Server Based Messages to the inbox
				for (int i = 0; i < receivedMessages.Count; ++i) {
					// Each server message gets a fresh wrapper, and those failing
					// InboxManagerHelpers.MeetsRequirements never reach the inbox.
					OnlineInboxMessage message = new OnlineInboxMessage(receivedMessages[i]);

					// Check Requirements
					if (!InboxManagerHelpers.MeetsRequirements(message)) {
						continue;
					}

					AddServerMessage(message);

					// Autoclaim if necessary
					bool autoclaim = message.IsBoolToggled(Fields.AutoClaim);
					// The Contains check matters because AddServerMessage may not keep the message
					// (already read locally, or an App message in the global read list). Only a
					// message that actually entered the inbox is claimed.
					if (autoclaim && m_messages.Contains(message)) {
						ClaimMessage(message);
					}
				}

				// Save our profile
				Profile.Instance.QueueSave(this);

				// Process any store messages that were added from the online request
				StoreMessaging.Instance.ProcessStoreMessages();
			}
		} else {
			DKCLog.Log("InboxManager: Failed to get messages from server.");
		}

		// Inform the UI we are complete
		OnMessagesChanged();

		// Update Inbox Badging
		UpdateInboxBadging();
	}
	
	// Adds the server returned message to the inbox if required
	private void AddServerMessage(OnlineInboxMessage serverMessage)
	{
		string serverMessageGUID = serverMessage.GUID;
		for (int i = 0; i < m_messages.Count; ++i) {
			IInboxMessage clientMessage = m_messages[i];
			if (clientMessage.GUID == serverMessageGUID) {
				// We've already seen this message (it's been downloaded again from the inbox.this version is a duplicate, in general terms)
				// We need to see if
				// a) we've read it already locally (in which case it shouldn't be in the list)
				// b) we've seen it before (but don't want to bother the user with near dupes.)
				if (clientMessage.IsRead && !serverMessage.IsRead) {
					DKCLog.Log("InboxManager: Already read message offline! Marking as read");
					// If we've read the message locally, we need to 'flag' the update for the server so we know we've already chosen to delete it.
					serverMessage.MarkMessageRead();

					if (serverMessage.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.App) {
						// 'flag' as read globally so we don't add it if we log back in and it's re-obtained from the web
						DKCLog.Log("Adding GUID " + serverMessage.GUID + " " + serverMessage.GetOrNull(InboxManager.Fields.Title));
						AddGlobalReadGUID(serverMessageGUID);
					}
					
					// Removing inside the loop is fine because the method returns straight after,
					// so the index shift is never seen.
					m_messages.RemoveAt(i);
					// Make sure we save immediately (we've got a read flag set for a user message, we need to save!)
					Profile.Instance.QueueSave(this);
				} else {
					// Didn't read it, but we may have SEEN it (popup showing!)
					serverMessage.IsSeen = clientMessage.IsSeen;
					// Swapping in the server copy refreshes its data while carrying over the local
					// IsSeen, so a message already seen does not count toward the badge again.
					m_messages[i] = serverMessage;
				}
				return;
			}
		}

		// if we've already seen it globally, ignore this message.
		if (serverMessage.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.App) {
			if (m_globallyReadMessages.Contains(serverMessage.GUID)) {
				return;
			}
		}

		// new message from server, so add it into the inbox
		m_messages.Add(serverMessage);
	}

	// Adds a client only message to the inbox if required
	public void AddClientOnlyMessage(ClientOnlyInboxMessage clientOnlyMessage)
	{
		// Check Requirements
		if (!InboxManagerHelpers.MeetsRequirements(clientOnlyMessage)) {
			return;
		}

		// new message from client, so add it into the inbox and save
		m_messages.Add(clientOnlyMessage);
		
		// Autoclaim if necessary
		bool autoclaim = clientOnlyMessage.IsBoolToggled(Fields.AutoClaim);
		if (autoclaim) {
			// A successful claim goes through RemoveMessage, which already saves and raises the
			// change event before the calls below run.
			ClaimMessage(clientOnlyMessage);
		}

		UpdateInboxBadging();
		Profile.Instance.QueueSave(this);

		// Inform the UI we are complete
		OnMessagesChanged();
	}
	
	public void ClaimAllRewardMessages()
	{
		StartCoroutine(ClaimAllRewardMessagesCoroutine());
	}

	/// <summary>
	/// Works on a snapshot from GetInboxMessages, so removals made by ClaimMessage do not disturb
	/// the loop. Deep-link messages are skipped, and claimed command messages continue without
	/// waiting.
	/// </summary>
	private IEnumerator ClaimAllRewardMessagesCoroutine()
	{
		var messages = GetInboxMessages();

		for (int i = 0; i < messages.Count; i++) {
			var message = messages[i];

			if (message.MessageType == InboxMessageType.ExternalDeeplink)
				continue;

			var claimed = ClaimMessage(message);
			if (claimed) {
				if (message.MessageType == InboxMessageType.CustomerSupport || message.MessageType == InboxMessageType.GlobalGift) {
					// After each claimed reward or gift, the coroutine waits until the popup type
					// becomes ChestSummary and then Settings, so rewards are shown one at a time.
					// It does not continue until both states have been observed in turn.
					yield return new WaitUntil(() => SingletonInstance<SceneTransitionManager>.Instance.CurrentPopupType == PopupType.ChestSummary);
					yield return new WaitUntil(() => SingletonInstance<SceneTransitionManager>.Instance.CurrentPopupType == PopupType.Settings);
				}
			}
		}
	}

	// Claims a reward from a message and removes it.
	public bool ClaimMessage(IInboxMessage message)
	{
		// Check if the message is already expired or claimed.
		if (message.IsRead) {
			return false;
		}

		if (message.HasExpired()) {
			return false;
		}

		bool processed = true;

		switch (message.MessageType) {
			case InboxMessageType.CustomerSupport:
			case InboxMessageType.GlobalGift:
				processed = ClaimCustomerSupportMessage(message);
				break;
			case InboxMessageType.CommandMessage:
				processed = ClaimCommandMessage(message);
				break;
			case InboxMessageType.Raided:
				processed = ClaimRaidedMessage(message);
				break;
			case InboxMessageType.ExternalDeeplink:
				processed = ClaimExternalDeeplinkMessage(message);
				break;
			default:
				Log.Warning("Inbox message type {0} is not handled.", message.MessageType.ToString());
				break;
		}

		// Message is out of date remove it from thew inbox.
		if (processed) {
			RemoveMessage(message);
		}

		return processed;
	}

	private bool ClaimCustomerSupportMessage(IInboxMessage message)
	{
		// The helper's return value decides whether ClaimMessage removes the message.
		return InboxManagerHelpers.ClaimReward(message);
	}

	/// <summary>
	/// Convert.ToInt32 accepts both a loaded int and a numeric string, so a score of "120" or 120
	/// adds 120 stars with the current leaderboard event ID. It returns true even when no score
	/// field exists, so the message is removed anyway.
	/// </summary>
	private bool ClaimRaidedMessage(IInboxMessage message)
	{
		object oValue;
		if (message.Data.TryGetValue(Fields.RaidedScore, out oValue)) {
			int iScore = Convert.ToInt32(oValue);

			LeaderboardEventManager leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
			ManagerCollection.Get<StarManager>().AttackStarWallet.Add(iScore, EconomyTracking.Context.PvP_Defence, leaderboardEventManager.CurrentEventID.ToString());
		}
		return true;
	}

	private bool ClaimCommandMessage(IInboxMessage message)
	{
		// The command runs before RemoveOnCollect is checked. A message that returns false here
		// has still executed its command, stays in the inbox, and runs it again on a later claim.
		bool processed = ProcessCommandMessage(message);

		bool removeOnCommandRecieved = message.IsBoolToggled(Fields.RemoveOnCollect, true);
		if (processed && removeOnCommandRecieved) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The URL opens only when restrictions enable external links. The method always returns false,
	/// so ClaimMessage never removes deep-link messages.
	/// </summary>
	private bool ClaimExternalDeeplinkMessage(IInboxMessage message)
	{
		object oDeeplink = null;
		if (message.Data.TryGetValue(Fields.DeepLink, out oDeeplink)) {
			RestrictionsManager restrictionManager = ManagerCollection.Get<RestrictionsManager>();
			if (restrictionManager.Restrictions.EnableExternalLinks) {
				UnityEngine.Application.OpenURL(oDeeplink as string);
			}
		}
		return false;
	}

	/// <summary>
	/// Every message is marked read. App messages also record their GUID and stay in the list as
	/// read, ClientOnly messages are taken out of the list, and others such as User messages stay
	/// flagged read for the getters to filter out. Saving is immediate, and the queue is flushed to
	/// local storage without a cloud save.
	/// </summary>
	public void RemoveMessage(IInboxMessage message)
	{
		message.MarkMessageRead();

		// We need to handle read user messages now
		if (message.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.App) {
			AddGlobalReadGUID(message.GUID);
		} else if (message.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.ClientOnly) {
			m_messages.Remove(message);
		}

		SaveProfile();
		OnMessagesChanged();
		UpdateInboxBadging();
		Profile.Instance.ProcessSaveQueueNow(cloudSaveToo:false, flushStorage:true);
	}

	private bool ProcessCommandMessage(IInboxMessage message)
	{
		// A missing or empty Command counts as processed, so the message is removed. Int32.Parse
		// throws on a non-numeric value such as "abc", which propagates out of ClaimMessage. A
		// number with no enum member, such as "9", casts without error and reaches the default
		// case.
		String command = message.Get(Fields.Command, String.Empty);
		if (command == System.String.Empty) {
			DKCLog.Warning(string.Format("Command not supplied from message with GUID {0}", message.GUID));
			return true;
		}

		InboxMessageCommand enumCommand = (InboxMessageCommand)Int32.Parse(command);

		switch (enumCommand) {
			case InboxMessageCommand.DoNothing:
				break;
			case InboxMessageCommand.SkipNUF:
				ManagerCollection.Get<TutorialManager>().Skip();
				break;
			case InboxMessageCommand.ExportKVS:
				InboxManagerHelpers.ExportKVS();
				break;
			case InboxMessageCommand.ExportGeneratorInfo:
				InboxManagerHelpers.ExportGeneratorInfo();
				break;
			case InboxMessageCommand.SetSoftCurrency:
				// These three commands return the helper's result, so a failure keeps the message;
				// every other command counts as processed.
				return InboxManagerHelpers.SetSoftCurrency(message);
			case InboxMessageCommand.SetPlayerLevel:
				return InboxManagerHelpers.SetPlayerLevel(message);
			case InboxMessageCommand.AddPlayerXP:
				return InboxManagerHelpers.AddPlayerXP(message);
			default:
				DKCLog.Warning(string.Format("Unknown Command {0} from message with GUID {1}", command, message.GUID));
				break;
		}
		return true;
	}

	/// <summary>
	/// A count of 0 clears the badge; otherwise it shows the number, for example 3 unseen messages
	/// gives a count badge of 3.
	/// </summary>
	private void UpdateInboxBadging()
	{
		int count = UnseenMessageCount();
		if (count == 0) {
			ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.Inbox, BadgeTypes.None);
		} else {
			ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.Inbox, BadgeTypes.Count, count);
		}
	}

	/// <summary>
	/// Counts only what GetInboxMessages returns, so unseen raided, leaderboard or event-linked
	/// messages never raise the badge.
	/// </summary>
	public int UnseenMessageCount()
	{
		List<IInboxMessage> inboxMessages = GetInboxMessages();

		int unseenCount = 0;
		for (int i = 0; i < inboxMessages.Count; ++i) {
			IInboxMessage message = inboxMessages[i];
			if (!message.IsSeen) {
				unseenCount++;
			}
		}
		
		return unseenCount;
	}

	/// <summary>
	/// Get all InboxDisplay messages
	/// </summary>
	public List<IInboxMessage> GetInboxMessages()
	{
		List<IInboxMessage> inboxMessages = new List<IInboxMessage>();
		for (int i = 0; i < m_messages.Count; ++i) {
			IInboxMessage message = m_messages[i];
			if (message.IsRead == false && message.LinkedToEvent == false) {
                if (message.MessageType == InboxMessageType.CommandMessage 
                    || message.MessageType == InboxMessageType.CustomerSupport 
                    || message.MessageType == InboxMessageType.ExternalDeeplink 
                    || message.MessageType == InboxMessageType.GlobalGift)
                {
                    inboxMessages.Add(message);
                }
			}
		}

		return inboxMessages;
	}
	
	/// <summary>
	/// Get all unread messages of the given type in the Inbox
	/// </summary>
	public List<IInboxMessage> GetMessages(InboxMessageType type)
	{
		List <IInboxMessage> inboxMessages = new List<IInboxMessage>();
		for (int i = 0; i < m_messages.Count; ++i) {
			IInboxMessage message = m_messages[i];
			if (message.MessageType != type || message.IsRead) {
				continue;
			}
			
			switch (type) {
				case InboxMessageType.Raided:
					if (!message.LinkedToEvent) {
						inboxMessages.Add(message);	
					}
					break;
				case InboxMessageType.LeaderboardEvent:
					if (IsLeaderboardEventRewardMessage(message)) {
						inboxMessages.Add(message);
					}
					break;
				default:
					inboxMessages.Add(message);	
					break;
			}
		}

		return inboxMessages;
	}

	/// <summary>
	/// Returns the first match, or null. IsRead is not checked, so a read message still held in the
	/// list can be returned.
	/// </summary>
	public IInboxMessage GetLeaderboardRewardMessage(int eventId, int messageId)
	{
		IInboxMessage rewardMessage = null;
		for (int i = 0; i < m_messages.Count; ++i) {
			IInboxMessage message = m_messages[i];
			if (IsLeaderboardEventRewardMessage(message) && message.EventID == eventId && message.TypedMessageID == messageId) {
				rewardMessage = message;
				break;
			}
		}

		return rewardMessage;
	}

	/// <summary>
	/// Only messages passing the leaderboard-reward predicate are considered, and the product match
	/// is a string equality on the ProductID field.
	/// </summary>
	public IInboxMessage GetLimitedOfferMessage(string productID)
	{
		IInboxMessage offerMessage = null;
		for (int i = 0; i < m_messages.Count; ++i) {
			IInboxMessage message = m_messages[i];
			if (IsLeaderboardEventRewardMessage(message) && message.GetOrNull(Fields.ProductID) == productID) {
				offerMessage = message;
				break;
			}
		}

		return offerMessage;
	}

	private static bool IsLeaderboardEventRewardMessage(IInboxMessage message)
	{
		return message.LinkedToEvent && message.RecipientType == MelriLor.PCubed.Services.Message.MessageRecipientType.User
		       && message.MessageType == InboxMessageType.LeaderboardEvent;
	}
	
	#region Local (Device), Cross-Restore (KVS Backup), Serialisation
	/// <summary>
	/// Yields the class name, so renaming the class changes this identifier.
	/// </summary>
	public string Id
	{
		get {
			return this.GetType().Name;
		}
	}
	
	/// <summary>
	/// Rewrites the whole stored dictionary on each call: it is cleared, then one JSON entry per
	/// non-expired message is set, keyed by GUID. Expired messages leave storage here but stay in
	/// m_messages. Data values are stored as strings, so an int 5 becomes "5", and nulls stay null.
	/// </summary>
	public void SaveProfile()
	{
		// local messages
		DictionaryValue dict = KeyValueStorage.GrabDictionary(k_savedMessageKey);
		dict.BulkClear();

		for (int i = 0; i < m_messages.Count; i++) {
			IInboxMessage message = m_messages[i];
			if (message.HasExpired()) {
				continue;
			}

			SavedInboxMessage savedMessage = new SavedInboxMessage();
			savedMessage.IsLocallyRead = message.IsRead;
			savedMessage.IsSeen = message.IsSeen;
			savedMessage.GUID = message.GUID;
			savedMessage.RecipientType = (int)message.RecipientType;
			savedMessage.MessageType = (int)message.MessageType;
			savedMessage.EventID = message.EventID;
			savedMessage.TypedMessageID = message.TypedMessageID;
			savedMessage.Data = new InboxData();
			savedMessage.ExpiryTime = message.ExpiryTime;

			foreach (var kvp in message.Data) {
				if (kvp.Value != null) {
					savedMessage.Data.Add(kvp.Key, kvp.Value.ToString());
				} else {
					savedMessage.Data.Add(kvp.Key, null);	
				}
			}
			
			string savedInboxMessageJson = UnityEngine.JsonUtility.ToJson(savedMessage);
			dict.BulkSet(message.GUID, savedInboxMessageJson);
		}
		dict.FinishBulk();

		// global messages we've already seen
		ListValue globalList = KeyValueStorage.GrabList(k_savedGlobalMessageKey);
		globalList.BulkClear();
		for (int i = 0; i < m_globallyReadMessages.Count; ++i) {
			globalList.Add(m_globallyReadMessages[i]);
		}
		globalList.FinishBulk();

		// Update Inbox badging
		UpdateInboxBadging();

		DKCLog.Info("InboxManager: Messages Saved");
	}

	/// <summary>
	/// Clears both lists first, so loading replaces the in-memory inbox instead of merging into it.
	/// The global GUIDs load before the messages.
	/// </summary>
	public void LoadProfile()
	{
		DateTime utc = TimeManager.Instance.UtcNow;
		DKCLog.Info("InboxManager: Loading Profile...");

		m_globallyReadMessages.Clear();
		m_messages.Clear();

		ListValue list;
		if (KeyValueStorage.TryGetKeyValue<ListValue>(k_savedGlobalMessageKey, out list)) {
			for (int i = 0; i < list.Count; ++i) {
				// Duplicate stored GUIDs are warned about and kept only once by AddGlobalReadGUID.
				AddGlobalReadGUID((String)list[i]);
			}
		}

		// Local Messages
		DictionaryValue dict;
		int loadedMessageCount = 0;
		if (KeyValueStorage.TryGetKeyValue<DictionaryValue>(k_savedMessageKey, out dict)) {
			
			//load all inbox messages
			foreach(Value savedMessage in dict.Values) {
				SavedInboxMessage loadedMessage = new SavedInboxMessage();
				loadedMessage = UnityEngine.JsonUtility.FromJson<SavedInboxMessage>((String)savedMessage);
				Dictionary<String, object> dictData = new Dictionary<string, object>();

				foreach (var kvp in loadedMessage.Data) {
					string stringValue = kvp.Value;
					int intValue = 0;
					// Unity can only serialise our data types in the right form!
					if (Int32.TryParse(stringValue, out intValue)) {
						dictData.Add(kvp.Key, (object)intValue);
					} else {
						dictData.Add(kvp.Key, (object)stringValue);
					}
				}

				if (loadedMessage.HasExpired()) {
					continue;
				}

				IInboxMessage message = null;
				// SerialisedMessages (Cross Restore) are saved as ClientOnly, because their real source isnt available after a new device load.
				if (loadedMessage.RecipientType == (int)MelriLor.PCubed.Services.Message.MessageRecipientType.ClientOnly) {
					message = new ClientOnlyInboxMessage(loadedMessage.GUID, (InboxMessageType)loadedMessage.MessageType, loadedMessage.MessageType, dictData);
					message.IsSeen = loadedMessage.IsSeen;
					message.IsRead = loadedMessage.IsLocallyRead;
					message.RecipientType = (MelriLor.PCubed.Services.Message.MessageRecipientType)loadedMessage.RecipientType;
					message.SetExpiryDate(loadedMessage.ExpiryDate);
				} else {
					message = new LocalInboxMessage((InboxMessageType)loadedMessage.MessageType, loadedMessage.TypedMessageID, loadedMessage.EventID, dictData);
					message.GUID = loadedMessage.GUID;
					message.IsSeen = loadedMessage.IsSeen;
					message.IsRead = loadedMessage.IsLocallyRead;
					message.RecipientType = (MelriLor.PCubed.Services.Message.MessageRecipientType)loadedMessage.RecipientType;
					message.SetExpiryDate(loadedMessage.ExpiryDate);
				}

				// Handle RequiredVersionDeleteOnNew
				bool hasRequiredVersionDeleteOnNew = message.HasDataValue(Fields.RequiredVersionDeleteOnNew, Fields.ToggleOn);
				if (hasRequiredVersionDeleteOnNew && !InboxManagerHelpers.MeetsRequiredVersion(message)) {
					continue;
				}

				if (!InboxManagerHelpers.MeetsRequiredCountry(message)) {
					continue;
				}
				
				m_messages.Add(message);
				loadedMessageCount += 1;
			}
		}

		DKCLog.Info("InboxManager: " + loadedMessageCount + " Local Messages Loaded");
	}

	/// <summary>
	/// LoadProfile does not touch the badge, so it is recomputed here once loading is done.
	/// </summary>
	public void PostLoadProfile()
	{
		UpdateInboxBadging();
	}

	/// <summary>
	/// Gives the list set-like behaviour: a duplicate is logged and ignored rather than added
	/// again.
	/// </summary>
	private void AddGlobalReadGUID(String guid)
	{
		if (m_globallyReadMessages.Contains(guid)) {
			DKCLog.Warning(String.Format("guid '{0}' has already been loaded!", guid));
			return;
		}

		m_globallyReadMessages.Add(guid);
	}

	#endregion

	
	/// <summary>
	/// Only the messages are cleared; the global read GUIDs remain, so read App messages still stay
	/// hidden on the next refresh, while other messages the server returns are added again. The
	/// save is queued rather than done immediately.
	/// </summary>
	public void DeleteAllMessages()
	{
		m_messages.Clear();

		Profile.Instance.QueueSave(this);

		OnMessagesChanged();

		UpdateInboxBadging();
	}
}
