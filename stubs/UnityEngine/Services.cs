// Stand-in for the services that are not rebuilt: Unity Ads (UnityEngine.Advertisements), the billing
// store behind Unity IAP (UnityEngine.Purchasing) and the Tapjoy offer-wall SDK (Tapjoy). None shows anything.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	/// <summary>Ads: always ready; Show answers on the next frame with NextResult.</summary>
	public static class Advertisement
	{
		/// <summary>Host side: the result the next shows report (default Finished).</summary>
		public static ShowResult NextResult { get; set; } = ShowResult.Finished;

		/// <summary>Host side: how many ads were shown.</summary>
		public static int ShowCount { get; private set; }

		public static bool IsReady(string placementId = null) => true;

		public static void Show(string placementId = null, ShowOptions options = null)
		{
			ShowCount++;
			var result = NextResult;
			EngineHost.post(() => options?.resultCallback?.Invoke(result));
		}

		internal static void resetForHost()
		{
			NextResult = ShowResult.Finished;
			ShowCount = 0;
		}
	}
}

namespace UnityEngine.Purchasing
{
	/// <summary>Billing: every purchase answers unpaid on the next frame unless a test set it paid.</summary>
	public static class PurchaseStore
	{
		private static bool paid;

		/// <summary>Host side: every product id asked for, in order.</summary>
		public static List<string> RequestedProductIds { get; } = new List<string>();

		public static void purchase(string productId, Action<bool> onResult)
		{
			RequestedProductIds.Add(productId);
			bool result = paid;
			EngineHost.post(() => onResult?.Invoke(result));
		}

		/// <summary>For tests only: the one way to make purchases answer paid.</summary>
		public static void setPaidForTest(bool paid) => PurchaseStore.paid = paid;

		internal static void resetForHost()
		{
			paid = false;
			RequestedProductIds.Clear();
		}
	}
}

namespace Tapjoy
{
	/// <summary>Offer wall: records each placement it is asked to show.</summary>
	public static class OfferWall
	{
		/// <summary>Host side: every placement shown, in order.</summary>
		public static List<string> ShownPlacements { get; } = new List<string>();

		public static void showPlacement(string placement) => ShownPlacements.Add(placement);
	}
}
