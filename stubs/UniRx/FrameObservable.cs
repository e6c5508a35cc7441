// Replacement for the UniRx library: the engine-bound parts of Observable. Time runs on the engine
// stand-in's frame time (EngineHost.FrameUpdate and Time.time) on the frame thread: timers, Delay,
// EveryUpdate, NextFrame, ObserveEveryValueChanged; coroutines run as the engine's coroutines
// (FromCoroutine, StartAsCoroutine); ObserveOnMainThread hands values to the frame loop (EngineHost.post).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;
using RxDisposables = System.Reactive.Disposables;
using RxSubscribe = System.ObservableExtensions;

namespace UniRx
{
	public static partial class Observable
	{
		/// <summary>One value (0) once the frame time has advanced by dueTime.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, FrameScheduler.Instance);

		/// <summary>0, 1, 2, ... one each period of frame time.</summary>
		public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, FrameScheduler.Instance);

		/// <summary>The frame count since subscribing (0, 1, 2, ...), once a frame.</summary>
		public static IObservable<long> EveryUpdate() => Rx.Create<long>(observer =>
		{
			long count = 0;
			Action tick = () => observer.OnNext(count++);
			EngineHost.FrameUpdate += tick;
			return Disposable.Create(() => EngineHost.FrameUpdate -= tick);
		});

		/// <summary>One value at the next frame update, then completion.</summary>
		public static IObservable<Unit> NextFrame() => Rx.Create<Unit>(observer =>
		{
			Action tick = null;
			tick = () =>
			{
				EngineHost.FrameUpdate -= tick;
				observer.OnNext(Unit.Default);
				observer.OnCompleted();
			};
			EngineHost.FrameUpdate += tick;
			return Disposable.Create(() => EngineHost.FrameUpdate -= tick);
		});

		/// <summary>Each value (and the end) delayed by dueTime of frame time.</summary>
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) =>
			Rx.Delay(source, dueTime, FrameScheduler.Instance);

		/// <summary>Values, error and completion handed to the frame loop, in order, from any thread.</summary>
		public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.Create<T>(observer =>
			RxSubscribe.Subscribe(source,
				value => EngineHost.post(() => observer.OnNext(value)),
				error => EngineHost.post(() => observer.OnError(error)),
				() => EngineHost.post(observer.OnCompleted)));

		/// <summary>
		/// Each subscription starts the coroutine on the engine; the coroutine reports through the observer.
		/// Disposing the subscription requests cancellation and ends the coroutine at its next step.
		/// </summary>
		public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) => Rx.Create<T>(observer =>
		{
			var cancel = new RxDisposables.BooleanDisposable();
			CoroutineHost.start(untilCancelled(coroutine(observer, new CancellationToken(() => cancel.IsDisposed)), cancel));
			return cancel;
		});

		private static IEnumerator untilCancelled(IEnumerator routine, RxDisposables.BooleanDisposable cancel)
		{
			while (!cancel.IsDisposed && routine.MoveNext())
			{
				yield return routine.Current;
			}
		}

		/// <summary>
		/// A coroutine (to yield return) that subscribes and waits until the stream ends or the token is
		/// cancelled (then it unsubscribes). An error of the stream is thrown from the coroutine.
		/// </summary>
		public static IEnumerator StartAsCoroutine<T>(this IObservable<T> source, CancellationToken cancel)
		{
			var done = false;
			Exception error = null;
			using (RxSubscribe.Subscribe(source, _ => { }, e => { error = e; done = true; }, () => done = true))
			{
				while (!done && !cancel.IsCancellationRequested)
				{
					yield return null;
				}
			}
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		/// <summary>
		/// The selected value at once, then each distinct change, polled once a frame. Completes when the
		/// source is destroyed (an engine object) or garbage collected (any other object).
		/// </summary>
		public static IObservable<TProp> ObserveEveryValueChanged<TSource, TProp>(this TSource source, Func<TSource, TProp> propertySelector)
			where TSource : class
		{
			// An engine object is held (its destruction is visible); any other source only weakly.
			var engineObject = source as UnityEngine.Object;
			var weak = engineObject is null ? new WeakReference<TSource>(source) : null;
			bool alive(out TSource target)
			{
				if (weak != null) return weak.TryGetTarget(out target);
				target = (TSource)(object)engineObject;
				return engineObject != null;
			}
			return Rx.Create<TProp>(observer =>
			{
				if (!alive(out var first))
				{
					observer.OnCompleted();
					return RxDisposables.Disposable.Empty;
				}
				var current = propertySelector(first);
				first = null;
				observer.OnNext(current);
				Action poll = null;
				poll = () =>
				{
					if (!alive(out var target))
					{
						EngineHost.FrameUpdate -= poll;
						observer.OnCompleted();
						return;
					}
					var value = propertySelector(target);
					if (!EqualityComparer<TProp>.Default.Equals(current, value))
					{
						current = value;
						observer.OnNext(value);
					}
				};
				EngineHost.FrameUpdate += poll;
				return Disposable.Create(() => EngineHost.FrameUpdate -= poll);
			});
		}
	}

	/// <summary>
	/// Runs scheduled work on the frame loop once frame time reaches its due time. Work that comes due
	/// while due work runs (Rx's own follow-up steps) runs right after it, in the same frame.
	/// </summary>
	internal sealed class FrameScheduler : IScheduler
	{
		internal static readonly FrameScheduler Instance = new FrameScheduler();

		private static readonly DateTimeOffset Origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

		[ThreadStatic]
		private static Queue<Action> running;

		/// <summary>Frame time, in whole milliseconds so that frame steps compare exactly.</summary>
		public DateTimeOffset Now => Origin.AddTicks((long)Math.Round(Time.time * 1000.0) * TimeSpan.TicksPerMillisecond);

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
			this.Schedule(state, this.Now, action);

		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) =>
			this.Schedule(state, this.Now + dueTime, action);

		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			var work = new RxDisposables.SingleAssignmentDisposable();
			Action invoke = () =>
			{
				if (!work.IsDisposed) work.Disposable = action(this, state);
			};
			if (running != null && dueTime <= this.Now)
			{
				running.Enqueue(invoke);
				return work;
			}
			var fired = false;
			Action tick = null;
			tick = () =>
			{
				if (fired || this.Now < dueTime) return;
				fired = true;
				EngineHost.FrameUpdate -= tick;
				running = new Queue<Action>();
				try
				{
					invoke();
					while (running.Count > 0) running.Dequeue()();
				}
				finally
				{
					running = null;
				}
			};
			EngineHost.FrameUpdate += tick;
			return Disposable.Create(() =>
			{
				EngineHost.FrameUpdate -= tick;
				work.Dispose();
			});
		}
	}

	/// <summary>The engine object that runs FromCoroutine's coroutines; kept across scene loads.</summary>
	internal sealed class CoroutineHost : MonoBehaviour
	{
		private static CoroutineHost instance;

		internal static void start(IEnumerator routine)
		{
			if (instance == null)
			{
				var go = new GameObject("UniRxCoroutineHost");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<CoroutineHost>();
			}
			instance.StartCoroutine(routine);
		}
	}
}
