using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Music asset, loaded from Resources by <see cref="MusicInfoLoader"/>.
	/// </summary>
	public class MusicInfo : ScriptableObject
	{
		/// <summary>
		/// The title shown to the player.
		/// </summary>
		public string Name;
	}
}
