/*
 * A serializable list of advertising providers for one target platform.
 */
using MelriLor.Core.Collections;

namespace MelriLor.Advertising
{
	[System.Serializable]
	public class SinglePlatformCollection_Providers : SinglePlatformCollection< AdvertisingProvider >
	{
		public SinglePlatformCollection_Providers()
		{}
	}
}
