using Davinci.Unity.Utils;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// The loading indicator shown while the game waits for the server or for assets.
	/// </summary>
	public class NowLoading : UniqueComponent<NowLoading>
	{
		[SerializeField]
		private GameObject Indicator;

		/// <summary>
		/// Whether the indicator is shown.
		/// </summary>
		public bool IsShown { get { return this.Indicator.activeSelf; } }

		protected override void initialize()
		{
			base.initialize();

			this.Indicator.SetActive(false);
		}

		public void show()
		{
			this.Indicator.SetActive(true);
		}

		public void hide()
		{
			this.Indicator.SetActive(false);
		}
	}
}
