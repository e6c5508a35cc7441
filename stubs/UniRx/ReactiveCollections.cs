// Replacement for the UniRx library: ReactiveCollection, ReactiveDictionary (collections that report their
// changes as streams) and ToReactiveCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RxSubject = System.Reactive.Subjects;

namespace UniRx
{
	public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; }
	}

	/// <summary>A list (the game only reads it).</summary>
	public class ReactiveCollection<T> : Collection<T>, IReadOnlyReactiveCollection<T>
	{
		/// <summary>
		/// Unlike UniRx's ReactiveCollection, which reports each add, removal, move and
		/// replacement, this list has no change streams.
		/// </summary>
		public ReactiveCollection()
		{
		}

		public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection))
		{
		}
	}

	public readonly struct DictionaryAddEvent<TKey, TValue>
	{
		public DictionaryAddEvent(TKey key, TValue value)
		{
			this.Key = key;
			this.Value = value;
		}

		public TKey Key { get; }

		public TValue Value { get; }
	}

	public readonly struct DictionaryReplaceEvent<TKey, TValue>
	{
		public DictionaryReplaceEvent(TKey key, TValue oldValue, TValue newValue)
		{
			this.Key = key;
			this.OldValue = oldValue;
			this.NewValue = newValue;
		}

		public TKey Key { get; }

		public TValue OldValue { get; }

		public TValue NewValue { get; }
	}

	public interface IReadOnlyReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		int Count { get; }

		TValue this[TKey key] { get; }

		bool ContainsKey(TKey key);

		bool TryGetValue(TKey key, out TValue value);

		IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd();

		IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace();

		IObservable<int> ObserveCountChanged();
	}

	/// <summary>A dictionary that reports adds, replacements and count changes.</summary>
	public class ReactiveDictionary<TKey, TValue> : IReadOnlyReactiveDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
		private RxSubject.Subject<DictionaryAddEvent<TKey, TValue>> added;
		private RxSubject.Subject<DictionaryReplaceEvent<TKey, TValue>> replaced;
		private RxSubject.Subject<int> countChanged;

		public int Count => this.inner.Count;

		/// <summary>Setting an existing key reports a replacement; a new key an add and the new count.</summary>
		public TValue this[TKey key]
		{
			get => this.inner[key];
			set
			{
				if (this.inner.TryGetValue(key, out var old))
				{
					this.inner[key] = value;
					this.replaced?.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value));
				}
				else
				{
					this.Add(key, value);
				}
			}
		}

		public bool ContainsKey(TKey key) => this.inner.ContainsKey(key);

		public bool TryGetValue(TKey key, out TValue value) => this.inner.TryGetValue(key, out value);

		public void Add(TKey key, TValue value)
		{
			this.inner.Add(key, value);
			this.added?.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
			this.countChanged?.OnNext(this.inner.Count);
		}

		/// <summary>
		/// Unlike UniRx, which also signals ObserveReset on Clear, only the count is reported here;
		/// this dictionary also has no Remove or ObserveRemove.
		/// </summary>
		public void Clear()
		{
			var before = this.inner.Count;
			this.inner.Clear();
			if (before > 0) this.countChanged?.OnNext(0);
		}

		public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() =>
			this.added ??= new RxSubject.Subject<DictionaryAddEvent<TKey, TValue>>();

		public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() =>
			this.replaced ??= new RxSubject.Subject<DictionaryReplaceEvent<TKey, TValue>>();

		/// <summary>The new count after each change of it.</summary>
		public IObservable<int> ObserveCountChanged() => this.countChanged ??= new RxSubject.Subject<int>();

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.inner.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	public static class ReactiveCollectionExtensions
	{
		public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source) => new ReactiveCollection<T>(source);
	}
}
