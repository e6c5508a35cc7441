/*
 * Holds an integer plus the digit sprites and images that subclasses use to draw it. Setting Value
 * redraws at once. A per-frame watch set up in Awake also redraws whenever the stored value
 * changes, and that includes edits to the serialized field.
 */
using UnityEngine;
using Davinci.Unity;
using Davinci.Unity.Utils.Extensions.UnityRx;
using UnityEngine.UI;
using UniRx;

namespace Zalriro
{
	public abstract class SpriteNumberBase : MyMonoBehaviour
	{
		[SerializeField]
		private int value;

		[SerializeField]
		private Sprite[] numbers = new Sprite[10];

		[SerializeField]
		private Image[] digit;

		public int Value
		{
			get { return value; }
			set
			{
				this.value = value;
				updateValue(value);
			}
		}

		protected Sprite[] Numbers
		{
			get { return numbers; }
		}

		protected Image[] Digit
		{
			get { return digit; }
		}

		/// <summary>
		/// 値に変化があったときに表示を更新する
		/// </summary>
		/// <param name="value"></param>
		protected abstract void updateValue(int value);

		private void Awake()
		{
			this.gameObject.ObserveEveryValueChanged((_)=>Value)
					.Subscribe((_)=>
					{
						// Drawing is skipped while no digit images are assigned.
						if(Digit.Length == 0){ return; }
						updateValue(value);
					}
							).AddTo(this);

		}
	}
}
