using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Stage asset, loaded from Resources by <see cref="StageLoader"/> (Assets/ST001/{id}/StageInfo).
	/// </summary>
	public class StageInfo : ScriptableObject
	{
		/// <summary>
		/// The stage id; it matches <see cref="UserStageInfo.StageId"/>.
		/// </summary>
		public string Id;

		/// <summary>
		/// The stage name shown on the main menu.
		/// </summary>
		public string Name;

		/// <summary>
		/// The stage background.
		/// </summary>
		public Sprite Background;
	}
}
