namespace Zalriro
{
	/// <summary>
	/// One bait shop item: how much cat food buys how many baits of a type.
	/// </summary>
	public class RateTable
	{
		/// <summary>
		/// Bait kinds, numbered as the server sends them (as <see cref="gv.BaitType"/>).
		/// </summary>
		public enum BaitType
		{
			None = 0,
			Free = 1,
			Event = 2,
			Purchase = 3,
			Normal_Feather_Toy = 4,
			Great_Feather_Toy = 5,
			Premium_Feather_Toy = 6,
		}

		/// <summary>
		/// The shop item id.
		/// </summary>
		public string RateId { get; set; }

		/// <summary>
		/// The cat food it costs.
		/// </summary>
		public int CatFood { get; set; }

		public BaitType Type { get; set; }

		/// <summary>
		/// The number of baits it gives.
		/// </summary>
		public int Bait { get; set; }
	}
}
