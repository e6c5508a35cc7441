namespace Zalriro.Network
{
	/// <summary>
	/// Answer of the lucky-chance lottery: the cats on offer and whether the user won.
	/// </summary>
	public class LotteryLuckyChanceResponse
	{
		public string[] CatIds { get; set; }
		public bool IsLottery { get; set; }
	}
}
