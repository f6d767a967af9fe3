/*
 * Inbox message recipients, per-currency reward amounts, and the numeric codes that identify each
 * message type.
 */
using MelriLor.Core.Storage;
using static MelriLor.PCubed.Services.Message;

public enum InboxMessageRecipient
{
	User = 1,
	App = 2
}

public struct InboxMessageReward
{
	public double SoftCurrency;
	public double PremiumCurrency;
	public double PrestigeCurrency;
}

/// <summary>
/// Codes are explicit and have gaps, so reordering the members does not change their values.
/// </summary>
public enum InboxMessageType {
	SaleAnnouncement = 10,
	LimitedTimeOffer = 12,
	DailyLoginEvent = 14,
	Raided = 100,
	LeaderboardEvent = 200,
	CustomerSupport = 300,
	GlobalGift = 301,
	CommandMessage = 400,
	ExternalDeeplink = 402
}
