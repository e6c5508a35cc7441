/*
 * Drives the main menu screen. Start wires each button to a MenuController screen change. It also
 * builds three reactive lookups keyed by stage id: stage info, encounterable cats and rare cats.
 * Each is rebuilt whenever the active released stages change. Stage selections from the shared
 * StageSelector are held until all three lookups have a value, and only then redrawn by
 * onChangeStage. Alongside this run the event banner rotation, a countdown for limited-time
 * stages, the unread news badge and a chain of startup popups that begins one frame after Start.
 */
namespace Zalriro
{
	using Davinci;
	using Davinci.Unity;
	using Davinci.Unity.Utils;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zalriro.Helper;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;

	public class MainMenu : MyMonoBehaviour
	{
		/// <summary>
		/// Set to the number of Normal released stages minus one, so three Normal stages give 2 and
		/// none gives -1.
		/// </summary>
		private int NewStageIndex {get; set;}

		/// <summary>
		/// On non-event stages a BeatLevel of 9 or higher is shown as MAX; event stages always show
		/// the number.
		/// </summary>
		private const int Max_Beat_Level = 9;

		/// <summary>
		/// A ranking result is reported only when Rank is above this value; Rank is zero-based, so
		/// Rank 0 is shown as first place.
		/// </summary>
		private const int Ranking_Not_Play = -1;

		/// <summary>
		/// Badge counts above this value show "99+", so 99 shows "99" and 100 shows "99+".
		/// </summary>
		private const int Max_News_Badge_Count = 99;

		/// <summary>
		/// Images is cycled every Interval through Alarm.interval; an Interval of zero or less
		/// leaves the first image fixed.
		/// </summary>
		[Serializable]
		private class EventBannerImages
		{
			[SerializeField]
			public Sprite[] Images;
			[SerializeField]
			public float Interval;
		}

		/// <summary>
		/// Index into EventBannerList used while an event is running; the list is also read at this
		/// index plus 2 when the Increase_Neko_Score campaign is active, so it needs at least three
		/// entries.
		/// </summary>
		private const int Event_Start_Index = 0;	
		
		/// <summary>
		/// Index used after EndDate but before EndViewDate, the period when the ended event is
		/// still advertised.
		/// </summary>
		private const int Event_End_Index = 1;	

		/// <summary>
		/// 現在表示すべきイベントバナーが存在するか
		/// </summary>
		/// <value>The current banner.</value>
		private EventBannerImages CurrentBanner
		{
			get
			{
				// Only the first event whose isNowEvent is true is considered; because all the
				// date comparisons below are strict, a Now exactly equal to StartDate, EndDate or
				// EndViewDate yields null.
				gv.EventInfo eventInfo = UniqueComponent<gv>.Instance.EventInfoList.FirstOrDefault(x => x.isNowEvent());

				if (eventInfo != null)
				{
					if (eventInfo.StartDate < UniqueComponent<gv>.Instance.Now && UniqueComponent<gv>.Instance.Now < eventInfo.EndDate)
                    {
                        if (!UniqueComponent<gv>.Instance.CampaignInfos.ContainsKey(CampaignInfo.CampaignType.Increase_Neko_Score)){
                            return EventBannerList[Event_Start_Index];
                        }
                        else{
                            return EventBannerList[Event_Start_Index + 2];
                        }
                        
					}
					else if (eventInfo.EndDate < UniqueComponent<gv>.Instance.Now && UniqueComponent<gv>.Instance.Now < eventInfo.EndViewDate)
					{
						return EventBannerList[Event_End_Index];
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Holds the running image-rotation subscription so that changeBannerState can stop it
		/// before picking a banner again.
		/// </summary>
		private IDisposable ChangeBannerImageSubscription {get; set;}

		[SerializeField]
		private GameObject LimitTimeParent;

		[SerializeField]
		private Text LimitTimeText;

		[SerializeField]
		private Text BeatLevel;

		[SerializeField]
		private Text BeatGaugeText;

		[SerializeField]
		private Slider BeatGauge;

		[SerializeField]
		private DictionaryCatNode[] EncounterableCats;

		[SerializeField]
		private Button DictionaryButton;

		[SerializeField]
		private Button MusicSelectButton;
		
		[SerializeField]
		private Button OptionsButton;

		[SerializeField]
		private Button GiftButton;

		[SerializeField]
		private Button EventBannerButton;

		[SerializeField]
		private Image EventBanner;

		[SerializeField]
		private EventBannerImages[] EventBannerList;

		[SerializeField]
		private Button ShopSelectButton;

		[SerializeField]
		private Button LeftButton;

		[SerializeField]
		private Button RightButton;

		[SerializeField]
		private Text StageName;

		[SerializeField]
		private Image Background;

		[SerializeField]
		private MenuCatController MenuCatControllerScript;

		[SerializeField]
		private Button PickUpTikect;

		[SerializeField]
		private Button NewsButton;

		[SerializeField]
		private GameObject NotReadNewsBadgeCountParent;

		[SerializeField]
		private Text NotReadNewsBadgeCountText;

		[SerializeField]
		private DictionaryCatNode RareCat;


		/// <summary>
		/// Each of these three properties has no value until its loader emits; completeLoadAsync
		/// waits for that first value before onChangeStage may read Value.
		/// </summary>
		private ReadOnlyReactiveProperty<Dictionary<string, StageInfo>> StageInfos {get; set;}

		private ReadOnlyReactiveProperty<Dictionary<string, List<CatInfo>>> EncounterableCatInfos {get; set;}

		private ReadOnlyReactiveProperty<Dictionary<string, CatInfo>> EncounterableRareCatInfos {get; set;}

		private void changeActivateInteractable(bool isActive)
		{
		}

		/// <summary>
		/// OnEnable passes 0, and the left and right arrows pass -1 and +1; the StageSelector does
		/// the rest.
		/// </summary>
		private void changeSelectStageIndex(int diff)
		{
			UniqueComponent<gv>.Instance.StageSelector.add(diff);
		}

		private void onReleasedStagesInitialized(IReadOnlyReactiveCollection<UserStageInfo> releasedStages)
		{
			NewStageIndex = releasedStages.Where(x => x.Category == UserStageInfo.StageCategory.Normal).Count() - 1;
			changeActivateInteractable(true);
		}

		/// <summary>
		/// Every lookup here indexes a dictionary by StageId, which is why selections reach this
		/// method only after completeLoadAsync has emitted.
		/// </summary>
		private void onChangeStage(UserStageInfo stageInfo)
		{
			MenuCatControllerScript.requestCatLeave();
			MenuCatControllerScript.requestShowStageCats();
			StageName.text = StageInfos.Value[stageInfo.StageId].Name;
			LimitTimeParent.SetActive(stageInfo.Category != UserStageInfo.StageCategory.Normal);

			if ((stageInfo.Category == UserStageInfo.StageCategory.Event) || (Max_Beat_Level > stageInfo.BeatLevel))
			{
				BeatLevel.text = string.Format("び〜とレベル {0}", stageInfo.BeatLevel);
			}
			else
			{
				BeatLevel.text = "び〜とレベル MAX";
			}

			// Both operands are cast to float, so the result is a fraction, e.g. 30 of 120 gives
			// 0.25, and the gauge text is updated from it.
			BeatGauge.value = (float)stageInfo.CurrentBeatGauge / (float)stageInfo.MaxBeatGauge;
			int openCatCount = EncounterableCatInfos.Value[stageInfo.StageId].Count;

			// Every slot is made visible; the first openCatCount slots show real cats and the rest
			// show the secret placeholder, e.g. 5 slots and 3 cats leave slots 3 and 4 secret.
			// Cats beyond the slot count are not shown.
			for (int index = 0; index < EncounterableCats.Length; index++)
			{
				EncounterableCats[index].gameObject.SetActive(true);

				if (index < openCatCount)
				{
					EncounterableCats[index].initializeForStageSelect(EncounterableCatInfos.Value[stageInfo.StageId][index].Id);
				}
				else
				{
					EncounterableCats[index].initializeSecret();
				}
			}

			// The rare cat is set from the stage's RareCatId directly rather than from
			// EncounterableRareCatInfos.
			RareCat.initializeForStageSelect(stageInfo.RareCatId);
		}

		private IObservable<Unit[]> completeLoadAsync()
		{
			// Take(1) on each property makes WhenAll emit once, as soon as all three have produced
			// their first dictionary.
			return Observable.WhenAll(
				EncounterableCatInfos.Take(1).AsUnitObservable(),
				EncounterableRareCatInfos.Take(1).AsUnitObservable(),
				StageInfos.Take(1).AsUnitObservable());
		}

		private void changeBannerState()
		{
			// Disposing first stops an old rotation from overwriting the sprite after the banner
			// choice changes.
			if (ChangeBannerImageSubscription != null)
			{
				ChangeBannerImageSubscription.Dispose();
				ChangeBannerImageSubscription = null;
			}

			EventBannerImages currentBanner = CurrentBanner;

			if (currentBanner != null)
			{
				EventBanner.sprite = currentBanner.Images.First();

				if (currentBanner.Images.Length > 0 && currentBanner.Interval > 0f)
				{
					// Alarm.interval supplies a tick count x, and the modulo wraps it, so with 3
					// images tick 4 shows image 1.
					ChangeBannerImageSubscription = Alarm.interval(currentBanner.Interval)
						.Select(x => currentBanner.Images[x % currentBanner.Images.Length])
						.Subscribe(image => EventBanner.sprite = image)
						.AddTo(this);
				}
			}
			// With no current banner the button is hidden along with its image.
			EventBannerButton.gameObject.SetActive(currentBanner != null);
		}

		private IObservable<Unit> showCommercialAsync()
		{
			// Only the first commercial in the list is considered, and only after the tutorial has
			// ended.
			if (UniqueComponent<gv>.Instance.IsTutorialEnd() && UniqueComponent<gv>.Instance.CommercialList.Count() > 0)
			{
				var commercial = UniqueComponent<gv>.Instance.CommercialList.FirstOrDefault();
				if (commercial != null && UniqueComponent<gv>.Instance.isDisplayCommercial(commercial.Id))
				{
					// Once the dialog is confirmed, the commercial's show key is marked true
					// through updateShowCommercialKey.
					return UniqueComponent<MessageBox>.Instance.ConfirmAsObservable(commercial.Title, commercial.Description)
						.Do(_ => UniqueComponent<gv>.Instance.updateShowCommercialKey(commercial.Id, true));
				}
				return Observable.ReturnUnit();
			}
			return Observable.ReturnUnit();
		}

		private IObservable<Unit> showReviewPopupAsync()
		{
			if (!UniqueComponent<gv>.Instance.IsExam 
				&& UniqueComponent<gv>.Instance.My.IsShowReviewPopup)
			{
				return UniqueComponent<MessageBox>.Instance.YesNoAsObservable("レビューキャンペーン", @"ねこび〜と♪のレビューを書いて
プレミアムまたたび50個をもらっちゃおう
ねこを大量にあつめる大チャンス！

下のボタンから行けるストア画面で
レビューを書くとまたたびがもらえるよ
ギフトをチェックしてみてね

※既にレビュー済みのかたは
お手数だけどもう一度書いてみてね")
				.ProcessWaiting (selected => {
					// Yes opens the store review page before the choice is reported.
					if (selected == MessageBox.Selected.Yes)
					{
						Application.OpenURL(GameConfig.Review_Url);
					}

					// One frame later the choice is sent to the server, and the response is paired
					// with the selection so that both reach the next step.
					return Alarm.nextFrame().SelectMany(_ => WebAPI.sendReviewIntention(selected == MessageBox.Selected.Yes)
						.Select(response => new { response = response, selected = selected }));
				})
				.SelectMany(x => {
					// The reward response is handled for either answer, but the thank-you dialog
					// is shown only after Yes.
					UniqueComponent<gv>.Instance.receiveReviewReward(x.response);
					if (x.selected == MessageBox.Selected.Yes) {
						return UniqueComponent<MessageBox>.Instance.ConfirmAsObservable("レビューキャンペーン", "レビューを書いてくれたお礼を送ったよ\nギフトをチェックしてね");
					} else {
						return Observable.ReturnUnit();
					}
				});
			}

			return Observable.ReturnUnit();
		}

		private void OnEnable()
		{
			// Unity runs OnEnable before Start on first activation, so these calls can act before
			// Start has positioned the selector; later enables refresh the banner and reapply the
			// selection with a zero step.
			changeBannerState();
			changeSelectStageIndex(0);
		}

		private void Start()
		{
			// The selector begins on the newest Normal stage, e.g. four Normal stages select index
			// 3.
			int stageIndex = UniqueComponent<gv>.Instance.ReleasedStages.Count(x => x.Category == UserStageInfo.StageCategory.Normal);
			UniqueComponent<gv>.Instance.StageSelector.set(stageIndex - 1);
			UniqueComponent<gv>.Instance.StageSelector.SelectStageBackground
				.Subscribe(x => Background.sprite = x)
				.AddTo(this);
            DictionaryButton.onClickAndSoundPlayAsObservable("Button")
				.Subscribe(_ => UniqueComponent<MenuController>.Instance.toDictionary())
				.AddTo(this);

			MusicSelectButton.onClickAndSoundPlayAsObservable("Button")
			                 .Subscribe(_ => UniqueComponent<MenuController>.Instance.toMusicSelect())
			                 .AddTo(this);

			OptionsButton.onClickAndSoundPlayAsObservable("Button")
				.Subscribe(_ => UniqueComponent<MenuController>.Instance.toOptions())
				.AddTo(this);
			
			GiftButton.onClickAndSoundPlayAsObservable("Button")
			          .Subscribe(_ => UniqueComponent<MenuController>.Instance.toGift())
			          .AddTo(this);

			// ObserveEveryValueChanged polls the count each frame, so the gift button appears only
			// while gifts exist.
			this.ObserveEveryValueChanged(_ => UniqueComponent<gv>.Instance.UserGiftList.Count)
				.Subscribe(count => GiftButton.gameObject.SetActive(count > 0))
				.AddTo(this);

			EventBannerButton.onClickAndSoundPlayAsObservable("Button")
			                 .Subscribe(_ => UniqueComponent<MenuController>.Instance.toEvent())
			                 .AddTo(this);

			ShopSelectButton.onClickAndSoundPlayAsObservable("Button")
				.Subscribe(_ => UniqueComponent<MenuController>.Instance.openShopSelectPopup())
				.AddTo(this);
			
			LeftButton.onClickAndSoundPlayAsObservable("Cursor")
				.Subscribe(_ => changeSelectStageIndex(-1))
				.AddTo(this);

			RightButton.onClickAndSoundPlayAsObservable("Cursor")
				.Subscribe(_ => changeSelectStageIndex(1))
				.AddTo(this);
			
			NewsButton.onClickAndSoundPlayAsObservable("Button")
				.Subscribe(_ => UniqueComponent<MenuController>.Instance.toNews())
				.AddTo(this);

			// On every change of the active released stages, all stage infos are loaded in
			// parallel and keyed by Id; ToDictionary throws if two stages share an Id.
			this.StageInfos = UniqueComponent<gv>.Instance.onActiveReleasedStagesAsync()
				.SelectMany(releasedStages => releasedStages.Select(x => StageLoader.loadInfo(x.StageId)).WhenAll())
				.Select(stageInfos => stageInfos.ToDictionary(x => x.Id, x => x))
				.TakeUntilDestroy(this)
				.ToReadOnlyReactiveProperty();
			
			BeatGauge
				.OnValueChangedAsObservable()
				.Select(x => {
					// The value is truncated rather than rounded to two decimals, e.g. 0.123456
					// gives floor(1234.56) = 1234, shown as "12.34%".
					float hundredTimes = Mathf.Floor(x * 10000.0f);
					return (hundredTimes / 100.0f).ToString("f2") + "%";
				})
				.SubscribeToText(BeatGaugeText)
				.AddTo(this);
			
			// For each stage, all of its encounterable cat ids are loaded in parallel and paired
			// with the StageId, so the lists keep the stage's id order.
			this.EncounterableCatInfos = UniqueComponent<gv>.Instance.onActiveReleasedStagesAsync()
				.SelectMany(releasedStages => releasedStages.Select(x =>x.EncounterableCatIds
				                                        .Select(catId => CatInfoLoader.load(catId)).WhenAll()
				                                        .Select(assets => new { StageId = x.StageId, assets = assets})).WhenAll())
				.Select(catInfos => catInfos.ToDictionary(x => x.StageId, x => x.assets.ToList()))
				.TakeUntilDestroy(this)
				.ToReadOnlyReactiveProperty()
				.AddTo(this);
			
			// Loads one rare cat per stage and keys it by StageId.
			this.EncounterableRareCatInfos = UniqueComponent<gv>.Instance.onActiveReleasedStagesAsync()
				.SelectMany(releasedStages => releasedStages.Select(x => CatInfoLoader.load(x.RareCatId).Select(asset => new { StageId = x.StageId, asset = asset})).WhenAll())
				.Select(rareCatInfos => rareCatInfos.ToDictionary(x => x.StageId, x => x.asset))
				.TakeUntilDestroy(this)
				.ToReadOnlyReactiveProperty()
				.AddTo(this);
			
			UniqueComponent<gv>.Instance.onActiveReleasedStagesAsync()
			                   .Subscribe(onReleasedStagesInitialized)
			                   .AddTo(this);

			// Each selection is held until completeLoadAsync emits and is then passed on unchanged
			// to onChangeStage.
			UniqueComponent<gv>.Instance.onSelectStageAsObservable()
			                   .ProcessWaiting(x => completeLoadAsync()
			                                   .Select(_ => x))
			                   .Subscribe(onChangeStage)
			                   .AddTo(this);

			// Countdown for non-Normal stages only; the remaining whole seconds are re-checked
			// every frame.
			UniqueComponent<gv>.Instance.onSelectStageAsObservable()
				.Where(x => x.Category != UserStageInfo.StageCategory.Normal)
				.SelectMany(x => this.gameObject.ObserveEveryValueChanged(_ => (int)(x.LimitTime - UniqueComponent<gv>.Instance.Now).TotalSeconds)
				                     .Select(diffSeconds =>
				                 {
										// Zero or negative remaining time leaves every part at
										// zero, which shows "00:00:00". For example, 3725 seconds
										// gives 01:02:05, while 90061 seconds has one day and
										// shows only the day count.
										int days = 0, hours = 0, minutes = 0, seconds = 0;
				                     	if (diffSeconds > 0)
										{
											days = diffSeconds / (24 * 60 * 60);
											diffSeconds %= (24 * 60 * 60);
											hours = diffSeconds / (60 * 60);
											diffSeconds %= (60 * 60);
											minutes = diffSeconds / 60;
											seconds = diffSeconds % 60;
										}
										return days == 0 ? string.Format("のこり\n{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds) : string.Format("のこり\n{0}日", days);
				                 })
				                     .TakeUntil(UniqueComponent<gv>.Instance.onSelectStageAsObservable().Skip(1)))
								.SubscribeToText (LimitTimeText)
								.AddTo(this);


			UniqueComponent<gv>.Instance.IsDisplayTicket
				.Subscribe(isDisplay => PickUpTikect.gameObject.SetActive(isDisplay))
				.AddTo(this);

			PickUpTikect.onClickAndSoundPlayAsObservable("Button")
				.Subscribe(_ => UniqueComponent<MenuController>.Instance.startTapjoyPlacement("MainMenu"))
				.AddTo(this);
			
			// StartWith supplies the current count so the badge is right before any change; unread
			// is active news minus read ids, and any result of zero or less hides the badge.
			UniqueComponent<gv>.Instance.AlreadyReadNewsIds.ObserveCountChanged().StartWith(UniqueComponent<gv>.Instance.AlreadyReadNewsIds.Count)
				.Select(count => UniqueComponent<gv>.Instance.ActiveNews.Value.Count - count)
				.Subscribe(badgeCount => {
					NotReadNewsBadgeCountParent.SetActive(badgeCount > 0);
					NotReadNewsBadgeCountText.text = badgeCount > Max_News_Badge_Count ? "99+" : badgeCount.ToString();
				})
				.AddTo(this);

			// Shows the ranking reward message once in Start when a result with a played rank
			// exists.
			if (UniqueComponent<gv>.Instance.RankingEventResult != null && UniqueComponent<gv>.Instance.RankingEventResult.Rank > Ranking_Not_Play)
			{
				UniqueComponent<MessageBox>.Instance.confirm("イベントランキング報酬", string.Format("第{0}位にランクインしました。", UniqueComponent<gv>.Instance.RankingEventResult.Rank + 1));
			}

			// Waits one frame before the popups begin.
			Alarm.nextFrame()
			     .Subscribe(_ => {
						if (UniqueComponent<gv>.Instance.IsTutorialEnd()
							&& UniqueComponent<gv>.Instance.InviteRewardInfoParams != null
							&& UniqueComponent<gv>.Instance.InviteRewardInfoParams.Length > 0)
						{
							// 招待の結果、報酬が空でない場合、報酬受け取りポップアップを表示
							UniqueComponent<MenuController>.Instance.toInviteReward();
							// Clearing the parameters keeps the invite reward popup from opening
							// again.
							UniqueComponent<gv>.Instance.InviteRewardInfoParams = null;
						}
			     
			            // The commercial and then the review prompt run in sequence, and an error
			            // from either goes to ErrorHelper.
			            showCommercialAsync()
			                .SelectMany(u => showReviewPopupAsync())
			                .Subscribe(
								u => {},  
			                    error => ErrorHelper.defaultTitleBackError(error))
			                .AddTo(this);
			     }).AddTo(this);
		}
	}
}
