/// <summary>
/// Banner sizes numbered from one; TABLET_BANNER is obsolete and gives a compiler warning if used.
/// </summary>
public enum IronSourceBannerSize
{
	BANNER=1,
	LARGE_BANNER=2,
	RECTANGLE_BANNER=3,
	[System.Obsolete("This banner has been removed.")] TABLET_BANNER=4,
	SMART_BANNER=5
};
