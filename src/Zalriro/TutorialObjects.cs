using System;
using Davinci.Unity.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Zalriro
{
	/// <summary>
	/// The tutorial's screen objects: a layer over the screen, a message window, a sprite window,
	/// a tap point on a target button and a skip button. All are hidden until a tutorial shows them.
	/// </summary>
	public class TutorialObjects : UniqueComponent<TutorialObjects>
	{
		/// <summary>
		/// Where a window is placed on the screen.
		/// </summary>
		public enum Pivot
		{
			Bottom,
			Center,
			Top,
		}

		/// <summary>
		/// How far a window at the top or bottom is placed from the center.
		/// </summary>
		private const float Window_Offset = 300f;

		[SerializeField]
		private GameObject TutorialLayer;

		[SerializeField]
		private Button MessageWindow;

		[SerializeField]
		private Text MessageText;

		[SerializeField]
		private Image SpriteWindow;

		[SerializeField]
		private GameObject TapPoint;

		[SerializeField]
		private Button SkipButton;

		/// <summary>
		/// The executer whose tutorial is shown; the skip button skips it.
		/// </summary>
		private TutorialExecuter Executer { get; set; }

		protected override void initialize()
		{
			base.initialize();
			this.SkipButton.OnClickAsObservable()
				.Subscribe((_) =>
				{
					var executer = this.Executer;
					if (executer != null)
					{
						this.deactivateTutorial();
						executer.skip();
					}
				})
				.AddTo(this);
			this.deactivateTutorial();
		}

		/// <summary>
		/// Shows the sprite in the sprite window.
		/// </summary>
		public void setSpriteWindow(Sprite sprite)
		{
			this.SpriteWindow.sprite = sprite;
		}

		/// <summary>
		/// Sets the message and places the message window at the pivot.
		/// </summary>
		public void setMessageWindow(string message, Pivot pivot)
		{
			this.MessageText.text = message;
			var y = pivot == Pivot.Top ? Window_Offset : pivot == Pivot.Bottom ? -Window_Offset : 0f;
			this.MessageWindow.transform.localPosition = new Vector3(0f, y, 0f);
		}

		/// <summary>
		/// Shows or hides the message window and its text.
		/// </summary>
		public void activeMessageWindow(bool active)
		{
			this.MessageWindow.gameObject.SetActive(active);
			this.MessageText.gameObject.SetActive(active);
		}

		/// <summary>
		/// Shows or hides the sprite window.
		/// </summary>
		public void activeSpriteWindow(bool active)
		{
			this.SpriteWindow.gameObject.SetActive(active);
		}

		/// <summary>
		/// Emits on each click of the message window.
		/// </summary>
		public IObservable<Unit> onClickMessageWindowAsync()
		{
			return this.MessageWindow.OnClickAsObservable();
		}

		/// <summary>
		/// Places the tap point on the target button, shifted by the offset.
		/// </summary>
		public void setTapPoint(Button target, Vector2 offset)
		{
			this.TapPoint.transform.position = target.transform.position + new Vector3(offset.x, offset.y, 0f);
		}

		/// <summary>
		/// Shows or hides the tap point.
		/// </summary>
		public void activeTapPoint(bool active)
		{
			this.TapPoint.SetActive(active);
		}

		/// <summary>
		/// Emits once when the target button itself is clicked, then completes.
		/// </summary>
		public IObservable<Unit> onClickTapPointAsync(Button target)
		{
			return target.OnClickAsObservable().Take(1);
		}

		/// <summary>
		/// Hides the skip button when <paramref name="hidden"/> is true (the step cannot be
		/// skipped), shows it otherwise.
		/// </summary>
		public void setSkipButton(bool hidden)
		{
			this.SkipButton.gameObject.SetActive(!hidden);
		}

		/// <summary>
		/// Shows the tutorial layer for the executer; the skip button skips its tutorial.
		/// </summary>
		public void activateTutorial(TutorialExecuter executer)
		{
			this.Executer = executer;
			this.gameObject.SetActive(true);
			this.TutorialLayer.SetActive(true);
		}

		/// <summary>
		/// Hides the layer and every window of the tutorial that ended.
		/// </summary>
		public void deactivateTutorial()
		{
			this.Executer = null;
			this.TutorialLayer.SetActive(false);
			this.activeMessageWindow(false);
			this.activeSpriteWindow(false);
			this.activeTapPoint(false);
			this.SkipButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides the tutorial objects altogether, once no tutorial is left to play.
		/// </summary>
		public void deactivate()
		{
			this.deactivateTutorial();
			this.gameObject.SetActive(false);
		}
	}
}
