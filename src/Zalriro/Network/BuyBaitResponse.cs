namespace Zalriro.Network
{
	/// <summary>
	/// Answer of buying bait with cat food.
	/// </summary>
	public class BuyBaitResponse
	{
		public UserBaitParam[] UserBaites { get; set; }
		public int CatFood { get; set; }
	}
}
