using System;
using System.Collections.Generic;
using Davinci.Unity;
using Davinci.Unity.Extensions;
using UniRx;
using UnityEngine;

namespace Zalriro.Helper
{
	/// <summary>
	/// Small reactive helpers: dialogs, tweens, animations, resources and reactive dictionaries.
	/// </summary>
	public static class EtcHelper
	{
		/// <summary>
		/// Shows an OK dialog; emits once the player closes it, then completes.
		/// </summary>
		public static IObservable<Unit> ConfirmAsObservable(this MessageBox box, string title, string message)
		{
			return Observable.Create<Unit>(observer =>
			{
				box.confirm(title, message, selected =>
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
				});
				return Disposable.Create(() => { });
			});
		}

		/// <summary>
		/// Shows a Yes/No dialog; emits the player's choice, then completes.
		/// </summary>
		public static IObservable<MessageBox.Selected> YesNoAsObservable(this MessageBox box, string title, string message)
		{
			return Observable.Create<MessageBox.Selected>(observer =>
			{
				box.yesNo(title, message, selected =>
				{
					observer.OnNext(selected);
					observer.OnCompleted();
				});
				return Disposable.Create(() => { });
			});
		}

		/// <summary>
		/// Scales target (x and y; z kept) from its current scale over duration seconds of frame
		/// time; emits when the scale is reached, then completes.
		/// </summary>
		public static IObservable<Unit> ScaleToAsObservable(GameObject target, float x, float y, float duration)
		{
			return Observable.Defer(() =>
			{
				target.ScaleTo(x, y, duration);
				return Alarm.timer(duration);
			});
		}

		/// <summary>
		/// Each time trigger emits, scales target as <see cref="ScaleToAsObservable(GameObject, float, float, float)"/>
		/// and then passes the trigger's value on.
		/// </summary>
		public static IObservable<T> ScaleToAsObservable<T>(IObservable<T> trigger, GameObject target, float x, float y, float duration)
		{
			return trigger.SelectMany(value => ScaleToAsObservable(target, x, y, duration).Select(_ => value));
		}

		/// <summary>
		/// Plays the animator's default state; emits when it stops playing, then completes. With
		/// activate, its object is shown while playing and hidden afterwards.
		/// </summary>
		public static IObservable<Unit> PlayAnimatorAsObservable(Animator animator, bool activate)
		{
			return Observable.Defer(() =>
			{
				if (activate)
				{
					animator.gameObject.SetActive(true);
				}
				animator.Play(Default_State_Name);
				return waitWhile(() => animator.isPlaying, () =>
				{
					if (activate)
					{
						animator.gameObject.SetActive(false);
					}
				});
			});
		}

		/// <summary>
		/// Plays the animation; emits when it stops playing, then completes. With activate, its
		/// object is shown while playing and hidden afterwards.
		/// </summary>
		public static IObservable<Unit> PlayAnimationAsObservable(Animation animation, bool activate)
		{
			return Observable.Defer(() =>
			{
				if (activate)
				{
					animation.gameObject.SetActive(true);
				}
				animation.Play();
				return waitWhile(() => animation.isPlaying, () =>
				{
					if (activate)
					{
						animation.gameObject.SetActive(false);
					}
				});
			});
		}

		/// <summary>
		/// Loads the resource at path (under Resources); emits it (null when missing), then completes.
		/// </summary>
		public static IObservable<T> LoadResourceAsync<T>(string path) where T : UnityEngine.Object
		{
			return Observable.Defer(() => Observable.Return(Resources.Load<T>(path)));
		}

		/// <summary>
		/// The value of key: the current one on subscribe when present, then each value it is set to.
		/// </summary>
		public static IObservable<TValue> ObserveValueUpdate<TKey, TValue>(IReadOnlyReactiveDictionary<TKey, TValue> dictionary, TKey key)
		{
			return Observable.Defer(() =>
			{
				var comparer = EqualityComparer<TKey>.Default;
				var updates = Observable.Merge(
					dictionary.ObserveAdd().Where(x => comparer.Equals(x.Key, key)).Select(x => x.Value),
					dictionary.ObserveReplace().Where(x => comparer.Equals(x.Key, key)).Select(x => x.NewValue));
				TValue current;
				return dictionary.TryGetValue(key, out current) ? updates.StartWith(current) : updates;
			});
		}

		/// <summary>
		/// For each value of source, shows <see cref="NowLoading"/> while the observable made by
		/// selector runs and hides it when that ends.
		/// </summary>
		public static IObservable<TR> ProcessWaiting<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
		{
			return source.SelectMany(value => Observable.Defer(() =>
			{
				NowLoading.Instance.show();
				return selector(value);
			})
			.Finally(() => NowLoading.Instance.hide()));
		}

		/// <summary>
		/// Clears the dictionary and refills it from source; a later duplicate key overwrites an
		/// earlier one.
		/// </summary>
		public static void Replace<TSrc, TKey, TValue>(this ReactiveDictionary<TKey, TValue> dictionary, IEnumerable<TSrc> source, Func<TSrc, TKey> keySelector, Func<TSrc, TValue> valueSelector)
		{
			dictionary.Clear();
			foreach (var item in source)
			{
				dictionary[keySelector(item)] = valueSelector(item);
			}
		}

		/// <summary>
		/// The state <see cref="PlayAnimatorAsObservable"/> plays.
		/// </summary>
		private const string Default_State_Name = "Default";

		/// <summary>
		/// Emits once, on the first frame where playing is false, after running onEnd.
		/// </summary>
		private static IObservable<Unit> waitWhile(Func<bool> playing, Action onEnd)
		{
			return Observable.EveryUpdate()
				.Where(_ => !playing())
				.Take(1)
				.Do(_ => onEnd())
				.AsUnitObservable();
		}
	}
}
