// Replacement for the UniRx library: ReactiveProperty, BoolReactiveProperty, ReadOnlyReactiveProperty and
// ToReadOnlyReactiveProperty. A subscriber gets the current value at once, then only distinct later values.
using System;
using System.Collections.Generic;
using UnityEngine;
using RxSubject = System.Reactive.Subjects;
using RxSubscribe = System.ObservableExtensions;

namespace UniRx
{
	public interface IReadOnlyReactiveProperty<T> : IObservable<T>
	{
		T Value { get; }
	}

	/// <summary>A value that notifies its subscribers when it changes.</summary>
	[Serializable]
	public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
	{
		[SerializeField]
		private T value;

		[NonSerialized]
		private RxSubject.Subject<T> publisher;

		public ReactiveProperty() : this(default(T))
		{
		}

		public ReactiveProperty(T initialValue)
		{
			this.value = initialValue;
		}

		/// <summary>Setting a value equal to the current one notifies nobody.</summary>
		public T Value
		{
			get => this.value;
			set
			{
				if (!EqualityComparer<T>.Default.Equals(this.value, value))
				{
					this.SetValueAndForceNotify(value);
				}
			}
		}

		/// <summary>Sets the value and notifies even when it is unchanged.</summary>
		public void SetValueAndForceNotify(T value)
		{
			this.value = value;
			this.publisher?.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			observer.OnNext(this.value);
			return (this.publisher ??= new RxSubject.Subject<T>()).Subscribe(observer);
		}
	}

	[Serializable]
	public class BoolReactiveProperty : ReactiveProperty<bool>
	{
		public BoolReactiveProperty()
		{
		}

		public BoolReactiveProperty(bool initialValue) : base(initialValue)
		{
		}
	}

	/// <summary>
	/// The latest distinct value of a source it subscribes to at once. A subscriber gets the latest value
	/// when there is one, then the later ones; it completes with the source or on Dispose.
	/// </summary>
	public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
	{
		private readonly RxSubject.Subject<T> publisher = new RxSubject.Subject<T>();
		private readonly IDisposable sourceSubscription;
		private bool hasValue;
		private T latest;

		internal ReadOnlyReactiveProperty(IObservable<T> source)
		{
			this.sourceSubscription = RxSubscribe.Subscribe(source, this.onNext, this.publisher.OnError, this.publisher.OnCompleted);
		}

		public T Value => this.latest;

		private void onNext(T value)
		{
			if (this.hasValue && EqualityComparer<T>.Default.Equals(this.latest, value)) return;
			this.hasValue = true;
			this.latest = value;
			this.publisher.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (this.hasValue)
			{
				observer.OnNext(this.latest);
			}
			return this.publisher.Subscribe(observer);
		}

		public void Dispose()
		{
			this.sourceSubscription?.Dispose();
			this.publisher.OnCompleted();
		}
	}

	public static class ReactivePropertyExtensions
	{
		public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) =>
			new ReadOnlyReactiveProperty<T>(source);
	}
}
