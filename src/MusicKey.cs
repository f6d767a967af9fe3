/// <summary>
/// Music tracks that can play; NotPlaying is zero, meaning no track.
/// </summary>
public enum MusicKey
{
	NotPlaying,
	Dungeon,
	Raid,
	Prestige,
	IVIWheel,
	IVIWheelX4Song,
	PVPPopup,
	PVP,
	PrestigeEndSong
}
