using System;

namespace Zalriro.Network
{
	/// <summary>
	/// Answer of the login: the whole user state and the master data the client keeps.
	/// </summary>
	public class LoginResponse
	{
		public bool IsExam { get; set; }
		public string SessionId { get; set; }
		public DateTime ServerTime { get; set; }
		/// <summary>Time one stamina point takes to recover.</summary>
		public int OneRecoverTime { get; set; }
		public MyDataParam MyData { get; set; }
		/// <summary>Server number of TutorialExecuter.Type.</summary>
		public int TutorialStep { get; set; }
		public bool IsShowReviewPopup { get; set; }
		public UserCatParam[] UserCats { get; set; }
		public UserBaitParam[] UserBaites { get; set; }
		public BaitShopItemParam[] BaitShopItems { get; set; }
		public GiftParam[] Gift { get; set; }
		public LimitedCatFoodParam LimitedCatFood { get; set; }
		/// <summary>Null when there is no ranking result to show.</summary>
		public RankingEventResultParam RankingEventResult { get; set; }
		public StageInfoParam[] StageInfo { get; set; }
		public PlayableMissionParam[] PlayableMission { get; set; }
		public CampaignInfoParam[] CampaignInfo { get; set; }
		public NewsParam[] News { get; set; }
		public CommercialEventParam[] CommercialEvent { get; set; }
		public InviteRewardInfoParam[] InviteRewardInfo { get; set; }
		public EventInfoParam[] EventInfo { get; set; }
		public UserEventInfoParam[] UserEventInfo { get; set; }
		public EventPickUpRewardInfoParam[] EventPickUpRewardInfo { get; set; }
		public RankingEventRewardInfoParam[] RankingEventRewardInfo { get; set; }
		public EventAchievementRewardInfoParam[] EventAchievementRewardInfo { get; set; }
		public LastEventAchievementRewardInfoParam[] LastEventAchievementRewardInfo { get; set; }

		/// <summary>
		/// The user's own data.
		/// </summary>
		public class MyDataParam
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public int Stamina { get; set; }
			public int MaxStamina { get; set; }
			public DateTime LastRecoverTime { get; set; }
			public bool IsGuest { get; set; }
			public string InviteCode { get; set; }
			public int CatFood { get; set; }
		}

		/// <summary>
		/// A row of the bait shop's rate table; Type is the server number of RateTable.BaitType.
		/// </summary>
		public class BaitShopItemParam
		{
			public string Id { get; set; }
			public int CatFood { get; set; }
			public int Type { get; set; }
			public int Bait { get; set; }
		}

		/// <summary>
		/// A stage the user has released and the user's progress on it.
		/// </summary>
		public class StageInfoParam
		{
			public string StageId { get; set; }
			/// <summary>Server number of UserStageInfo.StageCategory (0 Normal, 1 Event).</summary>
			public int Category { get; set; }
			public int BeatLevel { get; set; }
			public long CurrentBeatGauge { get; set; }
			public long MaxBeatGauge { get; set; }
			public string RareCatId { get; set; }
			public string[] EncounterableCatIds { get; set; }
			public DateTime LimitTime { get; set; }
		}

		/// <summary>
		/// A campaign being held.
		/// </summary>
		public class CampaignInfoParam
		{
			/// <summary>Server number of CampaignInfo.CampaignType (0 Increase_Neko_Score, 1 Start_Dash_Sale).</summary>
			public int Type { get; set; }
		}

		/// <summary>
		/// A news item.
		/// </summary>
		public class NewsParam
		{
			public string Id { get; set; }
			/// <summary>Server number of NewsInfo.NewsType (0 Manage, 1 Event).</summary>
			public int Type { get; set; }
			public string Title { get; set; }
			public string Detail { get; set; }
			public DateTime StartDate { get; set; }
		}

		/// <summary>
		/// A promotion to show on the main menu.
		/// </summary>
		public class CommercialEventParam
		{
			public string Id { get; set; }
			public string Title { get; set; }
			public string Description { get; set; }
		}

		public class GiftParam : GiftParamBase { }

		public class LimitedCatFoodParam : LimitedCatFoodParamBase { }

		public class PlayableMissionParam : PlayableMissionParamBase { }

		public class UserEventInfoParam : UserEventInfoParamBase { }

		/// <summary>
		/// The user's result of the last ranking event; Rank is 0-based, -1 when not ranked.
		/// </summary>
		public class RankingEventResultParam
		{
			public int Rank { get; set; }
		}

		/// <summary>
		/// An invite reward waiting to be shown (only the count is read).
		/// </summary>
		public class InviteRewardInfoParam { }

		/// <summary>
		/// An event; EventMissionIds is comma-separated.
		/// </summary>
		public class EventInfoParam
		{
			public string EventId { get; set; }
			public int Type { get; set; }
			public string EventMissionIds { get; set; }
			public DateTime StartDate { get; set; }
			public DateTime EndDate { get; set; }
			public DateTime ViewStartDate { get; set; }
			public DateTime ViewEndDate { get; set; }
		}

		public class EventPickUpRewardInfoParam : EventRewardParamBase { }

		public class RankingEventRewardInfoParam : EventRewardParamBase
		{
			public int FromRank { get; set; }
			public int ToRank { get; set; }
		}

		public class EventAchievementRewardInfoParam : EventRewardParamBase
		{
			public int BeatLevel { get; set; }
		}

		public class LastEventAchievementRewardInfoParam : EventRewardParamBase
		{
			public int BeatLevel { get; set; }
		}
	}
}
