/*
 * A tutorial step that shows a sprite window and a message window together, waits for one click on
 * the message window, and then hides both windows.
 */
using UniRx;
using System.Collections;
using Davinci.Unity;
using Davinci.Unity.Utils.Extensions.UnityRx;
using Davinci.Unity.Utils;
using Davinci.Unity.Utils.Extensions;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Zalriro
{
	public class SpriteMessageTutorial : TutorialBehaviour
	{
		[SerializeField] private TutorialObjects.Pivot Pivot;

		[SerializeField, Multiline] private string Message;

		[SerializeField] private Sprite TargetSprite;

		public override IEnumerator createCoroutine(CancellationToken cancel)
		{
			var instance = UniqueComponent<TutorialObjects>.Instance;
			instance.setSpriteWindow(TargetSprite);
			instance.setMessageWindow(Message, Pivot);
			instance.activeMessageWindow(true);
			instance.activeSpriteWindow(true);
			// Take(1) ends the wait after the first click, and the cancel token passed in by the
			// step runner can stop it earlier.
			yield return instance.onClickMessageWindowAsync().Take(1).StartAsCoroutine(cancel);
			instance.activeMessageWindow(false);
			instance.activeSpriteWindow(false);
		}
	}
}
