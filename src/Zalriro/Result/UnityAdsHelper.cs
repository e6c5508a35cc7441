using System;
using UnityEngine.Advertisements;

namespace Zalriro.Helper
{
	public static class UnityAdsHelper
	{
		const string Rewarded_Placement_Id = "rewardedVideo";

		/// <summary>
		/// Shows the rewarded ad and passes its result on; Failed when no ad is ready.
		/// </summary>
		public static void showRewardedAd(Action<ShowResult> onResult)
		{
			if (!Advertisement.IsReady(Rewarded_Placement_Id))
			{
				onResult(ShowResult.Failed);
				return;
			}

			Advertisement.Show(Rewarded_Placement_Id, new ShowOptions { resultCallback = onResult });
		}
	}
}
