/*
 * Holds the client's copy of the player's server-side state and rebuilds parts of it from each
 * server response. Login fills everything: owned cats and baits, gifts, stages, playable missions,
 * events, campaigns, promotions and news. Later response handlers overwrite only the slices their
 * response carries. The server time from login drives Now, which the event-window checks and the
 * daily promotion key read. PlayerPrefs keeps a few flags across launches: the session id,
 * promotion visibility, read news and per-event score sending. initialize must run before any
 * handler, because the handlers clear or fill the collections it creates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using Zalriro.Helper;
using Davinci.Unity.Utils;
using Zalriro.Network;
using UniRx;
using System.Diagnostics;

namespace Zalriro {
	/// <summary>
	/// Most members reach shared state through Instance, so calls made on another object of this
	/// type still read and write the one behind Instance.
	/// </summary>
	public class gv : UniqueComponent<gv> {

		#region プロパティ

		/// <summary>
		/// Server time plus the time elapsed since it was set. If 12:00:00 is assigned and 90
		/// seconds pass, the getter returns 12:01:30. Elapsed.Ticks are TimeSpan ticks, the same
		/// unit DateTime.AddTicks takes. Reading before the first assignment dereferences a null
		/// stopwatch, so login must run first.
		/// </summary>
		public DateTime Now {
			get { return lastServerTime.AddTicks(nowTimer.Elapsed.Ticks); }
			// The stopwatch is created on the first assignment and restarted on every later one,
			// so elapsed time always counts from the latest server time.
			set { lastServerTime = value; nowTimer = nowTimer ?? new Stopwatch(); nowTimer.Reset(); nowTimer.Start(); }
		}
		/// <summary>
		/// Base value for Now, set only through the Now setter.
		/// </summary>
		DateTime lastServerTime;
		/// <summary>
		/// Measures local time since lastServerTime was set; it stays null until Now is first
		/// assigned.
		/// </summary>
		Stopwatch nowTimer;

		//セッションID
		public string SessionId { get; set; }

		// 曲ID
		public string CurrentMusicId { get; set; }

		//コンティニュー回復時間
		public int OneRecoverTime { get; private set; }

		// 難易度
		public MusicScore.Difficulity CurrentMusicDifficulity { get; set; }

		//限定キャット・フード情報
		public LimitedCatFood LimitedCatFoodInfo { get; private set; }

		//ユーザ保有ネコ
		public Dictionary<string, int> UserCats { get; private set;}

		//ユーザ保有釣り竿
		public ReactiveDictionary<BaitType, int> UserBaites { get; private set; }

		//釣り する
		public List<RateTable> RateTables { get; private set; }

		//アイテム選択
		public ItemSelector ItemSelector { get; private set; }

		public StageSelector StageSelector { get; private set; }

		// イベントランキングであるか
		public bool IsEventRanking { get; set; }

		//キャンペーン情報
		public IReadOnlyReactiveDictionary<CampaignInfo.CampaignType, CampaignInfo> CampaignInfos {
			// Exposed read-only; only the response handlers change the entries, keyed by campaign
			// type.
			get { return campaignInfosPropertyField; }
		}
		/// <summary>
		/// Created once in initialize and updated in place with Replace, so subscribers to
		/// CampaignInfos keep working across responses.
		/// </summary>
		ReactiveDictionary<CampaignInfo.CampaignType, CampaignInfo> campaignInfosPropertyField;

		//招待報酬情報
		public LoginResponse.InviteRewardInfoParam[] InviteRewardInfoParams { get; set; }

		//解放済ステージ
		public IReadOnlyReactiveCollection<UserStageInfo> ReleasedStages { get { return releasedStagesPropertyField; } }
		/// <summary>
		/// Reassigned with a new collection by login and applyMissionResult, so a caller that kept
		/// the old collection will not see later stages.
		/// </summary>
		ReactiveCollection<UserStageInfo> releasedStagesPropertyField;

		public IEnumerable<string> ReleasedSpecialCatIds {
			// Derived lazily from ReleasedStages, one RareCatId per released stage, so it follows
			// whichever collection is current when enumerated.
			get{ return ReleasedStages.Select(x => x.RareCatId); } 
		}

		//ユーザプレイ可能な楽曲
		public ReadOnlyCollection<PlayableMission> UserPlayableMission { get { return playableMissionPropertyField.AsReadOnly(); } }
		/// <summary>
		/// Reassigned with a new list by login and applyMissionResult; each UserPlayableMission
		/// read wraps the current list.
		/// </summary>
		List<PlayableMission> playableMissionPropertyField;
		public int getUserPlayableMissionMaxDifficulty( string id )
		{
			// Highest Difficulty among the missions with this id. Max on an empty int sequence
			// throws, so the id must be in UserPlayableMission.
			return Instance.UserPlayableMission.Where( x => x.MissionId == id ).Max( x => x.Difficulty ); 
		}

		//開催中(ユーザプレイ可能な)イベントリスト
		public ReadOnlyCollection<EventInfo> EventInfoList { get { return myEventInfoList.AsReadOnly(); } }

		/// <summary>
		/// Filled only by applyEventInfo(LoginResponse), which clears it first.
		/// </summary>
		List<EventInfo> myEventInfoList;

		public EventInfo getEventBeingHeld()
		{
			// Returns the first event whose public view window strictly contains Now, or null when
			// none does. It uses the view dates, not StartDate and EndDate, so an event past
			// EndDate still counts until EndViewDate.
			return EventInfoList.FirstOrDefault( info => info.StartViewDate < Now && Now < info.EndViewDate );
		}

		public IEnumerable<EventReward> getEventRewardList( string id )
		{
			// Keeps only rewards of the given event and sorts them ascending by the value
			// Condition.getScore() returns, whatever order applyEventInfo added them in.
			return EventRewardList.Where( reward => reward.EventId == id ).OrderBy( x => x.Condition.getScore() );
		}

		//自分のイベント情報
		public ReadOnlyCollection<UserEventInfo> UserEventInfoList { get { return myUserEventInfoList.AsReadOnly(); } }
		/// <summary>
		/// Rebuilt at login and updated one event at a time by
		/// applyEventInfo(UploadMissionResultResponse).
		/// </summary>
		List<UserEventInfo> myUserEventInfoList;

		//イベント報酬のネコ
		public ReadOnlyCollection<EventPickUpReward> EventPickUpRewardInfoList { get { return myEventPickUpRewardInfoList.AsReadOnly(); } }
		List<EventPickUpReward> myEventPickUpRewardInfoList;

		//イベント報酬
		public ReadOnlyCollection<EventReward> EventRewardList { get { return myEventRewardList.AsReadOnly(); } }
		List<EventReward> myEventRewardList;

		//商用ルール一覧
		public ReadOnlyCollection<CommercialEvent> CommercialList { get { return myCommercialList.AsReadOnly(); } }
		List<CommercialEvent> myCommercialList;

		//イベント開始してから終了するまでの間にランキングイベントに参加してない場合
		//開催中のイベントがない場合null
		public LoginResponse.RankingEventResultParam RankingEventResult { get; private set; }

		//自分のデータ
		public MyData My { get; private set; }

		//ユーザがもらったプレゼント一覧
		public IReadOnlyReactiveCollection<UserGift> UserGiftList { get { return userGiftListPropertyField; } }
		ReactiveCollection<UserGift> userGiftListPropertyField;

		public string NextMainMenuName { get; set; }

		// メインメニューへの遷移回数
		public ReadOnlyReactiveProperty<int> TransitionCountToMainMenu { get; private set; }

		// チケットを表示するか
		public ReadOnlyReactiveProperty<bool> IsDisplayTicket { get; private set; }

		/// <summary>
		/// True only at Main_Complete; any other progress value counts as unfinished.
		/// </summary>
		public bool IsTutorialEnd()
		{
			return My.TutorialProgress == TutorialExecuter.Type.Main_Complete;
		}

		public void skipTutorial()
		{
			// Skipping sets progress to Main_3, not Main_Complete, and then zeroes the cat food
			// count.
			My.TutorialProgress = TutorialExecuter.Type.Main_3;
			updateCatFood(0);
		}

		// 図鑑に表示するネコID一覧
		public string[] getDictionaryCatIds()
		{
			// Builds 69 ids by appending i, zero-padded to four digits, to "CT001": 1 gives
			// "CT0010001" and 69 gives "CT0010069".
			return Enumerable.Range(1, 69).Select(i => "CT001" + i.ToString("D4")).ToArray();
		}

		public bool IsExam { get; private set; }

		/// <summary>
		/// Player profile. login creates a new instance, and the other handlers change its fields
		/// in place.
		/// </summary>
		public class MyData {
			public long Id { get; set; }
			public string Name { get; set; }
			public int Stamina { get; set; }
			public int MaxStamina { get; set; }
			public DateTime LastRecoverTime { get; set; }	// 期待動作：最後にスタミナを回復した時間。　実際：起動時に回復計算。（回復したときだけ更新）
			public int UserCatFood { get; set; }
			public bool IsGuest { get; set; }
			public TutorialExecuter.Type TutorialProgress { get; set; }
			// レビュー表示リクエスト ユーザーに表示させたらfalseにする
			public bool IsShowReviewPopup { get; set; }
			public string InviteCode { get; set; }
		}

		//限定キャット・フード情報
		public class LimitedCatFood
		{
			public string EventId { get; set; }

			public DateTime LimitDate { get; set; }

			public int Count { get; set; }

			/// <summary>
			/// The three overloads copy the same three fields, each from a different response
			/// parameter type.
			/// </summary>
			public static LimitedCatFood createLimitedCatFood(LoginResponse.LimitedCatFoodParam param)
			{
				return new LimitedCatFood {EventId = param.EventId, LimitDate = param.LimitDate, Count = param.Count};
			}

			public static LimitedCatFood createLimitedCatFood(ReceiveGiftResponse.LimitedCatFoodParam param)
			{
				return new LimitedCatFood {EventId = param.EventId, LimitDate = param.LimitDate, Count = param.Count};
			}

			public static LimitedCatFood createLimitedCatFood(RecoverStaminaResponse.LimitedCatFoodParam param)
			{
				return new LimitedCatFood {EventId = param.EventId, LimitDate = param.LimitDate, Count = param.Count};
			}
		}

		//商用ルール一覧
		public class CommercialEvent
		{
			public string Id { get; set; }
			public string Title { get; set; }         // 商用ルールタイトル
			public string Description { get; set; }   // 商用ルールの説明
		}

		//ユーザプレイ可能な楽曲
		public class PlayableMission {

			/// <summary>
			/// Two constructors copy the same three fields, from login and from mission-result
			/// parameters.
			/// </summary>
			public PlayableMission(LoginResponse.PlayableMissionParam playableMission)
			{
				MissionId = playableMission.MissionId;
				Difficulty = playableMission.Difficulty;
				NeedStamina = playableMission.NeedStamina;
			}

			public PlayableMission(UploadMissionResultResponse.PlayableMissionParam playableMission)
			{
				MissionId = playableMission.MissionId;
				Difficulty = playableMission.Difficulty;
				NeedStamina = playableMission.NeedStamina;
			}

			// ミッションID
			public string MissionId { get; set; }
			// 難易度
			public int Difficulty { get; set; } 
			// 必要スタミナ
			public int NeedStamina { get; set; }

		}

		//ユーザがもらったプレゼント
		public class UserGift
		{
			public long Id { get; set; }
			public string CatId { get; set; }        // ネコヒストリーのID
			public string Name { get; set; }          // ネコヒストリーの名前を避けて別パラメータに
			public int Count { get; set; }
			public  int Type { set; get; }           // ネコ、プリン、ドーナツ
			public string Reason { get; set; }        // 理由
			public string SendUserName { get; set; }  // 送付者
			public DateTime GetDate { get; set; }
			public DateTime LimitDate { get; set; }   // 期限

			/// <summary>
			/// The six createUserGift overloads map identical fields from different response types;
			/// SenderName becomes SendUserName.
			/// </summary>
			public static UserGift createUserGift(LoginResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}

			public static UserGift createUserGift(ReceiveGiftResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}

			public static UserGift createUserGift(UploadMissionResultResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}

			public static UserGift createUserGift(CompleteRewardCodeResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}

			public static UserGift createUserGift(DrawGachaResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}
			public static UserGift createUserGift(SendReviewIntentionResponse.GiftParam param)
			{
				return new UserGift
				{
					Id = param.Id,
					CatId = param.CatId,
					Name = param.Name,
					Count = param.Count,
					Type = param.Type,
					Reason = param.Reason,
					SendUserName = param.SenderName,
					GetDate = param.GetDate,
					LimitDate = param.LimitDate,
				};
			}
		}

		//イベント一覧
		public class EventInfo
		{
			public string EventId { get; set; }                   // イベントのID
			public int Type { get; set; }                         // イベントのタイプ
			public string[] EventMissionIds { get; set; }         // イベントミッションのIDカンマ区切り
			public DateTime StartDate { get; set; }               // イベント開始時間
			public DateTime EndDate { get; set; }                 // イベント終了時間
			public DateTime StartViewDate { get; set; }           // イベント公開開始時間
			public DateTime EndViewDate { get; set; }             // イベント公開終了時間

			/// <summary>
			/// EventMissionIds arrives as one comma-separated string and is split on commas:
			/// "M1,M2" becomes ["M1","M2"], and an empty string becomes a single empty entry.
			/// </summary>
			public static EventInfo createEventInfo(LoginResponse.EventInfoParam param)
			{
				return new EventInfo
				{
					EventId = param.EventId,
					Type = param.Type,
					EventMissionIds = param.EventMissionIds.Split(','),
					StartDate = param.StartDate,
					EndDate = param.EndDate,
					StartViewDate = param.ViewStartDate,
					EndViewDate = param.ViewEndDate,
				};
			}

			// 開催中か
			public bool isNowEvent()
			{
				// Both bounds are strict, so the event does not count at exactly StartViewDate or
				// EndViewDate. This is the same window getEventBeingHeld uses.
				return StartViewDate < Instance.Now && Instance.Now < EndViewDate;
			}

			// イベント終了時間を過ぎて終了表示時間か
			public bool isEventEndViewDate()
			{
				// True in the interval after EndDate and before EndViewDate, where the event has
				// ended but is still shown.
				return EndDate < Instance.Now && Instance.Now < EndViewDate;
			}
		}

		//イベント報酬のネコ
		public class EventPickUpReward
		{
			public string EventId { get; set; }             // イベントのID
			public string ItemId { get; set; }              // ネコヒストリーIDのカンマ区切り

			public int Type { get; set; }                   // ネコ、プリン、ドーナツ
			public string Name { get; set; }                // ネコヒストリーの名前を避けて別パラメータに
			public int Count { get; set; }                  // 個数

			public static EventPickUpReward createEventPickUpReward(LoginResponse.EventPickUpRewardInfoParam param)
			{
				return new EventPickUpReward
				{
					EventId = param.EventId,
					ItemId = param.ItemId,
					Type = param.Type,
					Name = param.Name,
					Count = param.Count
				};
			}
		}

		// ユーザの個人プレイ情報
		public class UserEventInfo
		{
			public string EventId { get; set; }     // イベントのID
			public int Score { get; set; }          // 個人のスコア
			public int Rank { get; set; }           // (等倍負け非対応)ランキングの順位　0=圏外 or --
			public int BeatLevel { get; set; }      // バッジランク、プレイ状況実績報酬の難易度

			public static UserEventInfo createUserEventInfo(LoginResponse.UserEventInfoParam param)
			{
				return new UserEventInfo
				{
					EventId = param.EventId,
					Score = param.Score,
					Rank = param.Rank,
					BeatLevel = param.BeatLevel
				};
			}

			public static UserEventInfo createUserEventInfo(UploadMissionResultResponse.UserEventInfoParam param)
			{
				return new UserEventInfo
				{
					EventId = param.EventId,
					Score = param.Score,
					Rank = param.Rank,
					BeatLevel = param.BeatLevel
				};
			}
		}

		// ネコ, プリン, 
		// RankingRewardInfo 
		// AchievementRewardInfo
		// SpecialAchievementRewardInfo
		public class EventReward
		{
			public string EventId { get; set; } // イベントのID
			public string ItemId { get; set; }  // ネコヒストリーID or Prink or Dango
			public int Type { get; set; }       // ネコ、プリン、ドーナツ(ライフの商品や アイテム アイテムはクライアントで名前変更したい見た目用の名称取得するとする)
			public string Name { get; set; }    // ネコヒストリーの名前を避けて別パラメータに
			public int Count { get; set; }      // 個数
			public IRewardCondition Condition { get; set; }  // ランキング報酬の条件?

			/// <summary>
			/// Achievement rewards take BeatLevel as RequireLevel; the next overload differs only
			/// by setting IsLastReward to true.
			/// </summary>
			public static EventReward createReward(LoginResponse.EventAchievementRewardInfoParam param)
			{
				return new EventReward
				{
					EventId = param.EventId,
					ItemId = param.ItemId,
					Type = param.Type,
					Name = param.Name,
					Count = param.Count,
					Condition = new AchievementRewardCondition {RequireLevel = param.BeatLevel, IsLastReward = false},
				};
			}

			public static EventReward createReward(LoginResponse.LastEventAchievementRewardInfoParam param)
			{
				return new EventReward
				{
					EventId = param.EventId,
					ItemId = param.ItemId,
					Type = param.Type,
					Name = param.Name,
					Count = param.Count,
					Condition = new AchievementRewardCondition {RequireLevel = param.BeatLevel, IsLastReward = true},
				};

			}

			/// <summary>
			/// Ranking rewards carry a FromRank to ToRank range in place of a level requirement.
			/// </summary>
			public static EventReward createReward(LoginResponse.RankingEventRewardInfoParam param)
			{
				return new EventReward
				{
					EventId = param.EventId,
					ItemId = param.ItemId,
					Type = param.Type,
					Name = param.Name,
					Count = param.Count,
					Condition = new RankingRewaedCondition {FromRank = param.FromRank, ToRank = param.ToRank},
				};
			}
		}

		#endregion


		#region 定数

		// ネコ状態に応じた種類
		public enum CatRare {
			/// <summary>
			/// The members after None take consecutive values, D = 1 through SSPP = 18, so
			/// reordering or inserting members changes every value after that point.
			/// </summary>
			None = 0,
			D,
			DP,
			DPP,
			C,
			CP,
			CPP,
			B,
			BP,
			BPP,
			A,
			AP,
			APP,
			S,
			SP,
			SPP,
			SS,
			SSP,
			SSPP
		}

		// イベントの種類
		public enum EventType {
			Ranking,			// ランキング参加型のイベント
			Achievement,		// 実績報酬参加型のイベント
		}

		// アイテムの種類
		public enum ItemType {
			CatFood,		// キャットフード
			FreeBait,		// 無料ベイト
			EventBait,		// イベントベイト
			PurchaseBait,	// 有料ベイト
			Cat,			// 特定のネコ
			Limited_Cat_Food,	//限定きゃっとふ〜ど
			Normal_Feather_Toy,	//レギュラー羽モフ
			Great_Feather_Toy,	//レア羽モフ
			Premium_Feather_Toy,//プレミアム羽モフ
		}

		//Baitジャンルの種類
		public enum BaitType {
			/// <summary>
			/// Explicit values matter: server integers are cast straight to this enum in the
			/// handlers, so each number must match what the server sends.
			/// </summary>
			None=0,
			Free=1,		//無料
			Event=2,		//イベント
			Purchase=3,	//課金
			Normal_Feather_Toy=4,	//レギュラー羽モフ
			Great_Feather_Toy=5,	//レア羽モフ
			Premium_Feather_Toy=6,	//プレミアム羽モフ
		}

		/// <summary>
		/// Period of the ticket display cycle on main menu entries; see IsDisplayTicket in
		/// initialize.
		/// </summary>
		private const int Display_Ticket_Transition_Count = 3;
		/// <summary>
		/// Prefix of the PlayerPrefs key marking a news item read; the key is this prefix followed
		/// by the news Id.
		/// </summary>
		private const string Already_Read_News_Prefix = "Already_Read_News_Id_";

		#endregion

		/// <summary>
		/// Creates every collection the response handlers later clear, fill or Replace into, and
		/// builds the reactive counters and news tracking, so it must run before login.
		/// </summary>
		protected override void initialize()
		{
			base.initialize();

			UserCats = new Dictionary<string, int>();
			UserBaites = new ReactiveDictionary<BaitType, int>();
			RateTables = new List<RateTable>();
			userGiftListPropertyField = new ReactiveCollection<UserGift>();
			releasedStagesPropertyField = new ReactiveCollection<UserStageInfo>();
			playableMissionPropertyField = new List<PlayableMission>();
			ItemSelector = new ItemSelector();
			StageSelector = new StageSelector();
			myEventInfoList = new List<EventInfo>();
			myUserEventInfoList = new List<UserEventInfo>();
			myEventPickUpRewardInfoList = new List<EventPickUpReward>();
			myEventRewardList = new List<EventReward>();
			campaignInfosPropertyField = new ReactiveDictionary<CampaignInfo.CampaignType, CampaignInfo>();

			// Counts scene loads named "MainMenu": each emits 1 and Scan sums the values.
			// StartWith(0) gives the value 0 before any load. AddTo ties the subscription to this
			// component's lifetime.
			TransitionCountToMainMenu = gameObject.OnLoadSceneAsObservable()
				.Where(name => name == "MainMenu")
				.Select(a => 1)		
				.Scan((acc, x) => acc + x)
				.StartWith(0)
				.ToReadOnlyReactiveProperty()
				.AddTo(this);

			// Random offset r is 0, 1 or 2, because the integer Random.Range excludes its upper
			// bound.
			var ticketInitialIntervalCount = UnityEngine.Random.Range(0, Display_Ticket_Transition_Count);
			// The ticket shows when count + r is a multiple of 3. With r = 2 that happens at
			// counts 1, 4 and 7. With r = 0 it happens at 0, 3 and 6. StartWith(false) supplies
			// the value before the first count arrives.
			IsDisplayTicket = TransitionCountToMainMenu
				.Select(count => (count + ticketInitialIntervalCount) % Display_Ticket_Transition_Count == 0)
				.StartWith( false )
				.ToReadOnlyReactiveProperty()
				.AddTo(this);

			// Starts with an empty news collection, so ActiveNews is never null before login.
			activeNewsPropertyField = new ReactiveProperty<IReadOnlyReactiveCollection<NewsInfo>>(new ReactiveCollection<NewsInfo>());
			alreadyReadNewsIdsPropertyField = new ReactiveDictionary<string, Unit>();
			// Each time the news collection is replaced, the read-id dictionary is rebuilt from
			// only those current items whose read key exists in PlayerPrefs. Read ids of news that
			// is no longer active drop out of it.
			activeNewsPropertyField.Subscribe(x => alreadyReadNewsIdsPropertyField.Replace(x.Where(y => PlayerPrefs.HasKey(getAlreadyReadNewsIdKey(y))), y => y.Id, y => Unit.Default)).AddTo(this);
		}

		/// <summary>
		/// Clears only cats and baits; every other slice stays as it is until the next login.
		/// </summary>
		public void reset()
		{
			UserCats.Clear();
			UserBaites.Clear();
		}

		private void updateCatFood(int catFood)
		{
			My.UserCatFood = catFood;
		}

		#region レスポンス処理
		/// <summary>
		/// ユーザー名変更
		/// </summary>
		public void editUserName(EditUserNameResponse response)
		{
			My.Name = response.ReplacedName;
		}

		/// <summary>
		/// 起動時にキャットとベイトを設定する
		/// </summary>
		/// <param name="response">LoginResponseのレスポンス</param>
		public void login(LoginResponse response)
		{
			// Only the session id is persisted to PlayerPrefs; every other value lives in memory
			// until the next login.
			Instance.IsExam = response.IsExam;
			Instance.SessionId = response.SessionId;
			PlayerPrefs.SetString ("SessionId", response.SessionId);
			// Cats are rebuilt from scratch. Dictionary.Add throws if the response repeats an id.
			UserCats.Clear();
			foreach(var param in response.UserCats) {
				UserCats.Add(param.Id, param.Count);
			}

            // Bait counts are keyed by the server's integer type cast to BaitType.
            UserBaites.Replace(response.UserBaites, x => (BaitType)x.Type, x => x.Count);
			// Shop rows are sorted by Type, then by Bait, before conversion, so RateTables keeps
			// that order.
			RateTables = response.BaitShopItems.OrderBy(x => x.Type).ThenBy(x => x.Bait)
				.Select(x => new RateTable { 
					RateId = x.Id,
					CatFood = x.CatFood,
					Type = (RateTable.BaitType)x.Type,
					Bait = x.Bait
                })
                .ToList();

			// Gifts are listed newest first by GetDate. The field gets a new collection, so
			// UserGiftList must be read again to see it.
			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();

			//イベントのインスタンス情報作成
			applyEventInfo(response);

			// Setting Now restarts the local stopwatch from the server time.
			Now = response.ServerTime;
			OneRecoverTime = response.OneRecoverTime;
			// MyData is replaced by a new object, so references to the previous instance go stale.
			// UserCatFood is set on the next line, outside the initializer.
			My = new gv.MyData {
				Id = response.MyData.Id,
				Name = response.MyData.Name,
				Stamina = response.MyData.Stamina,
				MaxStamina = response.MyData.MaxStamina,
				LastRecoverTime = response.MyData.LastRecoverTime,
				IsGuest = response.MyData.IsGuest,
				TutorialProgress = (TutorialExecuter.Type)response.TutorialStep,
				IsShowReviewPopup = response.IsShowReviewPopup,
				InviteCode = response.MyData.InviteCode,
			};
			Instance.My.UserCatFood = response.MyData.CatFood;
			// The same limited cat food value is rebuilt by applyReceiveGift and recoverStamina.
			LimitedCatFoodInfo = LimitedCatFood.createLimitedCatFood(response.LimitedCatFood);

			// Stored as received; per the property comment, it is null when no event is being
			// held.
			RankingEventResult = response.RankingEventResult;
			// The promotion list is replaced on every login with the promotions the server returned.
			myCommercialList = response.CommercialEvent.Select(x => new CommercialEvent { Id = x.Id, Title = x.Title, Description = x.Description }).ToList();

			// The stage and mission lists are replaced with new objects, unlike campaigns, which
			// are updated in place.
			releasedStagesPropertyField = response.StageInfo
				.Select(a => new UserStageInfo(a))
				.ToReactiveCollection();

			playableMissionPropertyField = response.PlayableMission
				.Select(a => new PlayableMission(a))
				.ToList();

			// Campaigns go into the existing dictionary, keyed by CampaignInfo.Type.
			campaignInfosPropertyField.Replace(response.CampaignInfo.Select(x => new CampaignInfo(x)), x => x.Type, x => x);

			// News is sorted newest StartDate first. Assigning Value fires the subscription from
			// initialize, which recomputes AlreadyReadNewsIds.
			activeNewsPropertyField.Value = response.News.Select(x => new NewsInfo(x)).OrderByDescending(x => x.StartDate).ToReactiveCollection();

			InviteRewardInfoParams = response.InviteRewardInfo;
		}

		/// <summary>
		/// ベイトリスト改修
		/// </summary>
		/// <param name="response"></param>
		public void buyBait(BuyBaitResponse response)
		{
			// The response carries the full bait list and cat food count, and both overwrite local
			// values.
			UserBaites.Replace(response.UserBaites, x => (BaitType)x.Type, x => x.Count);

			// ネコフードも更新
			updateCatFood(response.CatFood);
		}

		/// <summary>
		/// 挑戦した曲の情報を更新する
		/// </summary>
		/// <param name="response">チャレンジ開始のレスポンス</param>
		public void challengeMission(ChallengeMissionResponse response) {
			// Only stamina, recovery time and baits change here; the mission result is applied
			// later through applyMissionResult.
			My.Stamina = response.MyData.Stamina;
			My.LastRecoverTime = response.MyData.LastRecoverTime;
			UserBaites.Replace(response.UserBaites, x => (BaitType)x.Type, x => x.Count);
		}

		/// <summary>
		/// 曲終了後に返却された情報をクライアントデータに反映する
		/// </summary>
		/// <param name="response">楽曲の結果に返却された情報</param>
		public void applyMissionResult(UploadMissionResultResponse response)
		{
			// Takes stamina, tutorial step and review flag from the server, then rebuilds cats,
			// baits, missions, gifts, stages and campaigns the same way login does. Per-event
			// scores are updated separately by applyEventInfo(UploadMissionResultResponse).
			My.Stamina = response.MyData.Stamina;
			My.LastRecoverTime = response.MyData.LastRecoverTime;
			My.TutorialProgress = (TutorialExecuter.Type)response.TutorialStep;
			My.IsShowReviewPopup = response.IsShowReviewPopup;
			// As in login, Add throws if the response repeats a cat id.
			UserCats.Clear();
			foreach(var param in response.UserCats) {
				UserCats.Add(param.Id, param.Count);
			}
            UserBaites.Replace(response.UserBaites, x => (BaitType)x.Type, x => x.Count);
			
			//サーバーから取得したユーザプレイ可能な楽曲で更新
			playableMissionPropertyField = response.PlayableMission
				.Select(a => new PlayableMission(a))
				.ToList();

			// Gifts are replaced with a new collection sorted newest first, as in every handler
			// that touches gifts.
			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();

			//ステージ報酬
			releasedStagesPropertyField = response.StageInfo
				.Select(a => new UserStageInfo(a))
				.ToReactiveCollection();


			//キャンペーンで配布したアイテム数
			campaignInfosPropertyField.Replace(response.CampaignInfo.Select(x => new CampaignInfo(x)), x => x.Type, x => x);
		}

		/// <summary>
		/// 他人から届いたプレゼントを受け取る
		/// </summary>
		/// <param name="response">プレゼントを受け取ったレスポンス</param>
		public void applyReceiveGift(ReceiveGiftResponse response)
		{
			// Receiving a gift can change cats, gifts, baits, cat food and limited cat food, so
			// all of them are overwritten from the response.
			UserCats.Clear();
			foreach (var param in response.UserCats) {
				UserCats.Add(param.Id, param.Count);
			}

			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();

			UserBaites.Replace(response.UserBaits, x => (BaitType)x.Type, x => x.Count);
			My.UserCatFood = response.CatFood;
			LimitedCatFoodInfo = LimitedCatFood.createLimitedCatFood(response.LimitedCatFood);
		}

		/// <summary>
		/// 入力したキャンペーンコードの情報を受け取る
		/// </summary>
		/// <param name="response">入力したキャンペーンコードのレスポンス</param>
		public void applyInputCode(CompleteRewardCodeResponse response)
		{
			// Only the gift list changes for a redeemed code.
			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();
		}

		/// <summary>
		/// ログイン時に返却されるイベント情報の設定
		/// </summary>
		/// <param name="response"></param>
		public void applyEventInfo(LoginResponse response)
		{
			// クリア
			myEventInfoList.Clear();
			// Each of the four event lists is cleared before it is filled, so a login fully
			// replaces the previous event data.
			foreach(var param in response.EventInfo) {
				myEventInfoList.Add(EventInfo.createEventInfo(param));
			}

			// ユーザの個人情報
			myUserEventInfoList.Clear();
			// Per-user event stats, one entry per event the server returns.
			foreach (var param in response.UserEventInfo) {
				myUserEventInfoList.Add(UserEventInfo.createUserEventInfo(param));
			}

			// イベントプレゼント情報
			myEventPickUpRewardInfoList.Clear();
			// Pick-up rewards are copied without sorting.
			foreach (var param in response.EventPickUpRewardInfo) {
				myEventPickUpRewardInfoList.Add(EventPickUpReward.createEventPickUpReward(param));
			}

			// ランキング報酬情報
			myEventRewardList.Clear();
			// ランキング報酬登録
			foreach (var param in response.RankingEventRewardInfo) {
				// Ranking rewards are added first, then achievement rewards, then last-achievement
				// rewards; getEventRewardList reorders them by score.
				myEventRewardList.Add(EventReward.createReward(param));
			}
			// 実績報酬登録
			foreach (var param in response.EventAchievementRewardInfo) {
				// Achievement rewards, created with IsLastReward set to false.
				myEventRewardList.Add(EventReward.createReward(param));
			}
			// 最終実績報酬を登録
			foreach (var param in response.LastEventAchievementRewardInfo) {
				// Last-achievement rewards, created with IsLastReward set to true.
				myEventRewardList.Add(EventReward.createReward(param));
			}
		}

		/// <summary>
		/// 遊んだランキングイベントの個人情報を更新
		/// </summary>
		/// <param name="response"></param>
		public void applyEventInfo(UploadMissionResultResponse response)
		{
			// 遊んだイベントにおいて、個人版情報を更新
			myUserEventInfoList.RemoveAll(x => x.EventId == response.UserEventInfo.EventId);
			// Together with the RemoveAll above, this leaves one entry for the played event, now
			// placed at the end of the list. If no entry existed, it is simply added.
			myUserEventInfoList.Add(UserEventInfo.createUserEventInfo(response.UserEventInfo));
		}

		public void receiveReviewReward(SendReviewIntentionResponse response)
		{
			// A review reward only changes the gift list.
			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();
		}

		/// <summary>
		/// スタミナ回復時の処理
		/// </summary>
		/// <param name="response"></param>
		public void recoverStamina(RecoverStaminaResponse response)
		{
			// Stamina, recovery time, cat food and limited cat food all come from the response, so
			// no local arithmetic is done.
			My.Stamina = response.MyData.Stamina;
			My.LastRecoverTime = response.MyData.LastRecoverTime;
			updateCatFood(response.MyData.CatFood);
			LimitedCatFoodInfo = LimitedCatFood.createLimitedCatFood(response.LimitedCatFood);
		}

		/// <summary>
		/// 購入成功時の処理
		/// </summary>
		/// <param name="response"></param>
		public void buyItemResult(BuyItemResponse response)
		{
			// Overwrites cat food and baits with the server's totals.
			updateCatFood(response.CatFood);
            UserBaites.Replace(response.UserBaites, x => (BaitType)x.Type, x => x.Count);
		}
		#endregion

		/// <summary>
		/// ガチャを引いた時
		/// </summary>
		/// <param name="response">ガチャのレスポンス</param>
		public void drawGacha(DrawGachaResponse response)
		{
			// Gacha results arrive as gifts, so only the gift list is replaced.
			userGiftListPropertyField = response.Gift
				.Select(x => UserGift.createUserGift(x))
				.OrderByDescending(x => x.GetDate)
				.ToReactiveCollection();
		}

		/// <summary>
		/// 利用可能なステージ一覧
		/// </summary>
		/// <returns>UniRx.IReadOnlyReactiveCollection{UserStageInfo}を返却するオブザーバー</returns>
		public IObservable<IReadOnlyReactiveCollection<UserStageInfo>> onActiveReleasedStagesAsync()
		{
			// Passes the call straight to StageSelector.
			return StageSelector.onActiveReleasedStagesAsync();
		}

		/// <summary>
		/// 現在選択しているステージ情報
		/// </summary>
		/// <returns>UserStageInfoを返却するオブザーバー</returns>
		public IObservable<UserStageInfo> onSelectStageAsObservable()
		{
			// Maps each selection-change value to its Selection.
			return StageSelector.onChangeSelectionAsObservable().Select(x => x.Selection);
		}

		/// <summary>
		/// 曲開始するか問い合わせる
		/// </summary>
		/// <param name="selectedMusicId">選択した楽曲のID</param>
		/// <param name="difficulity">選択した楽曲の難易度</param>
		/// <param name="handler1">きゃっとふ〜どで回復する場合の処理</param>
		/// <param name="handler2">きゃっとふ〜どを購入する場合の処理</param>
		/// <param name="playMusic">曲開始のリクエスト</param>
		public void requestStartMusic(string selectedMusicId, MusicScore.Difficulity difficulity, MessageBox.EventHandler handler1, MessageBox.EventHandler handler2, Action playMusic)
		{
			// The current id and difficulty are stored before the stamina check, so they are set
			// even when a dialog opens instead of playing.
			Instance.CurrentMusicDifficulity = difficulity;
			Instance.CurrentMusicId = selectedMusicId;
			// Looks up the mission by id and difficulty. A missing match gives null, and the next
			// line dereferences it, so the pair must be in UserPlayableMission.
			var music = Instance.UserPlayableMission.Where(x => x.MissionId == selectedMusicId && x.Difficulty == (int)difficulity).FirstOrDefault();
			// First branch: stamina is short and either cat food kind is left. The dialog passes
			// handler1 to recover with cat food.
			if((Instance.My.Stamina < music.NeedStamina && Instance.My.UserCatFood > 0)
				||(Instance.My.Stamina < music.NeedStamina && Instance.LimitedCatFoodInfo.Count > 0)){
				// 表示文言設定
				var catFoodName = Instance.LimitedCatFoodInfo.Count >= 1 ? "限定きゃっとふ〜ど" : "きゃっとふ〜ど";
				// Limited cat food takes priority. The count shown is the amount left after using
				// one: limited 3 shows 2, and with limited 0 and normal 5 it shows 4.
				var catFoodCount = Instance.LimitedCatFoodInfo.Count >= 1 ? Instance.LimitedCatFoodInfo.Count-1 : Instance.My.UserCatFood-1;

				// handler1 goes to the yes/no box; this method does not call playMusic on this
				// path.
				MessageBox.Instance.yesNo("スタミナ不足", "スタミナが不足してるよ。\n" + catFoodName + "で回復する？\n\n回復すると" + catFoodName + "が\n<color=yellow>" + catFoodCount + "</color>こになるよ", handler1);
			} else if ((Instance.My.Stamina < music.NeedStamina && Instance.My.UserCatFood == 0)) {
				// Reached when stamina is short and neither cat food kind is left; handler2 offers
				// to buy more.
				MessageBox.Instance.yesNo("スタミナ不足", "スタミナが不足してるよ。\nきゃっとふ〜どを購入する？", handler2);
			} else { playMusic(); }
		}

		public bool isDisplayCommercial(string commercialId)
		{
			// Hidden if either flag key exists for this id. Only the presence of a key is checked,
			// never its value.
			if (PlayerPrefs.HasKey(getIsNotDisplayCommercialTodayKey(commercialId))) { return false; }
			if (PlayerPrefs.HasKey(getIsDisplayCommercialAfterLoginKey(commercialId))) { return false; }
			return true;
		}

		public void updateLoginCommercialKey(string commercialId)
		{
			// Deleting the after-login key lets the promotion show again on the next
			// isDisplayCommercial check.
			var loginCommercialKey = getIsDisplayCommercialAfterLoginKey(commercialId);
			if (PlayerPrefs.HasKey(loginCommercialKey))
			{
				PlayerPrefs.DeleteKey(loginCommercialKey);
			}
		}

		public void updateLoginCommercialKeyAll()
		{
			// サーバーから取得した商用ルール一覧表示には入っているとは限らないため、サーバーから返却された商用ルールの値を利用する
			foreach (var com in Instance.CommercialList) { 	// CommercialListはサーバーから返却された値
				// Uses the server list set at login; before login that list is null and this loop
				// throws.
				Instance.updateLoginCommercialKey(com.Id);
			}
		}

		public void updateShowCommercialKey(string commercialId, bool isNotDisplayToday)
		{
			// Always hides the promotion until the after-login key is cleared. With
			// isNotDisplayToday it also sets the date-scoped key.
			PlayerPrefs.SetString(getIsDisplayCommercialAfterLoginKey(commercialId), "1");
			if (isNotDisplayToday)
			{
				PlayerPrefs.SetString(getIsNotDisplayCommercialTodayKey(commercialId), "1");
			}
		}

		/// <summary>
		/// The key includes Now formatted with the short date pattern "d", so it changes each day
		/// and a hide-today flag stops applying on the next date.
		/// </summary>
		private string getIsNotDisplayCommercialTodayKey(string commercialId)
		{
			// 今日は非表示に設定されているかを判定するためのキー
			return "IsNotDisplayCommercialToday_" + Now.ToString("d") + "_" + commercialId;
		}

		/// <summary>
		/// Not date-scoped; only updateLoginCommercialKey removes it.
		/// </summary>
		private string getIsDisplayCommercialAfterLoginKey(string commercialId)
		{
			// 次回ログインするまで非表示と設定されているかを判定するためのキー
			return "IsDisplayCommercialAfterLogin_" + commercialId;
		}

		// 外部ランキング参加有無
		public bool IsParticipateRmc { get; set; }

		/// <summary>
		/// 外部ランキングへのスコア送信を有効にする
		/// </summary>
		public void setEnableSendScoreToElrelinEveryMission( string eventId )
		{
			// Per-event flag stored as "1".
			PlayerPrefs.SetString( "SendScoreToElrelinEveryMission_" + eventId, "1" );
		}


		/// <summary>
		/// 外部ランキングへのスコア送信を無効にする
		/// </summary>
		public void setDisableSendScoreToElrelinEveryMission( string eventId )
		{
			// Disabling writes "0" instead of deleting the key; isEnableSendToElrelinEveryMission
			// treats that the same as a missing key.
			PlayerPrefs.SetString( "SendScoreToElrelinEveryMission_" + eventId, "0" );
		}


		/// <summary>
		/// 外部ランキングにスコアを送信するかどうか
		/// </summary>
		public bool isEnableSendToElrelinEveryMission( string eventId )
		{		
			// True only when the key exists and equals "1"; a missing key or "0" gives false.
			return PlayerPrefs.HasKey( "SendScoreToElrelinEveryMission_" + eventId ) && PlayerPrefs.GetString( "SendScoreToElrelinEveryMission_" + eventId ) == "1";                
		}


		/// <summary>
		/// Url Schemeを返すメソッド．
		/// </summary>
		/// <returns></returns>
		public string getUrlScheme()
		{
			// Calls a static Java method through AndroidJavaClass, which works only on the Android
			// player.
			AndroidJavaClass  classActivity = new AndroidJavaClass( "com.ccs.url_scheme.UrlSchemeActivity" );
			string str = classActivity.CallStatic<string>( "getUrlScheme" );
			// A null from Java becomes an empty string, so callers can test the result with a
			// length or empty check.
			return str == null ? string.Empty : str;
		}


		/// <summary>
		/// Url Schemeを削除するメソッド．
		/// </summary>
		public void deleteUrlScheme()
		{
			// Calls the Java side's static deleteUrlScheme with no arguments and ignores any
			// result.
			AndroidJavaClass  classActivity = new AndroidJavaClass( "com.ccs.url_scheme.UrlSchemeActivity" );
			classActivity.CallStatic( "deleteUrlScheme" );
		}

		#region お知らせ
		/// <summary>
		/// The property holds a whole collection; login assigns a new one, and subscribers see each
		/// assignment.
		/// </summary>
		public IReadOnlyReactiveProperty<IReadOnlyReactiveCollection<NewsInfo>> ActiveNews { get { return activeNewsPropertyField; } }
		ReactiveProperty<IReadOnlyReactiveCollection<NewsInfo>> activeNewsPropertyField;

		/// <summary>
		/// Ids of active news read on this device, used as a set with Unit values.
		/// </summary>
		public IReadOnlyReactiveDictionary<string, Unit> AlreadyReadNewsIds { get { return alreadyReadNewsIdsPropertyField; } }
		ReactiveDictionary<string, Unit> alreadyReadNewsIdsPropertyField;

		/// <summary>
		/// Persists the read mark and updates the dictionary at once, so observers need not wait
		/// for the next news refresh.
		/// </summary>
		public void readNews(NewsInfo info)
		{
			// The stored value is empty because only HasKey is checked when the read ids are
			// rebuilt.
			PlayerPrefs.SetString(getAlreadyReadNewsIdKey(info), string.Empty);
			alreadyReadNewsIdsPropertyField[info.Id] = Unit.Default;
		}

		/// <summary>
		/// Key is the prefix followed by the news Id, so news items with equal Ids share one read
		/// mark.
		/// </summary>
		string getAlreadyReadNewsIdKey(NewsInfo info)
		{
			return Already_Read_News_Prefix + info.Id;
		}
		#endregion
	}
}
