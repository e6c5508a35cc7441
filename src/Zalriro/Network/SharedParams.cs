using System;

namespace Zalriro.Network
{
	/// <summary>
	/// A cat the user owns and how many times it was met.
	/// </summary>
	public class UserCatParam
	{
		public string Id { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// A bait the user owns; Type is the server number of gv.BaitType.
	/// </summary>
	public class UserBaitParam
	{
		public int Type { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// Shape of a gift in the user's gift box (each response names its own GiftParam).
	/// </summary>
	public class GiftParamBase
	{
		public long Id { get; set; }
		public string CatId { get; set; }
		public string Name { get; set; }
		public int Count { get; set; }
		/// <summary>Server number of gv.ItemType.</summary>
		public int Type { get; set; }
		public string Reason { get; set; }
		public string SenderName { get; set; }
		public DateTime GetDate { get; set; }
		public DateTime LimitDate { get; set; }
	}

	/// <summary>
	/// Shape of the limited cat food the user holds.
	/// </summary>
	public class LimitedCatFoodParamBase
	{
		public string EventId { get; set; }
		public DateTime LimitDate { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// Shape of a music (mission) and difficulty the user may play.
	/// </summary>
	public class PlayableMissionParamBase
	{
		public string MissionId { get; set; }
		public int Difficulty { get; set; }
		public int NeedStamina { get; set; }
	}

	/// <summary>
	/// Shape of the user's own standing in an event.
	/// </summary>
	public class UserEventInfoParamBase
	{
		public string EventId { get; set; }
		public int Score { get; set; }
		/// <summary>0 = out of ranking.</summary>
		public int Rank { get; set; }
		public int BeatLevel { get; set; }
	}

	/// <summary>
	/// Shape shared by the event reward entries.
	/// </summary>
	public class EventRewardParamBase
	{
		public string EventId { get; set; }
		public string ItemId { get; set; }
		public int Type { get; set; }
		public string Name { get; set; }
		public int Count { get; set; }
	}
}
