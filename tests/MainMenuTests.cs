/*
 * Checks the main menu scene against login data: the stage viewer and its arrows, beat level and
 * gauge text, event countdown, menu buttons, gift and event banners, news with its unread badge,
 * the ticket, and the popups shown on opening. menu builds a started TestGame with the player
 * named tB, applies the test's edit to the login section and loads MainMenu, so every test starts
 * on a freshly loaded menu. stage swaps the login's stages for one built from its arguments. click
 * asserts that a tap played exactly one clip and waits for it to end.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalriro.Tests.TestGame;

namespace Zalriro.Tests
{
	public class MainMenuTests
	{
		// A logged-in game on the main menu; edit changes the login section.
		private static TestGame menu(Action<JObject> edit = null, Action beforeStart = null)
		{
			var game = new TestGame(state =>
			{
				login(state)["MyData"]["Name"] = "tB";
				edit?.Invoke(login(state));
			});
			// Runs after the TestGame exists but before start, so values it writes, such as
			// PlayerPrefs read marks, are in place when the game starts.
			beforeStart?.Invoke();
			game.start();
			load("MainMenu");
			return game;
		}

		// The login's only stage.
		private static Action<JObject> stage(int category, int level, long gauge = 0, long max = 100, double limitSeconds = 0) => l =>
			l["StageInfo"] = JArray.FromObject(new[] { new { StageId = "ST001_101", Category = category, BeatLevel = level, CurrentBeatGauge = gauge, MaxBeatGauge = max,
				RareCatId = "CT0010009", EncounterableCatIds = new[] { "CT0010001", "CT0010004" }, LimitTime = DateTime.Now.AddSeconds(limitSeconds) } });

		/// <summary>
		/// Reads only non-public instance fields of the MainMenu in the scene; an unknown name
		/// makes GetField return null and GetValue throw.
		/// </summary>
		private static T field<T>(string name) =>
			(T)typeof(MainMenu).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MainMenu>());

		/// <summary>
		/// GameObject.Find returns only active objects, so this is false both for an inactive
		/// object and for one that does not exist.
		/// </summary>
		private static bool active(string name) => GameObject.Find(name) != null;

		// Clicks the button, checks the one clip it played, lets the clip end.
		private static void click(string name, string clip = "Button")
		{
			// Clearing first makes Single fail if the tap played no clip or more than one.
			SoundManager.PlayedClips.Clear();
			Assert.True(tap(name), name);
			Assert.Equal((clip, "Menu"), SoundManager.PlayedClips.Single());
			// Without this wait the next click could find the clip still playing and record none,
			// as buttonSoundPlaysInMenuOncePerPlayingClip shows.
			EngineHost.run(31);
		}

		[Fact]
		public void stageViewStartsOnNewestNormalStageAndMoves()
		{
			// The default login holds three stages; the menu opens on the middle one, the right
			// arrow reaches the event stage with its countdown, and two left taps reach the first.
			using var game = menu();
			Assert.Equal("にぎやか商店街", text("StageName"));
			Assert.Equal("び〜とレベル 1", text("BeatLevel"));
			Assert.Equal("0.00%", text("BeatGaugeText"));
			Assert.False(active("LimitTimeParent"));
			Assert.Equal(new[] { "CT0010004", "CT0010005", "CT0010006" }, field<DictionaryCatNode[]>("EncounterableCats").Select(x => x.CatId));
			Assert.Equal("CT0010008", field<DictionaryCatNode>("RareCat").CatId);
			Assert.Equal("ST001_002_Background", field<Image>("Background").sprite.name);

			click("RightButton", "Cursor");
			Assert.Equal("おまつり会場", text("StageName"));
			Assert.True(active("LimitTimeParent"));
			Assert.StartsWith("のこり\n", text("LimitTimeText"));
			Assert.Equal("ST001_101_Background", field<Image>("Background").sprite.name);

			click("LeftButton", "Cursor");
			click("LeftButton", "Cursor");
			Assert.Equal("はじまりの公園", text("StageName"));
			Assert.Equal("び〜とレベル 3", text("BeatLevel"));
			Assert.Equal("12.34%", text("BeatGaugeText"));
		}

		[Fact]
		public void stageSelectionIsClampedAtBothEnds()
		{
			// Arrows clamp rather than wrap: a second right tap stays on the event stage and a
			// further left tap stays on the first.
			using var game = menu();
			tap("RightButton");
			tap("RightButton");
			Assert.Equal("おまつり会場", text("StageName"));
			tap("LeftButton");
			Assert.Equal("にぎやか商店街", text("StageName"));
			tap("LeftButton");
			tap("LeftButton");
			Assert.Equal("はじまりの公園", text("StageName"));
			tap("RightButton");
			Assert.Equal("にぎやか商店街", text("StageName"));
		}

		[Fact]
		public void missingCatsShowSecretSlots()
		{
			// stage(0, 1) lists two encounterable cats, and the menu fills its third slot as a
			// secret one.
			using var game = menu(stage(0, 1));
			Assert.Equal(new[] { false, false, true }, field<DictionaryCatNode[]>("EncounterableCats").Select(x => x.IsSecret));
		}

		[Theory]
		[InlineData(0, 8, "8")]
		[InlineData(0, 9, "MAX")]
		[InlineData(0, 12, "MAX")]
		[InlineData(1, 9, "9")]
		public void beatLevelShowsMaxFromNineExceptEvents(int category, int level, string expected)
		{
			// Normal stages (category 0) show MAX from level 9 up, so 8 shows 8 while 9 and 12
			// show MAX; an event stage (category 1) at 9 still shows 9.
			using var game = menu(stage(category, level, limitSeconds: 3600));
			Assert.Equal("び〜とレベル " + expected, text("BeatLevel"));
		}

		[Theory]
		[InlineData(123456, 1000000, "12.34%")]
		[InlineData(99999, 100000, "99.99%")]
		[InlineData(5, 5, "100.00%")]
		public void gaugeTextIsTruncatedToTwoDecimals(long gauge, long max, string expected)
		{
			// The ratio is cut, not rounded, to two decimals: 123456/1000000 is 12.3456% and shows
			// 12.34%, 99999/100000 is 99.999% and shows 99.99% rather than 100.00%, and 5/5 shows
			// 100.00%.
			using var game = menu(stage(0, 1, gauge, max));
			Assert.Equal(expected, text("BeatGaugeText"));
		}

		[Theory]
		[InlineData(2 * 3600 + 30 * 60 + 30, "のこり\n02:30:")]
		[InlineData(3 * 86400 + 12 * 3600, "のこり\n3日")]
		[InlineData(-3600, "のこり\n00:00:00")]
		public void countdownShowsTimeUnderADayElseDays(double seconds, string expected)
		{
			// Under a day the time reads hh:mm:ss, so 2h30m30s starts 02:30: with the seconds left
			// open for the frame that passes; 3.5 days shows only the whole 3 days; a limit
			// already past shows 00:00:00.
			using var game = menu(stage(1, 1, limitSeconds: seconds));
			EngineHost.step();
			Assert.StartsWith(expected, text("LimitTimeText"));
		}

		[Fact]
		public void buttonsPlayTheirSoundAndOpenTheirMenu()
		{
			using var game = menu();
			// Each of these buttons plays the default Button clip and opens the menu of the paired
			// name.
			foreach (var (button, name) in new[] { ("DictionaryButton", "Dictionary"), ("MusicSelectButton", "MusicSelect"), ("OptionsButton", "Options"),
				("GiftButton", "Gift"), ("EventBannerButton", "Event"), ("NewsButton", "News") })
			{
				click(button);
				Assert.Equal(name, MenuController.Instance.ActiveMenuName);
			}
			// The shop button activates the ShopSelect object instead of opening a menu.
			click("ShopSelectButton");
			Assert.True(active("ShopSelect"));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void giftButtonShowsOnlyWhileGiftsExist(bool hasGifts)
		{
			// The default login has gifts; an empty Gift array hides the button.
			using var game = menu(l => { if (!hasGifts) l["Gift"] = new JArray(); });
			Assert.Equal(hasGifts, active("GiftButton"));
		}

		[Theory]
		[InlineData(-2, 2, 4, false, "Banner0")]
		[InlineData(-2, 2, 4, true, "Banner2")]
		[InlineData(-4, -2, 2, false, "Banner1")]
		[InlineData(1, 2, 4, false, null)]
		[InlineData(-4, -3, -2, false, null)]
		public void eventBannerFollowsEventDatesAndCampaign(int start, int end, int viewEnd, bool campaign, string banner)
		{
			var now = DateTime.Now;
			using var game = menu(l =>
			{
				var e = l["EventInfo"][0];
				e["ViewStartDate"] = now.AddHours(-5);
				e["StartDate"] = now.AddHours(start);
				e["EndDate"] = now.AddHours(end);
				e["ViewEndDate"] = now.AddHours(viewEnd);
				l["CampaignInfo"] = campaign ? l["CampaignInfo"] : new JArray();
			});
			Assert.Equal(banner != null, active("EventBannerButton"));
			if (banner != null)
			{
				Assert.Equal(banner, field<Image>("EventBanner").sprite.name);
			}
		}

		[Fact]
		public void newsShowsRowsAndTappingMarksRead()
		{
			using var game = menu();
			// The default news has two unread rows.
			Assert.Equal("2", text("NotReadNewsBadgeCountText"));
			click("NewsButton");
			Assert.Equal("News", MenuController.Instance.ActiveMenuName);
			var row = MenuController.Instance.NewsList.transform.Find("NW002").gameObject;
			Assert.Equal(new[] { "イベント", "イベント開催中", "2020年1月5日" },
				new[] { "NewsTypeText", "TitleText", "DateText" }.Select(x => row.transform.Find(x).GetComponent<Text>().text));
			Assert.Equal("運営情報", MenuController.Instance.NewsList.transform.Find("NW001").Find("NewsTypeText").GetComponent<Text>().text);

			// The row's new icon stays on while its detail dialog is open; OK then turns it off,
			// drops the badge to 1 and writes the read mark under the news id.
			Assert.True(row.transform.Find("Self").GetComponent<Button>().click());
			EngineHost.step();
			Assert.Equal(("イベント開催中", "イベントすて〜じが開放されました。"), (Dialog.TitleText, Dialog.MessageText));
			Assert.True(row.transform.Find("NewIcon").gameObject.activeSelf);
			tap("OkButton");
			Assert.False(row.transform.Find("NewIcon").gameObject.activeSelf);
			Assert.Equal("1", text("NotReadNewsBadgeCountText"));
			Assert.True(PlayerPrefs.HasKey("Already_Read_News_Id_NW002"));
		}

		[Theory]
		[InlineData(100, 0, "99+")]
		[InlineData(100, 1, "99")]
		[InlineData(2, 2, null)]
		public void newsBadgeCountsUnreadKeptInPlayerPrefs(int count, int read, string badge)
		{
			// Builds count rows with ids N0 upward and marks the first read of them before start:
			// 100 unread shows 99+, 99 unread shows 99, and 0 unread hides the badge.
			using var game = menu(l => l["News"] = JArray.FromObject(Enumerable.Range(0, count).Select(i =>
				new { Id = "N" + i, Type = 0, Title = "t", Detail = "d", StartDate = new DateTime(2020, 1, 1) })),
				() => Enumerable.Range(0, read).ToList().ForEach(i => PlayerPrefs.SetString("Already_Read_News_Id_N" + i, "")));
			Assert.Equal(badge != null, active("NotReadNewsBadgeCountParent"));
			if (badge != null)
			{
				Assert.Equal(badge, text("NotReadNewsBadgeCountText"));
			}
		}

		[Fact]
		public void ticketShowsOnEveryThirdVisitAndStartsOfferWall()
		{
			using var game = menu();
			// Six visits, counting the first; the ticket shows on two of them, three visits apart,
			// and each tap opens the offer wall with the MainMenu placement.
			var shown = Enumerable.Range(0, 6).Where(i =>
			{
				// Reloading MainMenu counts as a new visit.
				if (i > 0) load("MainMenu");
				if (!active("PickUpTikect")) return false;
				click("PickUpTikect");
				return true;
			}).ToList();
			Assert.Equal(3, shown[1] - shown[0]);
			Assert.Equal(new[] { "MainMenu", "MainMenu" }, Tapjoy.OfferWall.ShownPlacements);
		}

		[Fact]
		public void openingPopupsShowRankingInvitePromotionAndReview()
		{
			// With all four set, the ranking dialog comes first while the invite reward menu is
			// already open, then the promotion notice, then the review dialog with Yes and No.
			using var game = menu(l =>
			{
				l["RankingEventResult"]["Rank"] = 0;
				l["InviteRewardInfo"] = new JArray(new JObject());
				l["IsShowReviewPopup"] = true;
				l["CommercialEvent"] = promotion();
			});
			Assert.Equal(("イベントランキング報酬", "第1位にランクインしました。"), (Dialog.TitleText, Dialog.MessageText));
			Assert.Equal("InviteReward", MenuController.Instance.ActiveMenuName);
			tap("OkButton");
			Assert.Equal(("お知らせ", "セール中"), (Dialog.TitleText, Dialog.MessageText));
			tap("OkButton");
			Assert.Equal("レビューキャンペーン", Dialog.TitleText);
			Assert.True(active("YesButton"));
		}

		[Theory]
		[InlineData(-1, null)]
		[InlineData(4, "第5位にランクインしました。")]
		public void rankingResultShownOnlyWhenRanked(int rank, string message)
		{
			// Rank is zero-based: 0 shows first place and 4 fifth place, while -1 opens no dialog.
			using var game = menu(l => l["RankingEventResult"]["Rank"] = rank);
			Assert.Equal(message != null, Dialog.IsOpen);
			if (message != null)
			{
				Assert.Equal(message, Dialog.MessageText);
			}
		}

		[Theory]
		[InlineData(0, true)]
		[InlineData(1, false)]
		public void inviteRewardAndPromotionOpenOnceAfterTutorial(int tutorialStep, bool opens)
		{
			// Both open only with TutorialStep 0, and a second load of MainMenu shows neither
			// again.
			using var game = menu(l => { l["InviteRewardInfo"] = new JArray(new JObject()); l["TutorialStep"] = tutorialStep; l["CommercialEvent"] = promotion(); });
			Assert.Equal(opens ? "InviteReward" : null, MenuController.Instance.ActiveMenuName);
			Assert.Equal(opens, Dialog.IsOpen && Dialog.TitleText == "お知らせ");
			tap("OkButton");
			load("MainMenu");
			Assert.Null(MenuController.Instance.ActiveMenuName);
			Assert.False(Dialog.IsOpen && Dialog.TitleText == "お知らせ");
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void reviewCampaignSendsIntentionAndAppliesGifts(bool yes)
		{
			using var game = menu(l => l["IsShowReviewPopup"] = true);
			Assert.Equal("レビューキャンペーン", Dialog.TitleText);
			tap(yes ? "YesButton" : "NoButton");
			// Yes and No both lead to the two review gifts being applied; only Yes opens the
			// review URL and shows the thank-you dialog.
			Assert.True(EngineHost.runUntil(() => gv.Instance.UserGiftList.Count == 2), "review gifts not applied");
			EngineHost.step();
			Assert.Equal(yes ? new[] { GameConfig.Review_Url } : new string[0], Application.OpenedUrls);
			Assert.Equal(yes, Dialog.IsOpen);
			if (yes)
			{
				Assert.Equal("レビューを書いてくれたお礼を送ったよ\nギフトをチェックしてね", Dialog.MessageText);
			}
		}
	}
}
