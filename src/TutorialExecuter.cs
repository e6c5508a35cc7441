/*
 * Runs one tutorial once, when IsStartCheckTutorial first becomes true and the player's
 * TutorialProgress equals TutorialType. It then activates TutorialObjects, plays each step of
 * Sequence in order and deactivates them. IsTutorialEnd turns true when the check finishes,
 * whether or not the tutorial played. skip stops the run and leaves for the main menu.
 */
using UniRx;
using System;
using System.Collections.Generic;
using Davinci.Unity;
using System.Collections;
using System.Linq;
using Davinci.Unity.Utils;
using UnityEngine;
using Davinci.Unity.Utils.Extensions.UnityRx;

namespace Zalriro
{
	public class TutorialExecuter : MyMonoBehaviour
	{
		public enum Type
		{
			Main_Complete, //永続的に表示されるすべてのチュートリアルが完了
			Main_1, //最初のギャラリー解説
			Main_2, //カード倉庫解説
			Main_3, //ステージ解説
		}

		[SerializeField]
		private Type TutorialType;

		[SerializeField]
		private List<TutorialBehaviour> Sequence;

		[SerializeField]
		private BoolReactiveProperty IsStartCheckTutorial;

		private ReactiveProperty<bool> isTutorialEndPropertyField;

		public IReadOnlyReactiveProperty<bool> IsTutorialEnd
		{
			get { return isTutorialEndPropertyField; }
		}

		private IDisposable Subscription{ get; set; }

		public void startCheckTutorial()
		{
			IsStartCheckTutorial.Value = true;
		}

		public void skip()
		{
			// Disposing ends the run before it completes, so neither deactivateTutorial nor the
			// IsTutorialEnd update happens on this path.
			this.Subscription.Dispose();
			UniqueComponent<gv>.Instance.skipTutorial();
			SceneCoordinator.Instance.toMainMenu();
		}

		/// <summary>
		/// Cancellation and a normal end both emit one value and then complete, so the Do callback
		/// runs exactly once.
		/// </summary>
		private IEnumerator executeSequence(IObserver<Unit> observer, CancellationToken cancel)
		{
			foreach (var behaviour in Sequence)
			{
				if (cancel.IsCancellationRequested)
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
					yield break;
				}
				behaviour.setSkipButton();
				yield return behaviour.createCoroutine(cancel).ToObservable().StartAsCoroutine(cancel);
			}
			if (cancel.IsCancellationRequested)
			{
				observer.OnNext(Unit.Default);
				observer.OnCompleted();
				yield break;
			}
			observer.OnNext(Unit.Default);
			observer.OnCompleted();
		}

		private void Awake()
		{
			// The property is created in Awake so that other components can read IsTutorialEnd in
			// their Start.
			this.isTutorialEndPropertyField = new ReactiveProperty<bool>();
		}

		private void Start()
		{
			// A ReactiveProperty sends its current value on subscribe, so a true set in the
			// inspector starts the check at once. Take(1) makes the check run only once.
			this.Subscription = IsStartCheckTutorial.Where(x => x).Take(1)
				.Select((_) => UniqueComponent<gv>.Instance.My.TutorialProgress)
				.SelectMany((progress) =>
			{
				if (TutorialType == progress)
				{
					//チュートリアルを再生する前段階
					UniqueComponent<TutorialObjects>.Instance.activateTutorial(this);
					return Observable.FromCoroutine<Unit>((observer, cancel) => executeSequence(observer, cancel))
						.Do((_) =>
						{
							//Endになったら行う処理
							UniqueComponent<TutorialObjects>.Instance.deactivateTutorial();
						});
				}
				else
				{
					return Observable.ReturnUnit();
				}
			})
				.Subscribe((a) =>
				{
				}, () =>
				{
					this.isTutorialEndPropertyField.Value = true;
				})
				.AddTo(this);
		}
	}
}
