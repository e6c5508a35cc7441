using System;
using UniRx;
using UnityEngine;
using Zalriro.Helper;

namespace Zalriro
{
	/// <summary>
	/// Loads cat assets from Resources (Assets/Cats/{catId}/).
	/// </summary>
	public static class CatInfoLoader
	{
		/// <summary>
		/// Loads the cat asset at Assets/Cats/{catId}/CatInfo.
		/// </summary>
		public static IObservable<CatInfo> load(string catId)
		{
			return EtcHelper.LoadResourceAsync<CatInfo>("Assets/Cats/" + catId + "/CatInfo");
		}

		/// <summary>
		/// Loads the animated cat of catId: a blank, inactive template object carrying a
		/// <see cref="CatAnimationController"/> for that cat, to be cloned by the caller.
		/// </summary>
		public static IObservable<CatAnimationController> loadCatAnimationController(string catId)
		{
			return Observable.Defer(() =>
			{
				var template = new GameObject(catId);
				template.SetActive(false);
				var controller = template.AddComponent<CatAnimationController>();
				controller.TypeId = catId;
				return Observable.Return(controller);
			});
		}
	}
}
