namespace Zalriro
{
	/// <summary>
	/// Items the player takes into a play.
	/// </summary>
	public class Item
	{
		/// <summary>
		/// The item kinds; each has its own bait slot in <see cref="ItemSelector"/>.
		/// </summary>
		public enum Type
		{
			Catmint,
			Feather_Toy,
		}
	}
}
