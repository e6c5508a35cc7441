namespace Zalriro
{
	/// <summary>
	/// The baits chosen for the next play: one for the catmint slot and one for the feather toy slot.
	/// </summary>
	public class ItemSelector
	{
		/// <summary>
		/// The bait chosen for the catmint slot (None until chosen).
		/// </summary>
		public gv.BaitType Catmint { get; private set; }

		/// <summary>
		/// The bait chosen for the feather toy slot (None until chosen).
		/// </summary>
		public gv.BaitType FeatherToy { get; private set; }

		/// <summary>
		/// Chooses the catmint bait.
		/// </summary>
		public void setCatmint(gv.BaitType type)
		{
			this.Catmint = type;
		}

		/// <summary>
		/// Chooses the feather toy bait.
		/// </summary>
		public void setFeatherToy(gv.BaitType type)
		{
			this.FeatherToy = type;
		}
	}
}
