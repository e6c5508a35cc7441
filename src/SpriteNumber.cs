/*
 * Draws an integer with one Image per digit, lowest digit in Digit[0], and hides the images above
 * the highest digit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalriro
{
	public class SpriteNumber : SpriteNumberBase
	{
		private void zero()
		{
			Digit[0].sprite = Numbers[0];
			for (var i = 1; i < Digit.Length; i++)
				Digit[i].gameObject.SetActive(false);
		}

		protected override void updateValue(int value)
		{
			// Zero takes its own path because the loop below would hide every image for it.
			if (value == 0)
			{
				zero();
				return;
			}

			// Example: 305 with four images sets Digit[0..2] to 5, 0, 3 and hides Digit[3]. The
			// inner 0 is still shown because the remaining value, 30, is not yet zero.
			foreach (var image in Digit)
			{
				if (value != 0)
				{
					image.sprite = Numbers[value % 10];
					image.gameObject.SetActive(true);
				}
				else
				{
					image.gameObject.SetActive(false);
				}
				value /= 10;
			}
		}
	}
}
