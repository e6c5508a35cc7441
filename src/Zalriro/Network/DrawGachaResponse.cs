namespace Zalriro.Network
{
	/// <summary>
	/// Answer of a gacha draw: the gift box with what was drawn.
	/// </summary>
	public class DrawGachaResponse
	{
		public GiftParam[] Gift { get; set; }

		public class GiftParam : GiftParamBase { }
	}
}
