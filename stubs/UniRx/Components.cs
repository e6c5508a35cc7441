// Replacement for the UniRx library: the links between streams and engine components: AddTo and
// TakeUntilDestroy (through a destroy trigger on the component's GameObject), the UI streams
// (OnClickAsObservable, OnValueChangedAsObservable, SubscribeToText) and the trigger base class.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;
using RxSubject = System.Reactive.Subjects;

namespace UniRx
{
	public static class DisposableExtensions
	{
		/// <summary>Disposes the receiver when the component's GameObject is destroyed (at once if it already is).</summary>
		public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
		{
			if (component == null)
			{
				disposable.Dispose();
				return disposable;
			}
			ObservableDestroyTrigger.of(component.gameObject).add(disposable);
			return disposable;
		}
	}

	public static partial class Observable
	{
		/// <summary>The source until the component's GameObject is destroyed, then completion.</summary>
		public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component component) =>
			Rx.Defer(() => component == null
				? Rx.Empty<T>()
				: Rx.TakeUntil(source, ObservableDestroyTrigger.of(component.gameObject).destroyed));
	}

	public static class UnityUIComponentExtensions
	{
		public static IObservable<Unit> OnClickAsObservable(this Button button) => Rx.Create<Unit>(observer =>
		{
			UnityAction listener = () => observer.OnNext(Unit.Default);
			button.onClick.AddListener(listener);
			return Disposable.Create(() => button.onClick.RemoveListener(listener));
		});

		/// <summary>The current value at once, then each change.</summary>
		public static IObservable<float> OnValueChangedAsObservable(this Slider slider) => Rx.Create<float>(observer =>
		{
			observer.OnNext(slider.value);
			UnityAction<float> listener = observer.OnNext;
			slider.onValueChanged.AddListener(listener);
			return Disposable.Create(() => slider.onValueChanged.RemoveListener(listener));
		});

		public static IDisposable SubscribeToText(this IObservable<string> source, Text text) => source.Subscribe(x => text.text = x);
	}
}

namespace UniRx.Triggers
{
	/// <summary>Base of the components that turn engine messages into streams; completes them on OnDestroy.</summary>
	public abstract class ObservableTriggerBase : MonoBehaviour
	{
		protected virtual void OnDestroy()
		{
			this.RaiseOnCompletedOnDestroy();
		}

		/// <summary>Completes the trigger's streams; called once when the component is destroyed.</summary>
		protected abstract void RaiseOnCompletedOnDestroy();
	}

	/// <summary>Disposes what AddTo registered and signals TakeUntilDestroy when its GameObject is destroyed.</summary>
	internal sealed class ObservableDestroyTrigger : ObservableTriggerBase
	{
		// Not serialized: a copy made by Instantiate starts with its own, empty state.
		private List<IDisposable> disposables = new List<IDisposable>();
		private RxSubject.AsyncSubject<Unit> onDestroy = new RxSubject.AsyncSubject<Unit>();

		/// <summary>Emits once (then completes) when the GameObject is destroyed; late subscribers still get it.</summary>
		internal IObservable<Unit> destroyed => this.onDestroy;

		internal static ObservableDestroyTrigger of(GameObject gameObject)
		{
			var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
			return trigger != null ? trigger : gameObject.AddComponent<ObservableDestroyTrigger>();
		}

		internal void add(IDisposable disposable)
		{
			if (this.disposables == null)
			{
				disposable.Dispose();
				return;
			}
			this.disposables.Add(disposable);
		}

		protected override void RaiseOnCompletedOnDestroy()
		{
			var list = this.disposables;
			this.disposables = null;
			foreach (var disposable in list)
			{
				disposable.Dispose();
			}
			this.onDestroy.OnNext(Unit.Default);
			this.onDestroy.OnCompleted();
		}
	}
}
