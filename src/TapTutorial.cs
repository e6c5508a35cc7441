/*
 * A tutorial step that places the tap marker on a button, shifted by Offset, and shows it. It
 * waits until that button's tap is reported or the step is cancelled, then hides the marker.
 */
using UniRx;
using System.Collections.Generic;
using Davinci.Unity;
using System.Collections;
using UnityEngine;
using Davinci.Unity.Utils;
using UnityEngine.UI;

namespace Zalriro
{
	public class TapTutorial : TutorialBehaviour
	{
		[SerializeField]
		private Button Target;

		//ターゲットからこのオブジェクトにズラすならプラスを書くこと。
		[SerializeField]
		private Vector2 Offset;

		public override IEnumerator createCoroutine(CancellationToken cancel)
		{
			UniqueComponent<TutorialObjects>.Instance.setTapPoint(Target, this.Offset);
			UniqueComponent<TutorialObjects>.Instance.activeTapPoint(true);
			yield return UniqueComponent<TutorialObjects>.Instance.onClickTapPointAsync(Target).StartAsCoroutine(cancel);
			UniqueComponent<TutorialObjects>.Instance.activeTapPoint(false);
		}
	}
}
