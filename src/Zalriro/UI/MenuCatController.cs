using Davinci.Unity;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// The cats walking on the main menu: they leave when the stage changes and the new stage's
	/// cats come in.
	/// </summary>
	public class MenuCatController : MyMonoBehaviour
	{
		/// <summary>
		/// Parent of the stage's cats.
		/// </summary>
		[SerializeField]
		private GameObject Cats;

		/// <summary>
		/// Whether the stage's cats are shown.
		/// </summary>
		public bool IsShowingStageCats { get { return this.Cats.activeSelf; } }

		public void requestCatLeave()
		{
			this.Cats.SetActive(false);
		}

		public void requestShowStageCats()
		{
			this.Cats.SetActive(true);
		}
	}
}
