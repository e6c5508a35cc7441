/*
 * Runs the screen shown after a song ends. Start copies the user's cat collection into UserCats
 * before anything is uploaded, then reads GameModel.NextMode to either play the result sequence or
 * leave at once for retry, the main menu or the food shop. showResult links an optional
 * lucky-chance lottery and rewarded ad, the mission upload, and a fixed run of popups (high score,
 * new cats, caught cats, bait, beat gauge, stage level-up, difficulty unlock) with SelectMany, so
 * each popup starts only when the one before it emits. The Back and Retry buttons are enabled and
 * wired only after the last popup. The Pages property is shared by the paging buttons and a value
 * watcher that redraws the cat grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Davinci;
using Davinci.Unity;
using Davinci.Unity.Extensions;
using Davinci.Unity.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using EtcHelper = Zalriro.Helper.EtcHelper;
using UnityAdsHelper = Zalriro.Helper.UnityAdsHelper;

namespace Zalriro
{
    public partial class GameResult : MyMonoBehaviour
    {
        /// <summary>
        /// Number of ResultCatNode slots per page. Page offsets are (Pages - 1) * Page_Cat_Max and
        /// Nodes is indexed 0 to 5, so Nodes must hold at least this many entries.
        /// </summary>
        const int Page_Cat_Max = 6;

        const float New_Cat_Get_Time = 4.5f;

        const int Max_Dictionary_PageCount = 10;

        /// <summary>
        /// Length in seconds of each beat gauge fill segment, and also the divisor that turns
        /// elapsed time into a 0 to 1 fraction in playBeatGaugeUpAnimation.
        /// </summary>
        const float Delay_Of_Next_Animation = 1f;

        /// <summary>
        /// Indexed by response.ScoreRank in drawResult, as are RarityFrames and RaritySymbols, so
        /// all three arrays need an entry for every rank the server can return.
        /// </summary>
        [SerializeField] GameObject[] RankObjs;

        [SerializeField] Text ScoreText;

        /// <summary>
        /// Sugosugi, Azayaka, Bimyou and Cppai receive PerfectCount, GreatCount, GoodCount and
        /// MissCount, in that order.
        /// </summary>
        [SerializeField] Text Sugosugi;

        [SerializeField] Text Azayaka;

        [SerializeField] Text Bimyou;

        [SerializeField] Text Cppai;

        [SerializeField] Text MaxComboText;

        [SerializeField] Button Back;

        [SerializeField] Button Retry;

        /// <summary>
        /// The same six-slot grid serves the caught-cats pages (changeCatNodeStatus) and the
        /// dictionary helpers (initDictionary, showCatNodeDictionaryAnimation).
        /// </summary>
        [SerializeField] List<ResultCatNode> Nodes;

        [SerializeField] Button BackButtonToGetCats;

        [SerializeField] GameObject GetCatsWindow;

        [SerializeField] Button LeftButton;

        [SerializeField] Button RightButton;

        [SerializeField] Text Pagination;

        [SerializeField] GameObject GetNewCatEffect;

        // new cat animation.
        [SerializeField] GameObject NewCatWindow;

        /// <summary>
        /// Pairs an Animation with the Image it shows. NewCatAnimations is indexed by
        /// NewCatAnimationType cast to int.
        /// </summary>
        [Serializable]
        class NewCatAnimationInfo
        {
            [SerializeField] public Animation Animation;

            [SerializeField] public Image NewCatImage;
        }

        /// <summary>
        /// Declaration order sets the int values 0, 1 and 2 used as NewCatAnimations indices, so
        /// the inspector array must follow the order Normal, Rare, SpecialRare.
        /// </summary>
        enum NewCatAnimationType
        {
            Normal,
            Rare,
            SpecialRare
        }

        [SerializeField] NewCatAnimationInfo[] NewCatAnimations;

        [SerializeField] GameObject GetBaitWindow;

        [SerializeField] Text GetBaitsCount;

        [SerializeField] Image Background;

        [SerializeField] GameObject HiscoreWindow;

        [SerializeField] GameObject LuckyChanceWindow;

        [SerializeField] Button BackButtonLuckyChance;

        [SerializeField] Button PlayLuckyChance;

        /// <summary>
        /// Filled in index order from the lottery's CatIds, so it needs at least as many entries as
        /// the server returns ids.
        /// </summary>
        [SerializeField] ResultCatNode[] LuckyChanceCats;

        [SerializeField] GameObject BeatGaugeUpPopUp;

        /// <summary>
        /// Played through EtcHelper.PlayAnimatorAsObservable each time a gauge segment ends exactly
        /// at its maximum.
        /// </summary>
        [SerializeField] Animator LevelUp;

        [SerializeField] Slider BeatGauge;

        [SerializeField] Text BeatGaugeText;

        [SerializeField] Text NekoScoreBonusText;

        [SerializeField] Sprite[] RarityFrames;

        [SerializeField] Image RarityFrame;

        /// <summary>
        /// Entries may be null: drawResult then hides RaritySymbol instead of showing an empty
        /// image.
        /// </summary>
        [SerializeField] Sprite[] RaritySymbols;

        [SerializeField] Image RaritySymbol;

        [SerializeField] TutorialExecuter ForceTutorialPhase1;

        [SerializeField] TutorialExecuter ForceTutorialPhase2;

        [SerializeField] GameObject StartDashSalePopup;

        [SerializeField] Button StartDashSaleBuyButton;

        [SerializeField] Button StartDashSaleCloseButton;

        /// <summary>
        /// One-based current page of the caught-cats window. The Left and Right buttons clamp it to
        /// 1..maxPageCount, and a value watcher redraws the grid whenever it changes, so assigning
        /// it is enough to turn a page.
        /// </summary>
        int Pages { get; set; }

        int DictionaryPages { get; set; }

        /// <summary>
        /// Taken in Start before any upload, so it still holds the collection from before this
        /// play. showNewGetCat compares against it to find first-time cats.
        /// </summary>
        Dictionary<string, int> UserCats { get; set; }

        /// <summary>
        /// Copied from the upload response. A value of zero or below keeps the bait window hidden.
        /// </summary>
        int GetBaitCount { get; set; }

        bool UnlockNewMission { get; set; }

        bool IsHiscore { get; set; }

        /// <summary>
        /// Activates this rank's objects, frame and symbol, then writes the score and judgement
        /// counts.
        /// </summary>
        void drawResult(GameModel.ResultData result, int maxRankPoint, int rank)
        {
            RankObjs[rank].SetActive(true);

            RarityFrame.gameObject.SetActive(true);
            RarityFrame.sprite = RarityFrames[rank];

            var symbol = RaritySymbols[rank];

            // A null symbol hides the image. The sprite is still assigned null so no old symbol
            // stays behind.
            RaritySymbol.gameObject.SetActive(symbol != null);
            RaritySymbol.sprite = symbol;

            // In the custom format, only #,0 is a placeholder. The size tag and suffix are copied
            // as literal text, so 12345 becomes "<size=56>12,345</size>" followed by the suffix.
            ScoreText.text = result.Score.ToString("<size=56>#,0</size>てん");
            Sugosugi.text = result.PerfectCount.ToString("#,0");
            Azayaka.text = result.GreatCount.ToString("#,0");
            Bimyou.text = result.GoodCount.ToString("#,0");
            Cppai.text = result.MissCount.ToString("#,0");
            MaxComboText.text = string.Format("最大 <size=48><color=yellow>{0:#,0}</color></size> こんぼ",
                result.MaxCombo);
        }

        /// <summary>
        /// Indexes a fixed three-item array, so difficulty must be 0, 1 or 2; any other value
        /// throws IndexOutOfRangeException.
        /// </summary>
        string getDifficultyString(int difficulty)
        {
            return new[] { "い〜じ〜", "の〜まる", "は〜ど" }[difficulty];
        }

        /// <summary>
        /// beforeMaxDifficulty is read before applyMissionResult runs. After the result is applied,
        /// a different maximum playable difficulty for the current music means a new difficulty
        /// opened. In that case the music name is loaded and a confirm dialog naming it is shown;
        /// otherwise a single Unit is emitted at once.
        /// </summary>
        IObservable<Unit> showReleaseMusicInfo(int beforeMaxDifficulty)
        {
            var difficulty = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.getUserPlayableMissionMaxDifficulty(
                Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicId);
            // 難易度を超えたら
            if (difficulty != beforeMaxDifficulty)
            {
                return MusicInfoLoader.load(Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicId)
                    .SelectMany(a => EtcHelper.ConfirmAsObservable(UniqueComponent<MessageBox>.Instance, "難度アンロック",
                        "<color=yellow>" + a.Name + "</color>\nの\n<color=yellow>" + this.getDifficultyString(difficulty) +
                        "</color>\nがアンロックされたよ\n\n難度アンロック報酬がギフトからもらえるよ"));
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// When no lottery win occurred, this emits false immediately. On a win it opens the
        /// lucky-chance window: Play runs a rewarded ad and emits true only when the ad result is
        /// ShowResult.Finished, and Back emits false. Both buttons close the window with the same
        /// scale-out.
        /// </summary>
        IObservable<bool> showConfirmRewardAdsObservable(bool occurrenced)
        {
            if (occurrenced)
            {
                return Observable.Create<bool>(
                    observer =>
                    {
                        LuckyChanceWindow.gameObject.SetActive(true);
                        LuckyChanceWindow.SetScale(2f, 0f, 1f);
                        LuckyChanceWindow.ScaleTo(1f, 1f, 0.3f);

                        // 広告視聴！
                        EtcHelper.ScaleToAsObservable(PlayLuckyChance.onClickAndSoundPlayAsObservable("Button"),
                                LuckyChanceWindow, 2f, 0f, 0.3f)
                            .Subscribe(_ => UnityAdsHelper.showRewardedAd(
                                result => observer.OnNext(result == ShowResult.Finished))).AddTo(this);

                        EtcHelper.ScaleToAsObservable(BackButtonLuckyChance.onClickAndSoundPlayAsObservable("Cancel"),
                                LuckyChanceWindow, 2f, 0f, 0.3f)
                            .Subscribe(_ => observer.OnNext(false)).AddTo(this);

                        // Disposing the returned subscription does nothing. The button
                        // subscriptions are tied to this component by AddTo(this) and end when it
                        // is destroyed.
                        return Disposable.Create(() => { });
                    });
            }

            return Observable.Return(false);
        }

        /// <summary>
        /// Shows the earned bait window only when GetBaitCount is positive. The window closes after
        /// a three-second timer, then emits once and completes. With zero bait it emits at once, so
        /// the chain moves straight on.
        /// </summary>
        IObservable<Unit> showGetBaitCount()
        {
            this.GetBaitWindow.SetActive(this.GetBaitCount > 0);
            if (this.GetBaitCount > 0)
            {
                SoundPlayer.playMenuSFX("Tap", loop: false).Play();
                this.GetBaitWindow.SetScale(2f, 0f, 1f);
                this.GetBaitWindow.ScaleTo(1f, 1f, 0.3f);
                // For example, a count of 5 shows "x5".
                this.GetBaitsCount.text = "x" + this.GetBaitCount;
                return Observable.Create<Unit>(observer =>
                {
                    EtcHelper.ScaleToAsObservable(Davinci.Unity.Alarm.timer(3f), this.GetBaitWindow, 2f, 0f, 0.3f)
                        .Subscribe(_ =>
                        {
                            this.GetBaitWindow.SetActive(false);

                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        }).AddTo(this);

                    return Disposable.Create(() => { });
                });
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Cast from response.StageProgressState, so the server's values map by declaration order:
        /// 0 is None, 1 is LevelUp, 2 is Unlock.
        /// </summary>
        enum StageState
        {
            None,
            LevelUp,
            Unlock
        }

        /// <summary>
        /// Snapshot built in showResult after the upload response arrives but before
        /// applyMissionResult updates shared state. It keeps the pre-result difficulty and stage
        /// gauge that later popups compare against.
        /// </summary>
        class BeforeInfo
        {
            public int MaxDifficulty { get; set; }

            public gv.PlayableMission Mission { get; set; }

            public UserStageInfo Stage { get; set; }
        }

        /// <summary>
        /// Builds the gauge segments as (from, to, max). With no progress there is one segment from
        /// the old to the new value. On level-up or unlock the old gauge fills to its max, then a
        /// second segment runs from 0 to the new stage value. For example, 70/100 going to 20/150
        /// gives (70,100,100) and (0,20,150). Unknown states give an empty array, so nothing
        /// animates.
        /// </summary>
        UniRx.Tuple<long, long, long>[] getBeatGaugeBeforeAfterMaxArray(UploadMissionResultResponse response,
            BeforeInfo before)
        {
            switch ((StageState)response.StageProgressState)
            {
                case StageState.None:
                    // First throws InvalidOperationException if the stage is not in ReleasedStages
                    // after the result is applied.
                    var userStageInfo = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.ReleasedStages.First(
                        x => x.StageId == before.Stage.StageId);
                    return
                        new[]
                        {
                            new UniRx.Tuple<long, long, long>(before.Stage.CurrentBeatGauge, userStageInfo.CurrentBeatGauge,
                                before.Stage.MaxBeatGauge)
                        };
                case StageState.LevelUp:
                case StageState.Unlock:
                    var afterUserStageInfo =
                        Davinci.Unity.Utils.UniqueComponent<gv>.Instance.ReleasedStages.First(
                            x => x.StageId == before.Stage.StageId);
                    return
                        new[]
                        {
                            new UniRx.Tuple<long, long, long>(before.Stage.CurrentBeatGauge, before.Stage.MaxBeatGauge,
                                before.Stage.MaxBeatGauge),
                            new UniRx.Tuple<long, long, long>(0L, afterUserStageInfo.CurrentBeatGauge,
                                afterUserStageInfo.MaxBeatGauge)
                        };
            }

            return new UniRx.Tuple<long, long, long>[0];
        }

        /// <summary>
        /// Interpolates linearly by elapsed time, adding Time.deltaTime after each frame's yield.
        /// With current 70, after 100 and time 0.5 the gauge shows 70 + floor(30 * 0.5) = 85.
        /// Cancellation is checked before every update.
        /// </summary>
        IEnumerator playBeatGaugeUpAnimation(long currentBeatGauge, long afterBeatGauge, long maxBeatGauge, bool isEvent,
            CancellationToken cancel)
        {
            var time = 0f;
            var beatGauge = currentBeatGauge;
            var diffGauge = afterBeatGauge - beatGauge;
            while (time < Delay_Of_Next_Animation)
            {
                if (cancel.IsCancellationRequested)
                {
                    yield break;
                }

                this.updateBeatGauge(beatGauge + (long)Mathf.Floor(diffGauge * (time / Delay_Of_Next_Animation)),
                    maxBeatGauge, isEvent);

                yield return null;

                time += Time.deltaTime;
            }

            if (cancel.IsCancellationRequested)
            {
                yield break;
            }

            // The loop exits once time reaches the duration, usually before showing the exact end
            // value, so the target is set here.
            this.updateBeatGauge(afterBeatGauge, maxBeatGauge, isEvent);
        }

        /// <summary>
        /// Plays each segment in order, waiting on a nested coroutine. After each segment, when
        /// 'after' equals 'max' it waits for the level-up animator. On cancellation it completes
        /// without OnNext, so the timer and close steps that follow in showBeatGaugeUpPopUp never
        /// run.
        /// </summary>
        IEnumerator executeBeatGaugeUpPopupSequence(IObserver<Unit> observer,
            UniRx.Tuple<long, long, long>[] beforeAfterMaxArray, BeforeInfo before, CancellationToken cancel)
        {
            var isEvent = before.Stage.Category == UserStageInfo.StageCategory.Event;
            // The bonus label is shown only for event stages while the score-increase campaign is
            // active. It is never hidden again here.
            if (isEvent && Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CampaignInfos.ContainsKey(
                    CampaignInfo.CampaignType.Increase_Neko_Score))
            {
                NekoScoreBonusText.gameObject.SetActive(true);
            }

            foreach (var beforeAfterMax in beforeAfterMaxArray)
            {
                if (cancel.IsCancellationRequested)
                {
                    observer.OnCompleted();
                    yield break;
                }

                var current = beforeAfterMax.Item1;
                var after = beforeAfterMax.Item2;
                var max = beforeAfterMax.Item3;

                yield return this.StartCoroutine(playBeatGaugeUpAnimation(current, after, max, isEvent, cancel));

                if (cancel.IsCancellationRequested)
                {
                    observer.OnCompleted();
                    yield break;
                }

                // The check depends only on the numbers, so even a no-progress segment that lands
                // exactly on max plays the level-up animation.
                if (after == max)
                {
                    yield return EtcHelper.PlayAnimatorAsObservable(LevelUp, true)
                        .StartAsCoroutine(cancel);
                }
            }

            if (cancel.IsCancellationRequested)
            {
                observer.OnCompleted();
                yield break;
            }
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>
        /// Event stages show raw "current/max". Other stages show a two-decimal percentage: 85 of
        /// 200 gives a ratio of 0.425 and "42.50%". The slider gets the ratio in both cases. With
        /// max 0, float division yields Infinity or NaN.
        /// </summary>
        void updateBeatGauge(long current, long max, bool isEvent)
        {
            if (isEvent)
            {
                this.BeatGaugeText.text = string.Format("{0}/{1}", current, max);
                this.BeatGauge.value = (float)current / (float)max;
            }
            else
            {
                var ratio = (float)current / (float)max;
                this.BeatGaugeText.text = string.Format("{0:0.00}%", ratio * 100f);
                this.BeatGauge.value = ratio;
            }
        }

        /// <summary>
        /// Always shown, even without progress. The popup is drawn with the pre-result values first
        /// so the animation starts from there. It then opens, plays the segments, holds for a
        /// two-second timer, closes and deactivates.
        /// </summary>
        IObservable<Unit> showBeatGaugeUpPopUp(UploadMissionResultResponse response, BeforeInfo before)
        {
            this.BeatGaugeUpPopUp.SetScale(2f, 0f, 1f);
            this.BeatGaugeUpPopUp.SetActive(true);

            this.updateBeatGauge(before.Stage.CurrentBeatGauge, before.Stage.MaxBeatGauge,
                before.Stage.Category == UserStageInfo.StageCategory.Event);

            var beforeAfterMaxArray = this.getBeatGaugeBeforeAfterMaxArray(response, before);
            var sequence = EtcHelper.ScaleToAsObservable(this.BeatGaugeUpPopUp, 1f, 1f, 0.3f)
                .SelectMany(_ =>
                    Observable.FromCoroutine<Unit>(
                        (observer, cancel) =>
                            executeBeatGaugeUpPopupSequence(observer, beforeAfterMaxArray, before, cancel)))
                .SelectMany(_ => Davinci.Unity.Alarm.timer(2f).AsUnitObservable());
            return EtcHelper.ScaleToAsObservable(sequence, this.BeatGaugeUpPopUp, 2f, 0f, 0.3f)
                .Do(_ => this.BeatGaugeUpPopUp.SetActive(false));
        }

        /// <summary>
        /// Defer builds the message only when subscribed, after the earlier popups. When a gift was
        /// reserved, the text depends on whether the currently selected stage's category matches
        /// the pre-result stage's category. A None state shows no dialog.
        /// </summary>
        IObservable<Unit> showStageLevelUpPopup(UploadMissionResultResponse response, BeforeInfo before)
        {
            return Observable.Defer(() =>
            {
                var message = string.Empty;
                if (response.IsResevedGift)
                {
                    message = UniqueComponent<gv>.Instance.StageSelector.SelectStage.Value.Selection.Category == before.Stage.Category
                        ? "\nレベルアップボーナスが付与されました"
                        : "\n達成度報酬をぎふとへ付与したよ";
                }

                switch ((StageState)response.StageProgressState)
                {
                    case StageState.None:
                        return Observable.ReturnUnit();

                    case StageState.LevelUp:
                        return EtcHelper.ConfirmAsObservable(UniqueComponent<MessageBox>.Instance, "び〜とレベルアップ",
                            "スタミナが全回復しました" + message);

                    case StageState.Unlock:
                        return EtcHelper.ConfirmAsObservable(UniqueComponent<MessageBox>.Instance, "び〜とレベルアップ",
                            "次のすて〜じが開放されました\nスタミナが全回復しました" + message);
                }

                return Observable.ReturnUnit();
            });
        }

        /// <summary>
        /// Shows the high-score window for a three-second timer when IsHiscore is set, then hides
        /// it and emits once. Otherwise it emits at once.
        /// </summary>
        IObservable<Unit> showHiscore()
        {
            if (this.IsHiscore)
            {
                this.HiscoreWindow.SetActive(true);
                SoundPlayer.playMenuSFX("Tap", loop: false).Play();

                return Observable.Create<Unit>(observer =>
                {
                    Davinci.Unity.Alarm.timer(3f)
                        .Subscribe(_ =>
                        {
                            this.HiscoreWindow.SetActive(false);

                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        }).AddTo(this);

                    return Disposable.Create(() => { });
                });
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Stores the bait count and high-score flag that later popups read, and draws the numbers.
        /// It also hands the response to the shared state that showReleaseMusicInfo and
        /// getBeatGaugeBeforeAfterMaxArray read afterwards, so it must run before them.
        /// </summary>
        void applyMissionResult(UploadMissionResultResponse response,
            GameModel.ResultData result)
        {
            GetBaitCount = response.GetBaitCount;

            this.drawResult(result, Davinci.Unity.Utils.UniqueComponent<GameModel>.Instance.Score.getTotalNoteCount(),
                response.ScoreRank);

            UniqueComponent<gv>.Instance.applyMissionResult(response);
            UniqueComponent<gv>.Instance.applyEventInfo(response);

            IsHiscore = response.IsHighscore;
        }

        /// <summary>
        /// The cat ids and counts come from two passes over the same unchanged CatCount, so the two
        /// arrays pair up by index. The score is cast from its stored type to int.
        /// </summary>
        IObservable<UploadMissionResultResponse> uploadMissionResult(GameModel.ResultData result, bool uploaded,
            bool luckychance)
        {
            return WebAPI.uploadMissionResult(
                 Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicId,
                 Davinci.Unity.Utils.UniqueComponent<gv>.Instance.StageSelector.SelectStage.Value.Selection.StageId,
                 (int)result.Score,
                 result.MaxCombo,
                 result.PerfectCount,
                 result.GreatCount,
                 result.GoodCount,
                 result.BadCount,
                 result.MissCount,
                 0,
                 (int)Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicDifficulity,
                 Davinci.Unity.Utils.UniqueComponent<GameModel>.Instance.Score.getTotalNoteCount(),
                 result.CatCount.Select(x => x.Key).ToArray(),
                 result.CatCount.Select(x => x.Value).ToArray(),
                 uploaded,
                 luckychance);
        }

        /// <summary>
        /// Before the tutorial ends, this emits false without any request, so the upload goes out
        /// with luckychance false. Otherwise it shows the loading overlay, asks the server for a
        /// lottery, fills the lucky-chance nodes from the returned CatIds, and defers to the ad
        /// confirmation.
        /// </summary>
        IObservable<bool> lotteryAndConfirmLuckyChanceAsync()
        {
            return Observable.Defer(() =>
            {
                if (UniqueComponent<gv>.Instance.IsTutorialEnd())
                {
                    UniqueComponent<NowLoading>.Instance.show();
                    return
                        WebAPI.lotteryLuckyChance(
                            Davinci.Unity.Utils.UniqueComponent<gv>.Instance.StageSelector.SelectStage.Value.Selection.StageId)
                            .SelectMany(x =>
                            {
                                UniqueComponent<NowLoading>.Instance.hide();
                                for (var i = 0; i < x.CatIds.Length; i++)
                                {
                                    this.LuckyChanceCats[i].initialize(Davinci.Unity.Utils.UniqueComponent<gv>.Instance.UserCats,
                                        x.CatIds[i], 0);
                                }

                                return this.showConfirmRewardAdsObservable(x.IsLottery);
                            });
                }

                return Observable.Return(false);
            });
        }

        void showResult()
        {
            this.Background.sprite = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.StageSelector.SelectStageBackground.Value;
            this.Retry.gameObject.SetActive(Davinci.Unity.Utils.UniqueComponent<gv>.Instance.IsTutorialEnd());
            // Built once and captured by every later step, so all popups and the upload use the
            // same result.
            var result = Davinci.Unity.Utils.UniqueComponent<GameModel>.Instance.createResultData();

            // Whether the rewarded ad was watched becomes the upload's luckychance flag.
            lotteryAndConfirmLuckyChanceAsync().SelectMany(
                    x =>
                    {
                        UniqueComponent<NowLoading>.Instance.show();
                        return this.uploadMissionResult(result, false, luckychance: x);
                    }).Select(response =>
                {
                    UniqueComponent<NowLoading>.Instance.hide();
                    // Built here, before applyMissionResult, so it holds the values from before
                    // this result was applied.
                    var before = new BeforeInfo
                    {
                        MaxDifficulty = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.UserPlayableMission
                            .Where(x => x.MissionId == Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicId)
                            .Max(x => x.Difficulty),
                        Mission = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.UserPlayableMission.First(x =>
                            x.MissionId == Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicId && x.Difficulty ==
                            (int)Davinci.Unity.Utils.UniqueComponent<gv>.Instance.CurrentMusicDifficulity),
                        Stage = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.StageSelector.SelectStage.Value.Selection
                    };
                    this.applyMissionResult(response, result);
                    this.ForceTutorialPhase1.startCheckTutorial();
                    this.ForceTutorialPhase2.startCheckTutorial();
                    // Carries the snapshot and response together through the popup chain. Each
                    // SelectMany below maps back to this pair and starts only after the previous
                    // popup emits.
                    return new { beforeInfo = before, response = response };
                })
                .SelectMany(x => this.showHiscore().Select(_ => x))
                .SelectMany(x => this.showNewGetCat(result, x.response).Select(_ => x))
                .SelectMany(x => this.showCatsWindow(result, x.response).Select(_ => x))
                .SelectMany(x => this.showGetBaitCount().Select(_ => x))
                .SelectMany(x => this.showBeatGaugeUpPopUp(x.response, x.beforeInfo).Select(_ => x))
                .SelectMany(x => this.showStageLevelUpPopup(x.response, x.beforeInfo).Select(_ => x))
                .SelectMany(x => this.showReleaseMusicInfo(x.beforeInfo.MaxDifficulty).Select(_ => x))
                .Do(_ =>
                {
                    // Menu buttons are enabled only after every popup has finished.
                    changeStateMenuButton(true);
                })
                .Subscribe(
                    x =>
                    {
                        // Back first turns the buttons off, then waits for the start-dash sale
                        // popup when it applies, and only then leaves for the main menu.
                        this.Back.onClickAndSoundPlayAsObservable("Button")
                            .Do(u =>
                            {
                                changeStateMenuButton(false);
                            })
                            .SelectMany(u => this.showStartDashSaleAsync())
                            .Subscribe(u => this.toMainMenu(true),
                                error => ErrorHelper.defaultTitleBackError(error, null)).AddTo(this);
                        this.Retry.onClickAndSoundPlayAsObservable("Button")
                            .Do(u =>
                            {
                                changeStateMenuButton(false);
                            })
                            .Subscribe(u => retry(true)).AddTo(this);
                    }, e =>
                    {
                        // An event-already-finished server error goes to the title-back error
                        // handler; every other error goes to the main-menu one.
                        var davinciException = e as DavinciException;
                        if (davinciException != null && davinciException.Code == ErrorCode.Event_Already_Finish)
                        {
                            ErrorHelper.defaultTitleBackError(e, null);
                        }
                        else
                        {
                            ErrorHelper.defaultMainMenuBackError(e, null);
                        }
                    }).AddTo(this);
        }

        void toMainMenu(bool isFade = true)
        {
            // The game model is told to suicide before the scene transition. isFade picks between
            // the fade and plain transition names.
            UniqueComponent<GameModel>.Instance.suicide();
            SceneCoordinator.Instance.toMain(isFade ? "Transitions/SMFadeTransition" : "Transitions/SMPlainTransition");
        }

        void toFoodShop(bool isFade = true)
        {
            UniqueComponent<GameModel>.Instance.suicide();
            SceneCoordinator.Instance.toMain(isFade ? "Transitions/SMFadeTransition" : "Transitions/SMPlainTransition");
            // Same as toMainMenu, but also sets the next main menu name to FoodShop.
            UniqueComponent<gv>.Instance.NextMainMenuName = "FoodShop";
        }

        void retry(bool isFade = true)
        {
            UniqueComponent<GameModel>.Instance.suicide();
            SceneCoordinator.Instance.toGame(isFade ? "Transitions/SMFadeTransition" : "Transitions/SMPlainTransition");
        }

        /// <summary>
        /// Fills the six nodes from pageBaseCount onward and resets slots past the end of the list.
        /// With 8 cats on page 2 (base 6), nodes 0 and 1 show cats 6 and 7, and nodes 2 to 5 are
        /// reset.
        /// </summary>
        void changeCatNodeStatus(IList<KeyValuePair<string, int>> catCount, int pageBaseCount)
        {
            for (var i = 0; i < Page_Cat_Max; i++)
            {
                if ((catCount.Count > pageBaseCount + i))
                {
                    this.Nodes[i]
                        .initialize(UniqueComponent<gv>.Instance.UserCats, catCount[pageBaseCount + i].Key, catCount[pageBaseCount + i].Value);
                    }
                else
                {
                    this.Nodes[i].reset();
                }
            }
        }

        void onPageChanged(IList<KeyValuePair<string, int>> result, int maxPageCount)
        {
            // Shows "page/max", for example "2/3".
            this.Pagination.text = string.Format("{0}/{1}", this.Pages, maxPageCount);
            this.changeCatNodeStatus(result, (this.Pages - 1) * Page_Cat_Max);
        }

        /// <summary>
        /// Opens only when cats were caught in play. Lucky-chance cats alone do not open this
        /// window, even though they are counted and listed when it does open.
        /// </summary>
        IObservable<Unit> showCatsWindow(GameModel.ResultData result, UploadMissionResultResponse response)
        {
            if (result.CatCount.Count() != 0)
            {
                SoundPlayer.playMenuSFX("Tap", loop: false).Play();
                Pages = 1;
                // This is ceiling division over the caught cats and the lucky cats added after them:
                // 13 cats with 6 per page gives 3 pages, and 12 gives 2.
                var getCatCount = result.CatCount.Count + response.LuckyChanceCat.Count(x => !result.CatCount.ContainsKey(x.Id));
                var maxPageCount = (getCatCount % Page_Cat_Max == 0)
                    ? getCatCount / Page_Cat_Max
                    : getCatCount / Page_Cat_Max + 1;

                if (maxPageCount <= 1)
                {
                    this.LeftButton.gameObject.SetActive(false);
                    this.RightButton.gameObject.SetActive(false);
                }
                else
                {
                    this.LeftButton.gameObject.SetActive(true);
                    this.RightButton.gameObject.SetActive(true);
                    // Pre-decrement then clamp, so pressing Left on page 1 gives 0 and then back
                    // to 1.
                    this.LeftButton.onClickAndSoundPlayAsObservable("Cursor")
                        .Subscribe(_ => { Pages = Mathf.Max(--Pages, 1); })
                        .AddTo(this);

                    this.RightButton.onClickAndSoundPlayAsObservable("Cursor")
                        .Subscribe(_ => { Pages = Mathf.Min(++Pages, maxPageCount); }).AddTo(this);
                }

                // Adds lucky-chance counts to caught cats with the same id. Caught A×2 with lucky
                // A×1 and B×3 gives A 3 here, and B 3 is appended below.
                var getCats =
                    result.CatCount.Select(cat =>
                    {
                        var luckyCat =
                            response.LuckyChanceCat.Where(x => x.Id == cat.Key).FirstOrDefault();
                        var id = luckyCat != null ? luckyCat.Id : cat.Key;
                        var val = luckyCat != null ? (cat.Value + luckyCat.Count) : cat.Value;
                        return new KeyValuePair<string, int>(id, val);
                    }).ToList();

                // 当選したねこのうち、まだ含まれていないもの
                var luckyChanceCats =
                    response.LuckyChanceCat.Where(x => getCats.Select(y => y.Key).Contains(x.Id) == false).Select(
                            luckyCat =>
                                new KeyValuePair<string, int>(luckyCat.Id,
                                    luckyCat.Count))
                        .ToList();

                getCats.AddRange(luckyChanceCats);

                // UniRx's ObserveEveryValueChanged also emits the starting value, so page 1 is
                // drawn without a click.
                this.ObserveEveryValueChanged(x => x.Pages).Subscribe(
                    _ =>
                    {
                        this.onPageChanged(getCats, maxPageCount);
                    }).AddTo(this);

                this.Nodes.ForEach(node => node.setLockIcon(false));

                this.GetCatsWindow.SetActive(true);
                this.GetCatsWindow.SetScale(2f, 0f, 1f);
                // The window stays open for two seconds after it finishes opening, then scales out
                // and deactivates.
                var showing = EtcHelper.ScaleToAsObservable(this.GetCatsWindow, 1f, 1f, 0.3f)
                    .Delay(TimeSpan.FromSeconds(2));
                return EtcHelper.ScaleToAsObservable(showing, this.GetCatsWindow, 2f, 0f, 0.3f)
                    .Do(_ => this.GetCatsWindow.SetActive(false))
                    .AsUnitObservable();
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Rarity 16 or higher, or an id in the released special list, gives SpecialRare. Rarity 13
        /// to 15 gives Rare, and anything lower gives Normal. For example, rarity 14 gives Rare.
        /// </summary>
        GameResult.NewCatAnimationType getNewCatAnimationType(CatInfo info)
        {
            if (info.Rare >= 16 || Davinci.Unity.Utils.UniqueComponent<gv>.Instance.ReleasedSpecialCatIds.Contains(info.Id))
            {
                return NewCatAnimationType.SpecialRare;
            }

            return info.Rare >= 13 ? NewCatAnimationType.Rare : NewCatAnimationType.Normal;
        }

        /// <summary>
        /// Loads the cat's info, picks the animation slot for its rarity, sets that slot's image to
        /// the cat sprite, and emits when the animation finishes.
        /// </summary>
        IObservable<Unit> showNewCatAnimationAsync(string catId)
        {
            return CatInfoLoader.load(catId)
                .Select(x => new { x, AnimationInfo = this.NewCatAnimations[(int)this.getNewCatAnimationType(x)] })
                .SelectMany(x =>
                {
                    x.AnimationInfo.NewCatImage.sprite = x.x.Cat;
                    return EtcHelper.PlayAnimationAsObservable(x.AnimationInfo.Animation, true);
                }).AsUnitObservable();
        }

        /// <summary>
        /// New cats are the union of caught and lucky ids minus the keys in the pre-play snapshot,
        /// sorted by id. For example, caught A and B with lucky C, when the snapshot has A, plays B
        /// then C. Concat runs the animations one after another, and ToArray waits for all of them
        /// before emitting once.
        /// </summary>
        IObservable<Unit> showNewGetCat(GameModel.ResultData result, UploadMissionResultResponse response)
        {
            var luckyChanceCatId = response.LuckyChanceCat.Select(x => x.Id).ToArray();
            var id =
                result.CatCount.Select(x => x.Key).ToArray()
                    .Union(luckyChanceCatId);
            var show =
                id.Except(UserCats.Select(x => x.Key)
                    .ToArray()).OrderBy(x => x)
                    .ToList();

            if (show.Count > 0)
            {
                SoundPlayer.playMenuSFX("Tap", loop: false).Play();
                var catIds = show.Select(x => this.showNewCatAnimationAsync(x));
                return catIds.Concat().ToArray().AsUnitObservable();
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Shown only after the tutorial has ended and while the start-dash sale campaign is
        /// active. Take(1) accepts only the first press of either button. Buy waits for the
        /// purchase callback, Close moves on at once, and both then close the popup.
        /// </summary>
        IObservable<Unit> showStartDashSaleAsync()
        {
            if (UniqueComponent<gv>.Instance.IsTutorialEnd() &&
                UniqueComponent<gv>.Instance.CampaignInfos.ContainsKey(CampaignInfo.CampaignType.Start_Dash_Sale))
            {
                // スタートダッシュセール画面を開く
                this.StartDashSalePopup.SetActive(true);
                this.StartDashSalePopup.SetScale(2f, 0, 1);

                var purchase = EtcHelper.ScaleToAsObservable(this.StartDashSalePopup, 1, 1, 0.3f)
                    // ボタン２つのどちらかだけ
                    .SelectMany(_ => Observable.Merge(
                            this.StartDashSaleBuyButton.onClickAndSoundPlayAsObservable("Button").Select(u => true),
                            this.StartDashSaleCloseButton.onClickAndSoundPlayAsObservable("Cancel").Select(u => false))
                        .Take(1)
                        // はい／いいえの分岐
                        .SelectMany(yes =>
                        {
                            if (yes)
                            {
                                return Observable.Create<Unit>(observer =>
                                {
                                    UniqueComponent<UnityIAP>.Instance.buyProductId("com.ccs.zalriro.500_release",
                                        () =>
                                        {
                                            observer.OnNext(Unit.Default);
                                            observer.OnCompleted();
                                        });

                                    return Disposable.Create(() => { });
                                });
                            }
                            else
                            {
                                return Observable.ReturnUnit();
                            }
                        }));

                return EtcHelper.ScaleToAsObservable(purchase, this.StartDashSalePopup, 2f, 0f, 0.3f)
                    .Do(_ =>
                    {
                        this.StartDashSalePopup.SetActive(false);
                    });
            }

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Zero-based index to one-based page of six. Indices 0 to 5 give page 1, and index 6 gives
        /// page 2.
        /// </summary>
        int getDictionaryPage(int arrayIndex)
        {
            return (arrayIndex / 6) + 1;
        }

        /// <summary>
        /// Looks up the six dictionary ids from pageBaseCount and plays the open effect on the node
        /// whose id matches newCatId. pageBaseCount + 5 must be a valid index into the dictionary
        /// ids.
        /// </summary>
        void showCatNodeDictionaryAnimation(int pageBaseCount, string newCatId)
        {
            var nodeIds = UniqueComponent<gv>.Instance.getDictionaryCatIds();
            for (int i = 0; i < Page_Cat_Max; i++)
            {
                if (newCatId == nodeIds[pageBaseCount + i])
                {
                    this.Nodes[i].setCatInfo(newCatId);
                    this.Nodes[i].openDictionary();
                    this.GetNewCatEffect.transform.position = this.Nodes[i].transform.position;
                    this.GetNewCatEffect.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Unlike changeCatNodeStatus, this initializes nodes against the pre-play snapshot, so
        /// cats first got in this play still appear as before.
        /// </summary>
        void initDictionary(int pageBaseCount)
        {
            var nodeIds = Davinci.Unity.Utils.UniqueComponent<gv>.Instance.getDictionaryCatIds();
            for (int i = 0; i < Page_Cat_Max; i++)
            {
                this.Nodes[i].initialize(this.UserCats, nodeIds[pageBaseCount + i], 0);
            }
        }

        void Start()
        {
            // A separate dictionary filled entry by entry, so later changes to the source
            // collection do not change this snapshot.
            this.UserCats = new Dictionary<string, int>();

            foreach (var userCat in Davinci.Unity.Utils.UniqueComponent<gv>.Instance.UserCats)
            {
                this.UserCats.Add(userCat.Key, userCat.Value);
            }

            // Modes not listed here do nothing, and the screen stays idle.
            switch (Davinci.Unity.Utils.UniqueComponent<GameModel>.Instance.NextMode)
            {
                case GameModel.TransitionMode.Result:
                    this.showResult();
                    break;

                case GameModel.TransitionMode.Retry:
                    this.retry(false);
                    break;

                case GameModel.TransitionMode.Main_Menu:
                    toMainMenu(false);
                    break;

                case GameModel.TransitionMode.Food_Shop:
                    toFoodShop(false);
                    break;
            }

            // Buttons start disabled. The result chain enables them once its popups finish.
            changeStateMenuButton(false);
        }
    }
}
