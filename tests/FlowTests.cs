/*
 * Drives the result scene, tutorial steps, scene coordinator and button sound through the
 * simulated engine, reading non-public fields of scene objects by reflection. Most result tests
 * start from play, which edits the JSON state TestGame starts from, records a play and loads
 * GameResult. They then advance frames with EngineHost until a window, scene or flag appears.
 * timeline checks a list of named conditions every frame and returns the order in which they first
 * held, which is how the popup chain order is tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Zalriro.Tests
{
	public class FlowTests
	{
		/// <summary>
		/// Looks the field up on the target's runtime type, public or not; GetField returns null
		/// for an unknown name, so a misspelt name fails with a NullReferenceException rather than
		/// a clear message.
		/// </summary>
		static T field<T>(object target, string name) =>
			(T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

		/// <summary>
		/// Finds the GameResult again on each call and checks activeSelf, so a window counts as
		/// shown even while a parent is inactive.
		/// </summary>
		static bool shown(string name) => field<GameObject>(UnityEngine.Object.FindObjectOfType<GameResult>(), name).activeSelf;

		/// <summary>Runs frames until the window is shown at full size, where its buttons can be hit.</summary>
		static void opened(string window) =>
			Assert.True(EngineHost.runUntil(() => shown(window) && field<GameObject>(UnityEngine.Object.FindObjectOfType<GameResult>(), window).transform.localScale == Vector3.one), window);

		/// <summary>
		/// Builds one MS001 entry per difficulty, each needing 5 stamina.
		/// </summary>
		static JArray missions(params int[] difficulties) =>
			new JArray(difficulties.Select(d => new JObject { ["MissionId"] = "MS001", ["Difficulty"] = d, ["NeedStamina"] = 5 }));

		/// <summary>Logs in, records a play as the game scene does, and loads the result scene.</summary>
		static TestGame play(Action<JObject> edit, params (string Id, int Count)[] caught)
		{
			var game = new TestGame(edit).start();
			gv.Instance.CurrentMusicId = "MS001";
			gv.Instance.CurrentMusicDifficulity = MusicScore.Difficulity.Normal;
			gv.Instance.StageSelector.set(0);
			// The caught tuples become id and count pairs; once the upload is applied these cats
			// appear in gv.Instance.UserCats, which several tests wait on as the sign that the
			// upload has happened.
			GameModel.Instance.recordPlay(new MusicScore(100), 1234, 10, 5, 4, 3, 2, 1, caught.Select(x => new KeyValuePair<string, int>(x.Id, x.Count)));
			// GameResult is loaded only after the play is recorded, so the scene starts with this
			// play in place.
			TestGame.load("GameResult", 1);
			return game;
		}

		/// <summary>Runs frames until done, noting each event the first frame it holds; answers dialogs with OK.</summary>
		static List<string> timeline(Func<bool> done, params (string Name, Func<bool> Holds)[] events)
		{
			var seen = new List<string>();
			Assert.True(EngineHost.runUntil(() =>
			{
				// Events are tested in the order given, so several that first hold in the same
				// frame are recorded in list order; an event already seen is not tested again.
				seen.AddRange(events.Where(e => !seen.Contains(e.Name) && e.Holds()).Select(e => e.Name));
				// Conditions are tested before the dialog is answered, so an event that holds only
				// while a dialog is open, like levelup or unlock, is still recorded in the frame
				// the dialog shows.
				if (TestGame.Dialog.IsOpen) TestGame.tap("OkButton");
				return done();
			}, 30), "chain did not end; seen " + string.Join(",", seen));
			return seen;
		}

		/// <summary>
		/// Back becoming interactable is the sign that the result chain has ended;
		/// menuButtonsStayOffUntilTheChainEnds checks that Back and Retry cannot be hit before
		/// then.
		/// </summary>
		static bool menuButtonsOn() => field<Button>(UnityEngine.Object.FindObjectOfType<GameResult>(), "Back").interactable;

		[Fact]
		public void resultShowsPopupsInOrderThenBackGoesToMainMenu()
		{
			// Kept so the stored best score can be read after the play.
			JObject state = null;
			using var game = play(s =>
			{
				state = s;
				TestGame.login(s)["PlayableMission"] = missions(0, 1);
				var upload = s["uploadMissionResult"];
				// Login offers difficulties 0 and 1 while the upload response offers 0, 1 and 2.
				upload["PlayableMission"] = missions(0, 1, 2);
				upload["StageProgressState"] = 1;
				// Lucky chance adds one CT0010005 and two CT0010006; with the two CT0010005 caught
				// in play, the totals checked below are 2 + 1 = 3 and 2.
				upload["LuckyChanceCat"] = JArray.Parse("[{'Id':'CT0010005','Count':1},{'Id':'CT0010006','Count':2}]");
			}, ("CT0010005", 2), ("CT0010001", 1));
			var result = UnityEngine.Object.FindObjectOfType<GameResult>();
			// The image of the first entry in NewCatAnimations is the slot the new5 and new6
			// events watch.
			var image = field<Image>(field<Array>(result, "NewCatAnimations").GetValue(0), "NewCatImage");
			opened("LuckyChanceWindow");
			// Tapping PlayLuckyChance shows the ad that is the first event of the timeline.
			Assert.True(TestGame.tap("PlayLuckyChance"));

			var seen = timeline(menuButtonsOn,
				("ad", () => Advertisement.ShowCount == 1),
				("upload", () => gv.Instance.UserCats.ContainsKey("CT0010006")),
				("hiscore", () => shown("HiscoreWindow")),
				("new5", () => image.sprite?.name == "CT0010005_Cat"),
				("new6", () => image.sprite?.name == "CT0010006_Cat"),
				("cats", () => shown("GetCatsWindow")),
				("bait", () => shown("GetBaitWindow")),
				("gauge", () => shown("BeatGaugeUpPopUp")),
				("levelup", () => TestGame.Dialog.IsOpen && TestGame.Dialog.TitleText == "び〜とレベルアップ"),
				("unlock", () => TestGame.Dialog.IsOpen && TestGame.Dialog.MessageText.Contains("は〜ど")));
			Assert.Equal(new[] { "ad", "upload", "hiscore", "new5", "new6", "cats", "bait", "gauge", "levelup", "unlock" }, seen);

			// The play's 1234 points end up in the captured state under the key ST001_001/MS001.
			Assert.Equal(1234L, (long)state["bestScores"]["ST001_001/MS001"]);
			Assert.Equal(3, gv.Instance.UserCats["CT0010005"]);
			Assert.Equal(2, gv.Instance.UserCats["CT0010006"]);
			var nodes = field<List<ResultCatNode>>(result, "Nodes");
			// The caught cats come first with the lucky count merged into CT0010005, then
			// CT0010006 from lucky chance, then an empty slot with no id and count 0.
			Assert.Equal(new[] { "CT0010005:3", "CT0010001:1", "CT0010006:2", ":0" }, nodes.Take(4).Select(n => n.CatId + ":" + n.Count));
			Assert.Equal("x1", TestGame.text("GetBaitsCount"));
			Assert.Equal("12.34%", TestGame.text("BeatGaugeText"));
			// The score is written with a thousands separator inside a size tag.
			Assert.Equal("<size=56>1,234</size>てん", TestGame.text("ScoreText"));

			Assert.True(TestGame.tap("Back"));
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == "MainMenu"));
		}

		[Fact]
		public void sevenCaughtCatsArePagedWithTheArrows()
		{
			// Seven ids, CT0010001 to CT0010007, one of each; the login below already holds the
			// same cats.
			var caught = Enumerable.Range(1, 7).Select(i => ("CT001000" + i, 1)).ToArray();
			using var game = play(s =>
			{
				// With the lottery off the chain reaches GetCatsWindow without any lucky chance
				// tap.
				s["lotteryLuckyChance"]["IsLottery"] = false;
				TestGame.login(s)["UserCats"] = new JArray(caught.Select(x => new JObject { ["Id"] = x.Item1, ["Count"] = 1 }));
			}, caught);
			opened("GetCatsWindow");
			var nodes = field<List<ResultCatNode>>(UnityEngine.Object.FindObjectOfType<GameResult>(), "Nodes");
			Assert.Equal("1/2", TestGame.text("Pagination"));
			Assert.True(TestGame.tap("RightButton"));
			// One frame lets the page redraw before its label and nodes are read.
			EngineHost.step();
			Assert.Equal("2/2", TestGame.text("Pagination"));
			// Page 2 starts with the seventh cat and leaves the next slot empty, so a page holds
			// six cats.
			Assert.Equal(new[] { "CT0010007", null }, nodes.Take(2).Select(n => n.CatId));
			Assert.True(TestGame.tap("LeftButton"));
			EngineHost.step();
			Assert.Equal("CT0010001", nodes[0].CatId);
		}

		[Theory]
		[InlineData(GameModel.TransitionMode.Retry, "GameMain", null)]
		[InlineData(GameModel.TransitionMode.Main_Menu, "MainMenu", null)]
		[InlineData(GameModel.TransitionMode.Food_Shop, "MainMenu", "FoodShop")]
		public void otherModesLeaveAtOnce(GameModel.TransitionMode mode, string scene, string menu)
		{
			// None of these modes leads to the result chain: GameResult leaves at once with a
			// plain transition and no ad, and Food_Shop also opens the FoodShop menu in MainMenu.
			using var game = new TestGame().start();
			GameModel.Instance.NextMode = mode;
			TestGame.load("GameResult", 1);
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == scene));
			// Three more frames let the destination settle before the transition and menu are
			// checked.
			EngineHost.run(3);
			Assert.Equal("Transitions/SMPlainTransition", SMSceneManager.LastTransition);
			Assert.Equal(0, Advertisement.ShowCount);
			if (menu != null) Assert.Equal(menu, MenuController.Instance.ActiveMenuName);
		}

		[Fact]
		public void menuButtonsStayOffUntilTheChainEnds()
		{
			using var game = play(s => s["lotteryLuckyChance"]["IsLottery"] = false, ("CT0010003", 1));
			// Even after the upload is applied, Back and Retry miss while the chain is running.
			Assert.True(EngineHost.runUntil(() => gv.Instance.UserCats.ContainsKey("CT0010003")));
			Assert.False(TestGame.tap("Back"));
			Assert.False(TestGame.tap("Retry"));
			Assert.True(EngineHost.runUntil(menuButtonsOn));
			// Buttons turning on does not leave the scene; only the Retry tap does.
			Assert.Equal("GameResult", TestGame.Scene);
			Assert.True(TestGame.tap("Retry"));
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == "GameMain"));
		}

		[Theory]
		[InlineData("PlayLuckyChance", ShowResult.Skipped, 1)]
		[InlineData("PlayLuckyChance", ShowResult.Failed, 1)]
		[InlineData("BackButtonLuckyChance", ShowResult.Finished, 0)]
		public void luckyChanceWithoutFinishedAdAddsNoLuckyCats(string button, ShowResult ad, int ads)
		{
			// A null edit keeps the default state, in which the lottery is on and the lucky chance
			// window opens.
			using var game = play(null, ("CT0010003", 1));
			// Skipped and Failed both leave the lucky cat out; the back case sets Finished but
			// never shows an ad.
			Advertisement.NextResult = ad;
			opened("LuckyChanceWindow");
			Assert.True(TestGame.tap(button));
			// Twelve frames let the window close, so a second tap on the same button must miss.
			EngineHost.run(12);
			Assert.False(TestGame.tap(button), "a button on the vanished window was hit");
			// CT0010003 from play shows the upload has been applied before checking that CT0010005
			// never arrived.
			Assert.True(EngineHost.runUntil(() => gv.Instance.UserCats.ContainsKey("CT0010003")));
			Assert.Equal(ads, Advertisement.ShowCount);
			Assert.False(gv.Instance.UserCats.ContainsKey("CT0010005"));
		}

		[Theory]
		[InlineData("Event_Already_Finish", "Title")]
		[InlineData("Invalid_Session", "MainMenu")]
		public void uploadErrorGoesBackAfterTheDialog(string code, string scene)
		{
			// An ErrorCode replaces the whole upload response; the code decides whether OK leads
			// to Title or to MainMenu.
			using var game = play(s => s["uploadMissionResult"] = new JObject { ["ErrorCode"] = code });
			opened("LuckyChanceWindow");
			TestGame.tap("BackButtonLuckyChance");
			Assert.True(EngineHost.runUntil(() => TestGame.Dialog.IsOpen));
			Assert.Equal("エラー", TestGame.Dialog.TitleText);
			Assert.True(TestGame.tap("OkButton"));
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == scene));
		}

		[Theory]
		[InlineData("StartDashSaleBuyButton", false, "GameResult")]
		[InlineData("StartDashSaleBuyButton", true, "MainMenu")]
		[InlineData("StartDashSaleCloseButton", false, "MainMenu")]
		public void startDashSaleAfterBack(string button, bool paid, string scene)
		{
			using var game = play(s =>
			{
				// A login campaign of Type 1 makes the sale popup appear after Back.
				s["lotteryLuckyChance"]["IsLottery"] = false;
				((JArray)TestGame.login(s)["CampaignInfo"]).Add(new JObject { ["Type"] = 1 });
			});
			PurchaseStore.setPaidForTest(paid);
			Assert.True(EngineHost.runUntil(menuButtonsOn));
			Assert.True(TestGame.tap("Back"));
			EngineHost.run(12);
			Assert.True(TestGame.tap(button));
			EngineHost.run(20);
			// With paid false a buy leaves the scene in GameResult; with paid true, or on close,
			// it goes to MainMenu.
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == scene));
			// Only the buy button requests a product, and only this one id.
			Assert.Equal(button.EndsWith("BuyButton") ? new[] { "com.ccs.zalriro.500_release" } : new string[0], PurchaseStore.RequestedProductIds);
			// Only the unpaid buy stays; closing the popup afterwards still leaves both the scene
			// and the popup in place.
			if (scene != "GameResult") return;
			TestGame.tap("StartDashSaleCloseButton");
			EngineHost.run(20);
			Assert.Equal("GameResult", TestGame.Scene);
			Assert.True(shown("StartDashSalePopup"));
		}

		/// <summary>
		/// Creates a TutorialExecuter whose TutorialType and Sequence fields are set by name.
		/// </summary>
		static TutorialExecuter executer(TutorialExecuter.Type type, params TutorialBehaviour[] steps) =>
			Scenes.add<TutorialExecuter>("Executer" + type, e =>
			{
				Scenes.set(e, "TutorialType", type);
				Scenes.set(e, "Sequence", steps.ToList());
			});

		/// <summary>
		/// A skippable message step; its name includes the message so that each talk gets its own
		/// object.
		/// </summary>
		static SpriteMessageTutorial talk(string message) =>
			Scenes.add<SpriteMessageTutorial>("Talk" + message, t =>
			{
				Scenes.set(t, "Message", message);
				Scenes.set(t, "CanSkip", true);
			});

		[Fact]
		public void tutorialPlaysMatchingStepsOneClickAtATime()
		{
			// With login TutorialStep 1, Main_1 runs its steps while Main_2 ends as soon as it is
			// checked.
			using var game = new TestGame(s => TestGame.login(s)["TutorialStep"] = 1).start();
			var target = Scenes.add<Button>("Target");
			var main = executer(TutorialExecuter.Type.Main_1, Scenes.add<TapTutorial>("Tap", t => Scenes.set(t, "Target", target)), talk("hello"));
			var other = executer(TutorialExecuter.Type.Main_2, talk("other"));
			// The deactivator is given both executors, and TutorialObjects turns off only after
			// main has ended too.
			Scenes.add<TutorialObjectsDeactivator>("Deactivator", d => Scenes.set(d, "Executors", new List<TutorialExecuter> { main, other }));
			var objects = Scenes.add<TutorialObjects>("TutorialObjects");
			// Fields of TutorialObjects are either components or GameObjects; both are judged by
			// the GameObject's activeSelf.
			bool on(string name) => field<object>(objects, name) is Component c ? c.gameObject.activeSelf : field<GameObject>(objects, name).activeSelf;
			EngineHost.step();
			main.startCheckTutorial();
			other.startCheckTutorial();
			EngineHost.step();
			Assert.True(other.IsTutorialEnd.Value);
			Assert.False(main.IsTutorialEnd.Value);
			Assert.True(on("TutorialLayer") && on("TapPoint"));
			Assert.False(on("SkipButton"));
			// During the tap step only the target takes a tap; the message window misses.
			Assert.False(TestGame.tap("MessageWindow"));
			Assert.True(TestGame.tap("Target"));
			EngineHost.run(3);
			Assert.False(on("TapPoint"));
			// The talk step hides the tap point and shows the message window with the skip button,
			// since CanSkip is set.
			Assert.True(on("MessageWindow") && on("SkipButton"));
			Assert.Equal("hello", TestGame.text("MessageText"));
			Assert.True(objects.gameObject.activeSelf);
			Assert.True(TestGame.tap("MessageWindow"));
			EngineHost.run(3);
			Assert.True(main.IsTutorialEnd.Value);
			Assert.False(objects.gameObject.activeSelf);
		}

		[Fact]
		public void tutorialSkipSetsMain3AndGoesToMainMenu()
		{
			using var game = new TestGame(s => TestGame.login(s)["TutorialStep"] = 1).start();
			var main = executer(TutorialExecuter.Type.Main_1, talk("hello"), talk("more"));
			Scenes.add<TutorialObjects>("TutorialObjects");
			EngineHost.step();
			main.startCheckTutorial();
			EngineHost.step();
			Assert.True(TestGame.tap("SkipButton"));
			// The skip takes effect within the tap itself: progress jumps to Main_3 and
			// UserCatFood is 0 before any frame runs.
			Assert.Equal(TutorialExecuter.Type.Main_3, gv.Instance.My.TutorialProgress);
			Assert.Equal(0, gv.Instance.My.UserCatFood);
			Assert.True(EngineHost.runUntil(() => TestGame.Scene == "MainMenu"));
		}

		[Fact]
		public void sceneCoordinatorLoadsEachSceneAndNotifies()
		{
			using var game = new TestGame().start();
			GameModel.Instance.NextMode = GameModel.TransitionMode.Retry;
			var c = SceneCoordinator.Instance;
			var changes = 0;
			using var sub = c.onChangeSceneAsObservable().Subscribe(_ => changes++);
			var moves = new (Action Go, string Scene)[]
			{
				(c.toCaution, "Caution"), (c.toTitleMenu, "Title"), (c.toPrologue, "Prologue"), (c.toPolicyAgreement, "PolicyAgreement"),
				(c.toNameEntry, "NameEntry"), (c.toMainMenu, "MainMenu"), (() => c.toMain(), "MainMenu"), (() => c.toResult(), "GameResult"), (() => c.toGame(), "GameMain"),
			};
			// Each move raises exactly one change notification and uses Fade, and one frame later
			// the scene is loaded; toMain lands on MainMenu.
			foreach (var (go, scene) in moves)
			{
				var before = changes;
				go();
				Assert.Equal(before + 1, changes);
				Assert.Equal(SceneCoordinator.Transition.Fade, SMSceneManager.LastTransition);
				EngineHost.step();
				Assert.Equal(scene, TestGame.Scene);
			}
			c.toPolicyAgreement();
			EngineHost.step();
			var count = changes;
			// next from PolicyAgreement goes to NameEntry with a Plain transition and raises no
			// change notification.
			c.next();
			EngineHost.step();
			Assert.Equal("NameEntry", TestGame.Scene);
			Assert.Equal(SceneCoordinator.Transition.Plain, SMSceneManager.LastTransition);
			Assert.Equal(count, changes);
		}

		[Fact]
		public void buttonSoundPlaysInMenuOncePerPlayingClip()
		{
			// PlayedClips is shared, so the engine and the list are cleared first.
			EngineHost.reset();
			SoundManager.PlayedClips.Clear();
			var button = Scenes.add<Button>("Button");
			var clicks = 0;
			button.onClickAndSoundPlayAsObservable("Cursor").Subscribe(_ => clicks++);
			Assert.True(button.click());
			Assert.True(button.click());
			Assert.Equal(2, clicks);
			// Both clicks reach the subscriber, but the clip is recorded once, with Menu, because
			// the first play is still running.
			Assert.Equal(new[] { ("Cursor", "Menu") }, SoundManager.PlayedClips);
		}
	}
}
