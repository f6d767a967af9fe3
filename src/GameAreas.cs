/// <summary>
/// Game areas stored as short; Invalid is -1, so Prestige starts at zero.
/// </summary>
public enum GameAreas : short
{
	Invalid = -1,
	Prestige,
	Inbox,
	MonsterCollection,
	IVIWheel,
	Missions,
	FreeChest,
	PvERaids,
	PvPRaids,
	RoomDefenders,
	IAPStore,
	Multibuy,
	BasicPresents,
	IVIPresents,
	LocationNavigation,
	MusicOnBoot,
	RaidedMessages,
	SoftCurrency,
	DailyLogin
}
