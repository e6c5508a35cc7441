// Replacement for the UniRx library: the Observable factories and operators the game calls, each handed
// to System.Reactive (which stays invisible to the game's code), plus UniRx's Subscribe overloads.
using System;
using System.Collections.Generic;
using System.Linq;
using Rx = System.Reactive.Linq.Observable;
using RxSubscribe = System.ObservableExtensions;

namespace UniRx
{
	public static partial class Observable
	{
		// ---- factories ----

		public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

		public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) => Rx.Defer(observableFactory);

		public static IObservable<T> Return<T>(T value) => Rx.Return(value);

		public static IObservable<Unit> ReturnUnit() => Rx.Return(Unit.Default);

		public static IObservable<T> Empty<T>() => Rx.Empty<T>();

		/// <summary>Runs the function on the thread pool and emits its result.</summary>
		public static IObservable<T> Start<T>(Func<T> function) => Rx.Start(function);

		public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);

		/// <summary>The last value of every source, in source order, once all have completed; no sources give an empty array.</summary>
		public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) =>
			sources.Length == 0 ? Rx.Return(new T[0]) : System.Reactive.Linq.ObservableEx.ForkJoin(sources);

		// ---- operators ----

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) =>
			Rx.SelectMany(source, selector);

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

		public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

		public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

		public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator) => Rx.Scan(source, accumulator);

		public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => Rx.StartWith<T>(source, value);

		public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);

		/// <summary>The sources one after another.</summary>
		public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) => Rx.Concat(sources);

		public static IObservable<T[]> ToArray<T>(this IObservable<T> source) => Rx.ToArray(source);

		public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources) => WhenAll(sources.ToArray());

		public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

		public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Rx.Finally(source, finallyAction);

		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

		// ---- subscribing (an error nobody handles is thrown) ----

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => RxSubscribe.Subscribe(source, onNext);

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
			RxSubscribe.Subscribe(source, onNext, onError);

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
			RxSubscribe.Subscribe(source, onNext, onCompleted);

	}
}
