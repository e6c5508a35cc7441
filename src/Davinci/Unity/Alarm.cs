using System;
using UniRx;

namespace Davinci.Unity
{
	/// <summary>
	/// Timers on frame time.
	/// </summary>
	public static class Alarm
	{
		/// <summary>
		/// Emits once after the given seconds, then completes.
		/// </summary>
		public static IObservable<Unit> timer(float seconds)
		{
			return Observable.Timer(TimeSpan.FromSeconds(seconds)).AsUnitObservable();
		}

		/// <summary>
		/// Emits 0, 1, 2, ... once every given seconds, the first after one interval.
		/// </summary>
		public static IObservable<int> interval(float seconds)
		{
			return Observable.Interval(TimeSpan.FromSeconds(seconds)).Select(x => (int)x);
		}

		/// <summary>
		/// Emits once on the next frame, then completes.
		/// </summary>
		public static IObservable<Unit> nextFrame()
		{
			return Observable.NextFrame();
		}
	}
}
