namespace Zalriro.Network
{
	/// <summary>
	/// Answer of the review intention: the gift box with the review reward.
	/// </summary>
	public class SendReviewIntentionResponse
	{
		public GiftParam[] Gift { get; set; }

		public class GiftParam : GiftParamBase { }
	}
}
