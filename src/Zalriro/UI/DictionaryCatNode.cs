using Davinci.Unity;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// One cat slot of the stage view: a cat that can be met on the stage, or a secret slot.
	/// </summary>
	public class DictionaryCatNode : MyMonoBehaviour
	{
		/// <summary>
		/// Cover shown over a secret slot.
		/// </summary>
		[SerializeField]
		private GameObject Secret;

		/// <summary>
		/// The cat shown, null for a secret slot.
		/// </summary>
		public string CatId { get; private set; }

		/// <summary>
		/// Whether the slot is secret.
		/// </summary>
		public bool IsSecret { get { return this.Secret.activeSelf; } }

		public void initializeForStageSelect(string catId)
		{
			this.CatId = catId;
			this.Secret.SetActive(false);
		}

		public void initializeSecret()
		{
			this.CatId = null;
			this.Secret.SetActive(true);
		}
	}
}
