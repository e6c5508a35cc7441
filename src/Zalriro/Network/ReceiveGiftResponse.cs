namespace Zalriro.Network
{
	/// <summary>
	/// Answer of receiving gifts: what the user holds afterwards.
	/// </summary>
	public class ReceiveGiftResponse
	{
		public UserCatParam[] UserCats { get; set; }
		public GiftParam[] Gift { get; set; }
		/// <summary>Spelt UserBaits here (UserBaites elsewhere).</summary>
		public UserBaitParam[] UserBaits { get; set; }
		public int CatFood { get; set; }
		public LimitedCatFoodParam LimitedCatFood { get; set; }

		public class GiftParam : GiftParamBase { }

		public class LimitedCatFoodParam : LimitedCatFoodParamBase { }
	}
}
