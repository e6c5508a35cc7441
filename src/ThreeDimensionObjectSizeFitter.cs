/*
 * Scales this object once, at Start, to the target canvas's world scale times UnitScale and
 * BaseScale on x and y, and keeps the canvas's z.
 */
using Davinci.Unity;
using UnityEngine;

namespace Zalriro
{
	public class ThreeDimensionObjectSizeFitter : MyMonoBehaviour
	{
		[SerializeField]
		private Vector2 UnitScale;
		[SerializeField]
		private Vector2 BaseScale;
		[SerializeField] private Canvas Target;

		private void updateScale()
		{
			// Example: a lossy x of 0.01, a UnitScale x of 100 and a BaseScale x of 0.5 give 0.5.
			var scale = Target.transform.lossyScale;
			scale.x *= UnitScale.x * BaseScale.x;
			scale.y *= UnitScale.y * BaseScale.y;
			this.transform.localScale = scale;
		}

		private void Start()
		{
			updateScale();
		}
	}
}
