using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Cat asset, loaded from Resources by <see cref="CatInfoLoader"/> (Assets/Cats/{id}/CatInfo).
	/// </summary>
	public class CatInfo : ScriptableObject
	{
		/// <summary>
		/// The cat id (e.g. CT0010001).
		/// </summary>
		public string Id;

		/// <summary>
		/// The cat name.
		/// </summary>
		public string Name;

		/// <summary>
		/// The text shown in the cat detail.
		/// </summary>
		public string Description;

		/// <summary>
		/// Rarity from 1; 13 and above is rare, 16 and above special.
		/// </summary>
		public int Rare;

		/// <summary>
		/// The cat picture.
		/// </summary>
		public Sprite Cat;
	}
}
