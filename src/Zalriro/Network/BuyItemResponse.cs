namespace Zalriro.Network
{
	/// <summary>
	/// Answer of a purchase: cat food and baits afterwards.
	/// </summary>
	public class BuyItemResponse
	{
		public int CatFood { get; set; }
		public UserBaitParam[] UserBaites { get; set; }
	}
}
