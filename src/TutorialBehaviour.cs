/*
 * Base class for one tutorial step. Subclasses return a coroutine that runs the step under a
 * cancel token. setSkipButton passes the negated CanSkip flag to TutorialObjects before the step
 * runs.
 */
using System.Collections;
using Davinci.Unity;
using Davinci.Unity.Utils;
using UnityEngine;
using UniRx;

namespace Zalriro
{
	public abstract class TutorialBehaviour : MyMonoBehaviour
	{
		[SerializeField]
		private bool CanSkip;

		[SerializeField]
		private TutorialObjects.Pivot SkipButtonPivot;

		public abstract IEnumerator createCoroutine(CancellationToken cancel);

		public void setSkipButton()
		{
			UniqueComponent<TutorialObjects>.Instance.setSkipButton(!CanSkip);
		}
	}
}
