/*
 * Plays a rewarded video through the IronSource agent, but only while the ad state is Ready.
 */
using UnityEngine;

namespace MelriLor.Advertising
{
	public class IronSourceVideo : Video
	{
		public IronSourceVideo ()
		{
		}

		public override bool Show()
		{
			if (State == AdState.Ready) {
				IronSource.Agent.showRewardedVideo (PlacementId);
				State = AdState.Showing;
				return true;
			}
			return false;
		}
	}
}
