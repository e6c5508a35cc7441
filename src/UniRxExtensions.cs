/*
 * Adds two Rx helpers: a button click stream that first plays a named menu sound, and a scene load
 * stream taken from an ObservableLoadSceneTrigger on a GameObject.
 */
using UnityEngine.UI;
using UniRx;
using System;
using UnityEngine;

namespace Zalriro
{
	public static class UniRxExtensions
	{
		/// <summary>
		/// クリックしたときにサウンドを鳴らす(ストリーム)
		/// </summary>
		/// <param
		/// name="button"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static IObservable<Unit> onClickAndSoundPlayAsObservable(this Button button, string name)
		{
			return button.OnClickAsObservable().Do((_) =>
			{
				var audio = SoundPlayer.playMenuSFX(name);
				// Play is called only when a source came back.
				if (audio != null)
				{
					audio.Play();
				}
			});
		}

		/// <summary>
		/// シーンが遷移するときに通知される
		/// </summary>
		/// <param name="gameObject"></param>
		/// <returns></returns>
		public static IObservable<string> OnLoadSceneAsObservable(this GameObject gameObject)
		{
			// Unity's == treats a destroyed object as null as well, and either case returns a
			// stream that ends without a value.
			if (gameObject == null)
			{
				return Observable.Empty<string>();
			}
			var trigger = gameObject.GetComponent<ObservableLoadSceneTrigger>();
			// An existing trigger is reused, so repeated calls share one trigger per GameObject.
			if (trigger == null)
				trigger = gameObject.AddComponent<ObservableLoadSceneTrigger>();
			return trigger.OnLoadSceneAsObservable();
		}
	}
}
