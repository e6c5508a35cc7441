using System;
using Zalriro.Network;

namespace Zalriro
{
	/// <summary>
	/// Answer of a mission result upload: the user's state after the play and what the play earned.
	/// </summary>
	public class UploadMissionResultResponse
	{
		public MyDataParam MyData { get; set; }
		/// <summary>Server number of TutorialExecuter.Type.</summary>
		public int TutorialStep { get; set; }
		public bool IsShowReviewPopup { get; set; }
		/// <summary>The user's whole cat collection after the play.</summary>
		public UserCatParam[] UserCats { get; set; }
		public UserBaitParam[] UserBaites { get; set; }
		public PlayableMissionParam[] PlayableMission { get; set; }
		public GiftParam[] Gift { get; set; }
		public StageInfoParam[] StageInfo { get; set; }
		public CampaignInfoParam[] CampaignInfo { get; set; }
		public UserEventInfoParam UserEventInfo { get; set; }
		/// <summary>Server number of GameResult.StageState: 0 None, 1 LevelUp, 2 Unlock.</summary>
		public int StageProgressState { get; set; }
		public bool IsResevedGift { get; set; }
		public int GetBaitCount { get; set; }
		public int ScoreRank { get; set; }
		public bool IsHighscore { get; set; }
		/// <summary>Cats won by the lucky chance (empty without one).</summary>
		public LuckyChanceCatParam[] LuckyChanceCat { get; set; }

		/// <summary>
		/// The user's stamina after the play.
		/// </summary>
		public class MyDataParam
		{
			public int Stamina { get; set; }
			public DateTime LastRecoverTime { get; set; }
		}

		/// <summary>
		/// A released stage, same shape as the login's.
		/// </summary>
		public class StageInfoParam : LoginResponse.StageInfoParam { }

		/// <summary>
		/// A campaign being held, same shape as the login's.
		/// </summary>
		public class CampaignInfoParam : LoginResponse.CampaignInfoParam { }

		public class PlayableMissionParam : PlayableMissionParamBase { }

		public class GiftParam : GiftParamBase { }

		public class UserEventInfoParam : UserEventInfoParamBase { }

		/// <summary>
		/// A cat won by the lucky chance and how many.
		/// </summary>
		public class LuckyChanceCatParam
		{
			public string Id { get; set; }
			public int Count { get; set; }
		}
	}
}
