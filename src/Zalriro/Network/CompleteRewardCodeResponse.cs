namespace Zalriro.Network
{
	/// <summary>
	/// Answer of a reward (serial) code: the gift box with the reward.
	/// </summary>
	public class CompleteRewardCodeResponse
	{
		public GiftParam[] Gift { get; set; }

		public class GiftParam : GiftParamBase { }
	}
}
