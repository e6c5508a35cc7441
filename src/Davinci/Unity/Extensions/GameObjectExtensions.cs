using System;
using UniRx;
using UnityEngine;

namespace Davinci.Unity.Extensions
{
	/// <summary>
	/// Scaling of GameObjects.
	/// </summary>
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Sets the local scale at once.
		/// </summary>
		public static void SetScale(this GameObject gameObject, float x, float y, float z)
		{
			gameObject.transform.localScale = new Vector3(x, y, z);
		}

		/// <summary>
		/// Scales x and y linearly from the current local scale to the given ones over
		/// <paramref name="seconds"/> of frame time; z is kept. Stops when the object is destroyed.
		/// </summary>
		public static void ScaleTo(this GameObject gameObject, float x, float y, float seconds)
		{
			var from = gameObject.transform.localScale;
			var start = Time.time;
			Observable.EveryUpdate()
				.TakeUntil(Observable.Timer(TimeSpan.FromSeconds(seconds)))
				.Subscribe((_) =>
				{
					if (gameObject != null)
					{
						var t = seconds > 0f ? Mathf.Clamp01((Time.time - start) / seconds) : 1f;
						gameObject.SetScale(Mathf.Lerp(from.x, x, t), Mathf.Lerp(from.y, y, t), from.z);
					}
				}, () =>
				{
					if (gameObject != null)
					{
						gameObject.SetScale(x, y, from.z);
					}
				});
		}
	}
}
