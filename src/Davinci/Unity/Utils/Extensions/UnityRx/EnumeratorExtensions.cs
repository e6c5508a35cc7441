using System;
using System.Collections;
using UniRx;

namespace Davinci.Unity.Utils.Extensions.UnityRx
{
	/// <summary>
	/// Coroutines as observables.
	/// </summary>
	public static class EnumeratorExtensions
	{
		/// <summary>
		/// Runs the coroutine on subscribe; emits once when it has ended, then completes.
		/// </summary>
		public static IObservable<Unit> ToObservable(this IEnumerator coroutine)
		{
			return Observable.FromCoroutine<Unit>((observer, cancel) => run(coroutine, observer, cancel));
		}

		private static IEnumerator run(IEnumerator coroutine, IObserver<Unit> observer, CancellationToken cancel)
		{
			yield return coroutine;
			if (cancel.IsCancellationRequested)
			{
				yield break;
			}
			observer.OnNext(Unit.Default);
			observer.OnCompleted();
		}
	}
}
