using Davinci.Unity;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// A cat's animation object: which cat it shows and which of its animation states plays.
	/// </summary>
	public class CatAnimationController : MyMonoBehaviour
	{
		private const int State_Count = 3;

		[SerializeField]
		private string CatId;

		[SerializeField]
		private int State;

		/// <summary>
		/// Id of the cat shown.
		/// </summary>
		public string TypeId
		{
			get { return this.CatId; }
			set { this.CatId = value; }
		}

		/// <summary>
		/// Index of the animation state playing, 0 being the first.
		/// </summary>
		public int StateIndex { get { return this.State; } }

		/// <summary>
		/// Back to the first animation state.
		/// </summary>
		public void resetState()
		{
			this.State = 0;
		}

		/// <summary>
		/// On to the next animation state, after the last back to the first.
		/// </summary>
		public void changeNextState()
		{
			this.State = (this.State + 1) % State_Count;
		}
	}
}
