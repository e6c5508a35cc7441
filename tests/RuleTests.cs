/*
 * Checks game rules mostly through gv.Instance: the stamina check before a song, which state each
 * response-apply method changes, event windows and rewards, commercial key visibility, per-event
 * PlayerPrefs flags, the URL scheme, stamina recovery, the translator table and a few small
 * components. applyUpdatesExactlyItsState takes a snapshot of state as strings through parts, runs
 * one entry of applies, and expects exactly the listed parts to change. eventGame builds three
 * events with mixed reward lists, and spriteNumber wires a three-slot SpriteNumber whose slots
 * shown reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalriro.Network;

namespace Zalriro.Tests
{
	public class RuleTests
	{
		static JObject my(JObject s) => (JObject)TestGame.login(s)["MyData"];

		// MS001 Normal needs 8 stamina.
		static TestGame shortOfStamina(int limited, int food, int stamina = 3) => new TestGame(s =>
		{
			// The default of 3 is below the 8 needed, so a dialog opens unless the test passes 8
			// or more.
			my(s)["Stamina"] = stamina;
			my(s)["CatFood"] = food;
			TestGame.login(s)["LimitedCatFood"]["Count"] = limited;
		}).start();

		[Fact]
		public void startMusicOffersLimitedFoodWhenStaminaIsShort()
		{
			using var game = shortOfStamina(2, 12345);
			MessageBox.Selected? recover = null;
			gv.Instance.requestStartMusic("MS001", MusicScore.Difficulity.Normal, x => recover = x, _ => Assert.Fail("buy"), () => Assert.Fail("play"));
			Assert.Equal("スタミナ不足", TestGame.Dialog.TitleText);
			// Limited food is offered before normal food, and the count shown is what remains
			// after one is used: 2 becomes 1.
			Assert.Contains("限定きゃっとふ〜どが\n<color=yellow>1</color>こ", TestGame.Dialog.MessageText);
			Assert.True(TestGame.tap("YesButton"));
			// Yes reaches the recover callback, and CurrentMusicId is set to the requested song.
			Assert.Equal(MessageBox.Selected.Yes, recover);
			Assert.Equal("MS001", gv.Instance.CurrentMusicId);
		}

		[Theory]
		[InlineData(0, 1, 3, "recover", "きゃっとふ〜どが\n<color=yellow>0</color>こ")]
		[InlineData(0, 0, 3, "buy", "購入する？")]
		[InlineData(2, 0, 3, "recover", "限定きゃっとふ〜どが\n<color=yellow>1</color>こ")]
		[InlineData(2, 5, 8, "play", "")]
		public void startMusicBranches(int limited, int food, int stamina, string branch, string message)
		{
			using var game = shortOfStamina(limited, food, stamina);
			var taken = "";
			// Each callback records its branch; recover and buy are recorded even though the
			// dialog is answered with No.
			gv.Instance.requestStartMusic("MS001", MusicScore.Difficulity.Normal, _ => taken = "recover", _ => taken = "buy", () => taken = "play");
			// Food 1 shows 0 left, limited 2 shows 1 left, no food of either kind offers a
			// purchase, and 8 stamina plays at once with no dialog.
			var shown = TestGame.Dialog.IsOpen ? TestGame.Dialog.MessageText : "";
			// In the play case no dialog is open and this tap misses.
			TestGame.tap("NoButton");
			Assert.Equal(branch, taken);
			Assert.Contains(message, shown);
		}

		/// <summary>
		/// Gifts 7 and 8 fall on days 1 and 2 of one month; the expected Gifts=8,7 means the stored
		/// list puts the later one first.
		/// </summary>
		static T gift<T>(long id, int day) where T : GiftParamBase, new() =>
			new T { Id = id, Name = "g" + id, GetDate = new DateTime(2020, 2, day) };

		static T[] gifts<T>() where T : GiftParamBase, new() => new[] { gift<T>(7, 1), gift<T>(8, 2) };

		static readonly UserBaitParam[] baits = { new UserBaitParam { Type = 3, Count = 9 } };
		static readonly UserCatParam[] cats = { new UserCatParam { Id = "CT0010050", Count = 4 } };
		static readonly DateTime recovered = new DateTime(2021, 3, 4, 5, 6, 7);

		// What each apply method is given, and the state parts it must change (all others stay).
		static readonly Dictionary<string, (Action<gv> apply, string changed)> applies = new Dictionary<string, (Action<gv>, string)>
		{
			// Each entry pairs a call with part=value pairs joined by | in the formats of parts;
			// bait Type 3 shows as Purchase:9, campaign Type 1 as Start_Dash_Sale, and reset
			// empties only cats and baits.
			["buyBait"] = (g => g.buyBait(new BuyBaitResponse { UserBaites = baits, CatFood = 40 }), "Baits=Purchase:9|Food=40"),
			["challengeMission"] = (g => g.challengeMission(new ChallengeMissionResponse { MyData = new ChallengeMissionResponse.MyDataParam { Stamina = 1, LastRecoverTime = recovered }, UserBaites = baits }),
				"Stamina=1@2021-03-04T05:06:07|Baits=Purchase:9"),
			["applyMissionResult"] = (g => g.applyMissionResult(new UploadMissionResultResponse
			{
				MyData = new UploadMissionResultResponse.MyDataParam { Stamina = 2, LastRecoverTime = recovered },
				TutorialStep = (int)TutorialExecuter.Type.Main_Complete, IsShowReviewPopup = true, UserCats = cats, UserBaites = baits,
				PlayableMission = new[] { new UploadMissionResultResponse.PlayableMissionParam { MissionId = "MS002", Difficulty = 1, NeedStamina = 4 } },
				Gift = gifts<UploadMissionResultResponse.GiftParam>(),
				StageInfo = new[] { new UploadMissionResultResponse.StageInfoParam { StageId = "ST002_001", EncounterableCatIds = new string[0] } },
				CampaignInfo = new[] { new UploadMissionResultResponse.CampaignInfoParam { Type = 1 } },
			}), "Stamina=2@2021-03-04T05:06:07|Progress=Main_Complete/True|Cats=CT0010050:4|Baits=Purchase:9|Missions=MS002/1/4|Gifts=8,7|Stages=ST002_001|Campaigns=Start_Dash_Sale"),
			["applyReceiveGift"] = (g => g.applyReceiveGift(new ReceiveGiftResponse
			{
				UserCats = cats, Gift = gifts<ReceiveGiftResponse.GiftParam>(), UserBaits = baits, CatFood = 41,
				LimitedCatFood = new ReceiveGiftResponse.LimitedCatFoodParam { EventId = "EV001", Count = 6 },
			}), "Cats=CT0010050:4|Gifts=8,7|Baits=Purchase:9|Food=41|Limited=6"),
			["applyInputCode"] = (g => g.applyInputCode(new CompleteRewardCodeResponse { Gift = gifts<CompleteRewardCodeResponse.GiftParam>() }), "Gifts=8,7"),
			["receiveReviewReward"] = (g => g.receiveReviewReward(new SendReviewIntentionResponse { Gift = gifts<SendReviewIntentionResponse.GiftParam>() }), "Gifts=8,7"),
			["drawGacha"] = (g => g.drawGacha(new DrawGachaResponse { Gift = gifts<DrawGachaResponse.GiftParam>() }), "Gifts=8,7"),
			["recoverStamina"] = (g => g.recoverStamina(new RecoverStaminaResponse
			{
				MyData = new RecoverStaminaResponse.MyDataParam { Stamina = 30, LastRecoverTime = recovered, CatFood = 42 },
				LimitedCatFood = new RecoverStaminaResponse.LimitedCatFoodParam { EventId = "EV001", Count = 1 },
			}), "Stamina=30@2021-03-04T05:06:07|Food=42|Limited=1"),
			["buyItemResult"] = (g => g.buyItemResult(new BuyItemResponse { CatFood = 43, UserBaites = baits }), "Food=43|Baits=Purchase:9"),
			["editUserName"] = (g => g.editUserName(new EditUserNameResponse { ReplacedName = "たま" }), "Name=たま"),
			["reset"] = (g => g.reset(), "Cats=|Baits="),
		};

		/// <summary>
		/// Turns state into strings so whole snapshots compare with one Assert.Equal; cats, baits
		/// and campaigns are sorted by key so their stored order does not matter, while missions,
		/// gifts and stages keep list order, which the test then checks.
		/// </summary>
		static Dictionary<string, string> parts(gv g) => new Dictionary<string, string>
		{
			["Stamina"] = $"{g.My.Stamina}@{g.My.LastRecoverTime:s}",
			["Food"] = g.My.UserCatFood.ToString(),
			["Limited"] = g.LimitedCatFoodInfo.Count.ToString(),
			["Name"] = g.My.Name,
			["Progress"] = $"{g.My.TutorialProgress}/{g.My.IsShowReviewPopup}",
			["Cats"] = string.Join(",", g.UserCats.OrderBy(x => x.Key).Select(x => x.Key + ":" + x.Value)),
			["Baits"] = string.Join(",", g.UserBaites.OrderBy(x => x.Key).Select(x => x.Key + ":" + x.Value)),
			["Missions"] = string.Join(",", g.UserPlayableMission.Select(x => $"{x.MissionId}/{x.Difficulty}/{x.NeedStamina}")),
			["Gifts"] = string.Join(",", g.UserGiftList.Select(x => x.Id)),
			["Stages"] = string.Join(",", g.ReleasedStages.Select(x => x.StageId)),
			["Campaigns"] = string.Join(",", g.CampaignInfos.Select(x => x.Key).OrderBy(x => x)),
		};

		[Theory]
		[InlineData("buyBait")]
		[InlineData("challengeMission")]
		[InlineData("applyMissionResult")]
		[InlineData("applyReceiveGift")]
		[InlineData("applyInputCode")]
		[InlineData("receiveReviewReward")]
		[InlineData("drawGacha")]
		[InlineData("recoverStamina")]
		[InlineData("buyItemResult")]
		[InlineData("editUserName")]
		[InlineData("reset")]
		public void applyUpdatesExactlyItsState(string method)
		{
			using var game = new TestGame().start();
			var before = parts(gv.Instance);
			applies[method].apply(gv.Instance);
			// Starts from the snapshot and overwrites only the listed parts, so any other part
			// that changed fails the comparison.
			var expected = new Dictionary<string, string>(before);
			// Each pair splits on '=' into part name and value, e.g. Stamina=1@2021-03-04T05:06:07
			// replaces the Stamina part.
			foreach (var part in applies[method].changed.Split('|'))
				expected[part.Split('=')[0]] = part.Split('=')[1];
			Assert.Equal(expected, parts(gv.Instance));
		}

		/// <summary>
		/// StartDate and ViewStartDate take the same value, so viewing opens when the event starts.
		/// </summary>
		static JObject evt(string id, string viewStart, string end, string viewEnd) => JObject.FromObject(new
		{
			EventId = id, Type = 0, EventMissionIds = "MS001", StartDate = viewStart, EndDate = end, ViewStartDate = viewStart, ViewEndDate = viewEnd,
		});

		/// <summary>
		/// OTHER is filed under EV000 and so drops out of EV001's list; kind names the field that
		/// holds value, FromRank or BeatLevel.
		/// </summary>
		static JObject reward(string item, string kind, int value) => new JObject
		{
			["EventId"] = item == "OTHER" ? "EV000" : "EV001", ["ItemId"] = item, ["Type"] = 0, ["Name"] = item, ["Count"] = 1, [kind] = value,
		};

		static TestGame eventGame() => new TestGame(s =>
		{
			var l = TestGame.login(s);
			l["EventInfo"] = new JArray(evt("EV000", "2019-01-01T00:00:00", "2019-01-05T00:00:00", "2019-01-07T00:00:00"),
				evt("EV001", "2020-01-01T00:00:00", "2020-01-10T00:00:00", "2020-01-12T00:00:00"),
				evt("EV002", "2020-01-01T00:00:00", "2020-01-10T00:00:00", "2099-01-12T00:00:00"));
			l["RankingEventRewardInfo"] = new JArray(reward("R11", "FromRank", 11), reward("R1", "FromRank", 1), reward("OTHER", "FromRank", 2));
			l["EventAchievementRewardInfo"] = new JArray(reward("A3", "BeatLevel", 3));
			l["LastEventAchievementRewardInfo"] = new JArray(reward("L3", "BeatLevel", 3), reward("L1", "BeatLevel", 1));
		}).start();

		[Fact]
		public void eventHeldRewardsAndUserInfo()
		{
			using var game = eventGame();
			var g = gv.Instance;
			// This Now lies inside both EV001 and EV002, and EV001 is the one returned.
			g.Now = new DateTime(2020, 1, 5);
			Assert.Equal("EV001", g.getEventBeingHeld().EventId);
			// Scores: R1 1, L1 3, A3 6, L3 7, R11 11.
			Assert.Equal(new[] { "R1", "L1", "A3", "L3", "R11" }, g.getEventRewardList("EV001").Select(x => x.ItemId));
			g.applyEventInfo(new UploadMissionResultResponse { UserEventInfo = new UploadMissionResultResponse.UserEventInfoParam { EventId = "EV001", Score = 1500, Rank = 12, BeatLevel = 4 } });
			// applyEventInfo leaves the user's entry as the single item of UserEventInfoList.
			var mine = Assert.Single(g.UserEventInfoList);
			Assert.Equal((1500, 12, 4), (mine.Score, mine.Rank, mine.BeatLevel));
		}

		[Fact]
		public void clockRunsFromTheLastServerTime()
		{
			using var game = new TestGame().start();
			var t0 = new DateTime(2020, 1, 5);
			// Setting Now fixes a base that then advances with real time, so 200 ms of sleep moves
			// it by about that much; the range allows for scheduling delay.
			gv.Instance.Now = t0;
			System.Threading.Thread.Sleep(200);
			Assert.InRange((gv.Instance.Now - t0).TotalMilliseconds, 150, 1000);
		}

		// EV002 shares EV001's start but is viewed long after, and EV001 comes first.
		[Theory]
		[InlineData("2020-01-01", -1, false, false, null)]
		[InlineData("2020-01-01", 1, true, false, "EV001")]
		[InlineData("2020-01-10", -1, true, false, "EV001")]
		[InlineData("2020-01-10", 1, true, true, "EV001")]
		[InlineData("2020-01-12", -1, true, true, "EV001")]
		[InlineData("2020-01-12", 1, false, false, "EV002")]
		public void eventWindowBounds(string bound, int hours, bool now, bool endView, string held)
		{
			using var game = eventGame();
			var g = gv.Instance;
			// Each EV001 bound is crossed by an hour each way: isNowEvent holds from start through
			// view end, isEventEndViewDate only from end through view end, nothing is held before
			// start, and EV002 takes over once EV001's view ends.
			g.Now = DateTime.Parse(bound).AddHours(hours);
			var ev = g.EventInfoList.Single(x => x.EventId == "EV001");
			Assert.Equal((now, endView), (ev.isNowEvent(), ev.isEventEndViewDate()));
			Assert.Equal(held, g.getEventBeingHeld()?.EventId);
		}

		[Fact]
		public void commercialKeysHideUntilLoginOrForTheDay()
		{
			using var game = new TestGame(s => TestGame.login(s)["CommercialEvent"] = TestGame.promotion()).start();
			var g = gv.Instance;
			g.Now = new DateTime(2020, 3, 1, 12, 0, 0);
			Assert.True(g.isDisplayCommercial("CM1"));
			// Hiding with false lasts until updateLoginCommercialKeyAll; hiding with true survives
			// that call and lasts until Now reaches the next day; other keys are unaffected.
			g.updateShowCommercialKey("CM1", false);
			Assert.False(g.isDisplayCommercial("CM1"));
			Assert.True(g.isDisplayCommercial("CM2"));
			g.updateLoginCommercialKeyAll();
			Assert.True(g.isDisplayCommercial("CM1"));
			g.updateShowCommercialKey("CM1", true);
			g.updateLoginCommercialKeyAll();
			Assert.False(g.isDisplayCommercial("CM1"));
			g.Now = new DateTime(2020, 3, 2, 12, 0, 0);
			Assert.True(g.isDisplayCommercial("CM1"));
		}

		[Fact]
		public void elrelinFlagsAreOptInPerEvent()
		{
			// The game is not started; each flag is off unless set, is kept per event id, and
			// setting it writes "1" to PlayerPrefs under that id.
			using var game = new TestGame();
			var g = gv.Instance;
			Assert.False(g.isEnableSendToElrelinEveryMission("EV001"));
			g.setEnableSendScoreToElrelinEveryMission("EV001");
			Assert.True(g.isEnableSendToElrelinEveryMission("EV001"));
			Assert.False(g.isEnableSendToElrelinEveryMission("EV002"));
			Assert.Equal("1", PlayerPrefs.GetString("SendScoreToElrelinEveryMission_EV001"));
			g.setDisableSendScoreToElrelinEveryMission("EV001");
			Assert.False(g.isEnableSendToElrelinEveryMission("EV001"));
		}

		[Fact]
		public void urlSchemeIsReadAndDeleted()
		{
			using var game = new TestGame();
			UnityEngine.Android.UrlSchemeActivity.OpenedUrl = "zalriro://invite?code=INV1";
			Assert.Equal("zalriro://invite?code=INV1", gv.Instance.getUrlScheme());
			gv.Instance.deleteUrlScheme();
			// After deleteUrlScheme the getter returns an empty string, not null.
			Assert.Equal(string.Empty, gv.Instance.getUrlScheme());
		}

		[Fact]
		public void staminaRecoversAtEachPointAndStopsAtMax()
		{
			using var game = new TestGame().start();
			var t0 = new DateTime(2020, 1, 1);
			var values = new List<int>();
			// The expected 28, 28, 29, 30 at 10, 30, 70 and 135 minutes fit one point per full 60
			// minutes after t0, capped at 30.
			using var timer = StaminaHelper.createUpdateStaminaAsObservable(60, 28, 30, t0).Subscribe(x => values.Add(x));
			foreach (var minutes in new[] { 10, 30, 70, 135 })
			{
				gv.Instance.Now = t0.AddMinutes(minutes);
				var count = values.Count;
				// Each step waits for a new value, even when it repeats the last one.
				Assert.True(EngineHost.runUntil(() => values.Count > count));
			}
			Assert.Equal(new[] { 28, 28, 29, 30 }, values);
			gv.Instance.Now = t0.AddMinutes(300);
			// At the cap nothing more is emitted, even after 90 frames with Now far ahead.
			EngineHost.run(90);
			Assert.Equal(4, values.Count);
		}

		[Fact]
		public void translatorPicksLanguageFallsBackAndKeepsUnknownKeys()
		{
			var language = Application.systemLanguage;
			try
			{
				Translator.clear();
				// Tab-separated with an Id column and one column per language; an escaped \n
				// becomes a newline, a "-" cell or a missing column falls back to Japanese, and an
				// unknown key comes back as itself.
				Translator.loadFromTextAsset(new TextAsset("Id\tJapanese\tEnglish\r\nHELLO\tこんにちは\tHello\\nthere\r\nCAT\tねこ\t-\r\nBIRD\tとり\r\n"));
				Application.systemLanguage = SystemLanguage.Japanese;
				Assert.Equal("こんにちは", Translator.get("HELLO"));
				Application.systemLanguage = SystemLanguage.English;
				Assert.Equal("Hello\nthere", Translator.get("HELLO"));
				Assert.Equal("ねこ", Translator.get("CAT"));
				Assert.Equal("とり", Translator.get("BIRD"));
				Assert.Equal("DOG", Translator.get("DOG"));
			}
			finally
			{
				// Language and table are restored so later tests see the normal StringTable.
				Application.systemLanguage = language;
				Translator.clear();
				Translator.loadFromFile("StringTable");
			}
		}

		/// <summary>
		/// Static so shown can read the slots the latest spriteNumber received; each call replaces
		/// them.
		/// </summary>
		static readonly Image[] digits = new Image[3];

		static SpriteNumber spriteNumber() => Scenes.add<SpriteNumber>("Number", n =>
		{
			// Sprites are named 0 to 9, so a slot's sprite name is its digit.
			Scenes.set(n, "numbers", Enumerable.Range(0, 10).Select(i => new Sprite { name = i.ToString() }).ToArray());
			for (int i = 0; i < 3; i++) digits[i] = new GameObject("Digit" + i).AddComponent<Image>();
			Scenes.set(n, "digit", digits.ToArray());
		});

		/// <summary>
		/// Each slot gives its sprite name, or - when hidden, first slot first.
		/// </summary>
		static string shown() => string.Concat(digits.Select(x => x.gameObject.activeSelf ? x.sprite.name : "-"));

		[Fact]
		public void spriteNumberShowsOnesDigitFirst()
		{
			using var game = new TestGame();
			var number = spriteNumber();
			EngineHost.step();
			// The first slot holds the ones digit, so 305 reads 503.
			number.Value = 305;
			Assert.Equal("503", shown());
		}

		[Theory]
		[InlineData(305, 7, "7--")]
		[InlineData(0, 40, "04-")]
		[InlineData(305, 0, "0--")]
		[InlineData(7, 1234, "432")]
		public void spriteNumberDigits(int before, int value, string expected)
		{
			using var game = new TestGame();
			var number = spriteNumber();
			EngineHost.step();
			// Setting a value after another checks that unused slots hide again: 305 then 7 gives
			// 7--, 0 then 40 gives 04-, 0 still shows one digit, and 1234 on three slots shows
			// 432, losing the thousands.
			number.Value = before;
			number.Value = value;
			Assert.Equal(expected, shown());
		}

		[Fact]
		public void smallComponentsFollowStartToggleAndCanvas()
		{
			using var game = new TestGame();
			var started = Scenes.add<StartedObject>("Started");
			Assert.False(started.IsStarted);

			var target = new GameObject("Target");
			var activator = Scenes.add<ToggleActivator>("Toggle", a => Scenes.set(a, "Target", target));
			// The listener is added here so the toggle drives the activator.
			activator.GetComponent<Toggle>().onValueChanged.AddListener(activator.onValueChanged);

			var canvas = new GameObject("Canvas").AddComponent<Canvas>();
			canvas.transform.localScale = new Vector3(0.5f, 0.25f, 1);
			var fitter = Scenes.add<ThreeDimensionObjectSizeFitter>("Fitter", f =>
			{
				Scenes.set(f, "Target", canvas);
				Scenes.set(f, "UnitScale", new Vector2(2, 4));
				Scenes.set(f, "BaseScale", new Vector2(10, 2));
			});

			EngineHost.step();
			Assert.True(started.IsStarted);
			// After the first frame the target is off, matching the toggle being off.
			Assert.False(target.activeSelf);
			activator.GetComponent<Toggle>().isOn = true;
			Assert.True(target.activeSelf);
			// Canvas scale times UnitScale is 1 on both axes (0.5 × 2 and 0.25 × 4), and the
			// expected scale equals BaseScale with z at 1.
			Assert.Equal(new Vector3(10, 2, 1), fitter.transform.localScale);
		}
	}
}
