/*
 * Emits a stamina count on each Alarm tick while it is below the maximum, and adds one each time a
 * recovery point passes. The count and the last recovery time live in the closure, so every
 * subscriber to one returned observable shares them.
 */
using Davinci.Unity;
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using Davinci.Unity.Utils;
using Davinci.Unity.Utils.Extensions;
using System.Linq;
using Davinci.Unity.Utils.Extensions.UnityRx;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Zalriro
{
	public class StaminaHelper : MyMonoBehaviour
	{
		public StaminaHelper()
		{
		}

		public static IObservable<int> createUpdateStaminaAsObservable(int oneRecoverTime, int stamina, int maxStamina, DateTime lastRecoverTime,float interval=1.0f)
		{
			var oldTime = TimeSpan.MaxValue;
			return Alarm.interval(interval)
				.Where((_) => stamina < maxStamina)
				.Select((_) =>
			{
				var ct = getOneRecoverTime(oneRecoverTime, maxStamina, lastRecoverTime);
				// The time left to the next point jumps up once a point is passed, and that jump
				// counts as one recovery. oldTime starts at MaxValue so that the first tick never
				// counts.
				if (oldTime < ct)
				{
					++stamina;
					lastRecoverTime = UniqueComponent<gv>.Instance.Now;
					if (stamina >= maxStamina)
					{
						stamina = maxStamina;
					}
				}
				oldTime = ct;
				return stamina;
			});
		}

		/// <summary>
		/// Example: step 5, last recovery 10:00 and Now 10:03 give 2 minutes. If no point lies
		/// ahead within maxStamina steps, the result is zero.
		/// </summary>
		private static TimeSpan getOneRecoverTime(int oneRecoverTime, int maxStamina, DateTime lastRecoverTime)
		{
			var now = UniqueComponent<gv>.Instance.Now;
			var result = UniqueComponent<gv>.Instance.Now;
			for (int i = 0; i < maxStamina; ++i)
			{
				var t = lastRecoverTime.AddMinutes(oneRecoverTime * i);
				if (now < t)
				{
					result = t;
					break;
				}
			}
			return result - now;
		}


	}
}
