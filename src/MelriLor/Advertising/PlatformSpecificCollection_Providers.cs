/*
 * Binds the per-platform collection to AdvertisingProvider entries, so GetCurrentPlatformEntries
 * returns the providers for the running platform.
 */
using MelriLor.Core.Collections;

namespace MelriLor.Advertising
{
	[System.Serializable]
	public class PlatformSpecificCollection_Providers :
	PlatformSpecificCollection<SinglePlatformCollection_Providers, AdvertisingProvider>
	{
	}
}
