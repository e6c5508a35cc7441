using System;
using Davinci.Unity.Utils;
using UnityEngine.Purchasing;

namespace Zalriro
{
	/// <summary>
	/// In-app purchases through the store.
	/// </summary>
	public class UnityIAP : UniqueComponent<UnityIAP>
	{
		/// <summary>
		/// Buys the product; onPurchased runs only when the store reports it paid.
		/// </summary>
		public void buyProductId(string productId, Action onPurchased)
		{
			PurchaseStore.purchase(productId, paid =>
			{
				if (paid)
				{
					onPurchased();
				}
			});
		}
	}
}
