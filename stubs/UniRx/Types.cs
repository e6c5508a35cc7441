// Replacement for the UniRx library: its small value types (Unit, Tuple, CancellationToken), Disposable
// and Subject, on System.Reactive. System.IObservable/IObserver are the ones used; none is declared here.
using System;
using RxDisposable = System.Reactive.Disposables.Disposable;
using RxSubject = System.Reactive.Subjects;

namespace UniRx
{
	/// <summary>The single value of a stream that only signals.</summary>
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		public static Unit Default => default;

		public bool Equals(Unit other) => true;

		public override bool Equals(object obj) => obj is Unit;

		public override int GetHashCode() => 0;

		public override string ToString() => "()";
	}

	/// <summary>Three values together.</summary>
	public readonly struct Tuple<T1, T2, T3>
	{
		public Tuple(T1 item1, T2 item2, T3 item3)
		{
			this.Item1 = item1;
			this.Item2 = item2;
			this.Item3 = item3;
		}

		public T1 Item1 { get; }

		public T2 Item2 { get; }

		public T3 Item3 { get; }
	}

	/// <summary>Tells a coroutine started for a stream that its subscription was disposed.</summary>
	public readonly struct CancellationToken
	{
		private readonly Func<bool> isCancelled;

		internal CancellationToken(Func<bool> isCancelled) => this.isCancelled = isCancelled;

		public bool IsCancellationRequested => this.isCancelled != null && this.isCancelled();
	}

	public static class Disposable
	{
		/// <summary>A disposable that runs the action once, on the first Dispose.</summary>
		public static IDisposable Create(Action dispose) => RxDisposable.Create(dispose);
	}

	/// <summary>A stream the owner pushes values into.</summary>
	public sealed class Subject<T> : IObservable<T>, IObserver<T>
	{
		private readonly RxSubject.Subject<T> inner = new RxSubject.Subject<T>();

		public void OnNext(T value) => this.inner.OnNext(value);

		public void OnError(Exception error) => this.inner.OnError(error);

		public void OnCompleted() => this.inner.OnCompleted();

		public IDisposable Subscribe(IObserver<T> observer) => this.inner.Subscribe(observer);
	}
}
