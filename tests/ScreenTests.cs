/*
 * Drives the game's scenes, menus and popups by button name and checks what each tap produces.
 * Each test opens a fresh TestGame inside a using block, which resets the engine and serves the
 * example state (optionally edited) from a local server until the game is disposed. It then
 * reaches a scene, taps buttons and runs frames with EngineHost so that handlers take effect
 * before any assertion. The checks read shared singletons such as MenuController, gv and
 * MessageBox, the recorded Application.OpenedUrls and SoundManager.PlayedClips, and private popup
 * fields read by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Example;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalriro.Network;

namespace Zalriro.Tests
{
	public class ScreenTests
	{
		/// <summary>
		/// Read on every access, so each test sees the instance belonging to its own freshly reset
		/// game.
		/// </summary>
		private static MenuController Menu => MenuController.Instance;

		/// <summary>
		/// Popups are matched by name, and First throws if no popup has that name.
		/// </summary>
		private static GameObject popup(string name) => Menu.Popups.First(x => x.name == name);

		/// <summary>
		/// Logs in through Title, then loads MainMenu directly, so the prologue's name-based
		/// routing never runs; the caller must dispose the result to stop the server.
		/// </summary>
		private static TestGame mainMenu(Action<JObject> edit = null)
		{
			var game = new TestGame(edit).start();
			TestGame.load("MainMenu");
			return game;
		}

		/// <summary>Clicks the button of that name under root, then runs a frame.</summary>
		private static bool tapIn(GameObject root, string name)
		{
			// Inactive buttons are included in the search, and click's result is returned so that
			// tests can assert whether the tap was accepted.
			var clicked = root.GetComponentsInChildren<Button>(true).First(x => x.name == name).click();
			EngineHost.step();
			return clicked;
		}

		/// <summary>
		/// An empty user name sends the prologue to PolicyAgreement, while a set name goes straight
		/// to MainMenu.
		/// </summary>
		[Theory]
		[InlineData("", "PolicyAgreement")]
		[InlineData("Neko", "MainMenu")]
		public void prologueRoutesByUserName(string name, string scene)
		{
			using var game = new TestGame(s => TestGame.login(s)["MyData"]["Name"] = name).start();
			// Two frames let the prologue start so that NextButton exists before it is tapped.
			EngineHost.run(2);
			Assert.True(TestGame.tap("NextButton"));
			EngineHost.step();
			Assert.Equal(scene, TestGame.Scene);
		}

		/// <summary>
		/// Injects promotion CM1 and hides it first, so the final assertion shows that routing
		/// re-enables its display flag.
		/// </summary>
		[Fact]
		public void prologueSecondTapDoesNothingAndClearsLoginPromotionKeys()
		{
			using var game = new TestGame(s => TestGame.login(s)["CommercialEvent"] = TestGame.promotion()).start();
			EngineHost.run(2);
			gv.Instance.updateShowCommercialKey("CM1", false);
			Assert.False(gv.Instance.isDisplayCommercial("CM1"));
			var next = UnityEngine.Object.FindObjectsOfType<Button>().First(x => x.name == "NextButton");
			// Clearing first means the Single check below counts only the two clicks made here.
			SoundManager.PlayedClips.Clear();
			next.click();
			// Setting the name between clicks would route to MainMenu if the second click acted,
			// so ending in PolicyAgreement with one sound proves that it was ignored.
			gv.Instance.My.Name = "Neko";
			next.click();
			EngineHost.run(2);
			Assert.Equal("PolicyAgreement", TestGame.Scene);
			Assert.Single(SoundManager.PlayedClips);
			Assert.True(gv.Instance.isDisplayCommercial("CM1"));
		}

		/// <summary>
		/// Ok and No are refused until Open has shown the agreement; after that, No opens a dialog
		/// and stays on the scene, while Ok moves on to NameEntry.
		/// </summary>
		[Fact]
		public void policyAgreementNeedsOpenBeforeAnswering()
		{
			using var game = new TestGame().start();
			TestGame.load("PolicyAgreement");
			var root = UnityEngine.Object.FindObjectOfType<PolicyAgreement>().gameObject;
			Assert.False(tapIn(root, "OkButton"));
			Assert.False(tapIn(root, "NoButton"));
			Assert.Empty(Application.OpenedUrls);
			Assert.True(tapIn(root, "OpenButton"));
			Assert.Equal(new[] { GameConfig.Policy_Agreement_Url }, Application.OpenedUrls);
			Assert.True(tapIn(root, "PrivacyPolicyButton"));
			Assert.Equal(GameConfig.Privacy_Policy_Url, Application.OpenedUrls.Last());
			Assert.True(tapIn(root, "NoButton"));
			Assert.True(TestGame.Dialog.IsOpen);
			Assert.Equal("利用規約", TestGame.Dialog.TitleText);
			Assert.Equal("PolicyAgreement", TestGame.Scene);
			Assert.True(tapIn(root, "OkButton"));
			// tapIn already ran one frame, and the scene change requested by Ok needs one more.
			EngineHost.step();
			Assert.Equal("NameEntry", TestGame.Scene);
		}

		[Fact]
		public void optionsButtonsOpenTheirMenusAndContactMailsDetails()
		{
			using var game = mainMenu();
			Assert.True(TestGame.tap("OptionsButton"));
			EngineHost.step();
			var options = Menu.Menus.First(x => x.name == "Options");
			// Each pair is a button on Options and the menu it pushes; popping that menu must
			// return to Options before the next pair is tried.
			foreach (var (buttonName, menuName) in new[] { ("SettingsButton", "Settings"), ("HelpButton", "Help"), ("LINEInviteButton", "LINEInvite"), ("SCTButton", "SCT"), ("InputCode", "InputSerialCode") })
			{
				Assert.True(tapIn(options, buttonName), buttonName);
				Assert.Equal(menuName, Menu.ActiveMenuName);
				Menu.popActiveMenu();
				Assert.Equal("Options", Menu.ActiveMenuName);
			}
			Assert.True(tapIn(options, "CreditButton"));
			Assert.Equal(("クレジット", "Music, art and program: the Zalriro team"), (TestGame.Dialog.TitleText, TestGame.Dialog.MessageText));
			Assert.True(tapIn(options, "ContactButton"));
			// Single also proves that no earlier tap in this test opened a URL.
			var url = Application.OpenedUrls.Single();
			Assert.StartsWith("mailto:support@app-support.example?subject=", url);
			// No space in the URL shows that the subject and body are escaped.
			Assert.DoesNotContain(" ", url);
			// Adding 6, the length of "&body=", skips past the marker to the escaped body.
			var body = Uri.UnescapeDataString(url.Substring(url.IndexOf("&body=") + 6));
			// The name line is empty because this test does not set a user name.
			Assert.Contains("ID : 1001\nName : \nDevice : " + SystemInfo.deviceModel + "\nOS : " + SystemInfo.operatingSystem
				+ "\nVer : " + GameConfig.Version + "\nLanguage : " + Application.systemLanguage + "\n", body);
			Assert.True(tapIn(options, "BackButton"));
			Assert.Null(Menu.ActiveMenuName);
			Assert.False(options.activeSelf);
		}

		/// <summary>
		/// In exam mode the serial-code button refuses the tap and Options stays the active menu.
		/// </summary>
		[Fact]
		public void optionsHidesSerialCodeInExamMode()
		{
			using var game = mainMenu(s => TestGame.login(s)["IsExam"] = true);
			Menu.toOptions();
			EngineHost.step();
			var options = Menu.Menus.First(x => x.name == "Options");
			Assert.False(tapIn(options, "InputCode"));
			Assert.Equal("Options", Menu.ActiveMenuName);
		}

		[Fact]
		public void shopSelectOpensShopsAndBackCloses()
		{
			using var game = mainMenu();
			// A null menu name means that BackButton only closes the selector without opening a
			// menu.
			foreach (var (buttonName, menuName) in new[] { ("FoodShopButton", "FoodShop"), ("ItemShopButton", "Shop"), ("BackButton", null) })
			{
				// Closes whatever menu the previous iteration opened, so ShopSelectButton can be
				// reached again.
				Menu.popActiveMenu();
				Assert.True(TestGame.tap("ShopSelectButton"));
				EngineHost.step();
				Assert.True(popup("ShopSelect").activeSelf);
				Assert.True(tapIn(popup("ShopSelect"), buttonName), buttonName);
				Assert.Equal(menuName, Menu.ActiveMenuName);
				Assert.False(popup("ShopSelect").activeSelf);
			}
		}

		/// <summary>
		/// Each row gives the slot values for free, event and purchase bait; the cast type 2 gets
		/// None for every choice.
		/// </summary>
		[Theory]
		[InlineData(Item.Type.Catmint, gv.BaitType.Free, gv.BaitType.Event, gv.BaitType.Purchase)]
		[InlineData(Item.Type.Feather_Toy, gv.BaitType.Normal_Feather_Toy, gv.BaitType.Great_Feather_Toy, gv.BaitType.Premium_Feather_Toy)]
		[InlineData((Item.Type)2, gv.BaitType.None, gv.BaitType.None, gv.BaitType.None)]
		public void baitSelectSetsTheSlotOfItsType(Item.Type type, gv.BaitType free, gv.BaitType ev, gv.BaitType purchase)
		{
			using var game = mainMenu();
			var root = popup("BaitSelect");
			// Type is set before the popup is activated, so it is already in place when the popup
			// starts.
			Scenes.set(root.GetComponent<PopupBaitSelect>(), "Type", type);
			root.SetActive(true);
			EngineHost.step();
			var selector = gv.Instance.ItemSelector;
			// Feather_Toy writes the FeatherToy slot and every other type writes Catmint; the
			// opposite slot must stay None throughout.
			Func<gv.BaitType> slot = type == Item.Type.Feather_Toy ? () => selector.FeatherToy : () => selector.Catmint;
			Func<gv.BaitType> other = type == Item.Type.Feather_Toy ? () => selector.Catmint : () => selector.FeatherToy;
			// NonBait clears the slot to None, and the repeated PurchaseBait shows that a choice
			// can be made again after clearing.
			foreach (var (name, expected) in new[] { ("FreeBait", free), ("EventBait", ev), ("PurchaseBait", purchase), ("NonBait", gv.BaitType.None), ("PurchaseBait", purchase) })
			{
				Assert.True(tapIn(root, name));
				Assert.Equal(expected, slot());
				Assert.Equal(gv.BaitType.None, other());
			}
			Assert.True(tapIn(root, "BackButton"));
			Assert.False(root.activeSelf);
		}

		/// <summary>
		/// Activating the popup and running a frame lets it start before show is called.
		/// </summary>
		private static PopupCatDetail catDetail()
		{
			popup("CatDetail").SetActive(true);
			EngineHost.step();
			return popup("CatDetail").GetComponent<PopupCatDetail>();
		}

		/// <summary>
		/// Reads a non-public instance field by reflection; a wrong name makes GetField return
		/// null, so the call throws.
		/// </summary>
		private static T field<T>(PopupCatDetail detail, string name) =>
			(T)typeof(PopupCatDetail).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(detail);

		[Fact]
		public void catDetailShowsOwnedCatPoolsItsAnimationAndBackResets()
		{
			using var game = mainMenu();
			var detail = catDetail();
			// CT0010001 is an owned cat in the example state.
			var cat = Resources.Load<CatInfo>("Assets/Cats/CT0010001/CatInfo");
			// A rarity without a decoration has a null entry.
			field<Sprite[]>(detail, "RarityDecorations")[cat.Rare - 1] = null;
			detail.show(cat);
			EngineHost.step();
			Assert.Equal((cat.Name, cat.Description, "出会った数 : 3"), (field<Text>(detail, "Name").text, field<Text>(detail, "Description").text, field<Text>(detail, "Count").text));
			// Sprites are indexed by Rare - 1, so a Rare of 3 expects the sprite named
			// "RareObjs2".
			Assert.Equal("RareObjs" + (cat.Rare - 1), field<Image>(detail, "RarityImage").sprite.name);
			Assert.Equal("RarityFrames" + (cat.Rare - 1), field<Image>(detail, "RarityFrame").sprite.name);
			Assert.False(field<Image>(detail, "RarityDecoration").gameObject.activeSelf);
			Assert.True(field<Image>(detail, "RaritySymbol").gameObject.activeSelf);
			var cats = field<GameObject>(detail, "CatParent");
			var controller = cats.GetComponentsInChildren<CatAnimationController>(true).Single();
			Assert.True(controller.gameObject.activeSelf);
			// ChangeAnimationButton advances the state index to 1, and BackButton puts it back to
			// 0 while hiding both the controller and the popup.
			Assert.True(tapIn(detail.gameObject, "ChangeAnimationButton"));
			Assert.Equal(1, controller.StateIndex);
			Assert.True(tapIn(detail.gameObject, "BackButton"));
			Assert.Equal(0, controller.StateIndex);
			Assert.False(controller.gameObject.activeSelf);
			Assert.False(detail.gameObject.activeSelf);

			popup("CatDetail").SetActive(true);
			detail.show(cat);
			EngineHost.step();
			// Reopening reuses the same controller instance instead of creating a second one.
			Assert.Same(controller, cats.GetComponentsInChildren<CatAnimationController>(true).Single());
			Assert.True(controller.gameObject.activeSelf);
		}

		/// <summary>
		/// CT0010002 is owned and CT0010003 is not, so this shows that the owned cat's texts and
		/// animation do not carry over.
		/// </summary>
		[Fact]
		public void catDetailShowsSecretForUnownedCatAfterAnOwnedOne()
		{
			using var game = mainMenu();
			var detail = catDetail();
			detail.show(Resources.Load<CatInfo>("Assets/Cats/CT0010002/CatInfo"));
			Assert.True(tapIn(detail.gameObject, "BackButton"));
			catDetail();
			detail.show(Resources.Load<CatInfo>("Assets/Cats/CT0010003/CatInfo"));
			EngineHost.step();
			Assert.Equal(("", "", ""), (field<Text>(detail, "Name").text, field<Text>(detail, "Description").text, field<Text>(detail, "Count").text));
			Assert.False(field<Image>(detail, "RarityImage").gameObject.activeSelf);
			Assert.True(field<GameObject>(detail, "Secret").activeSelf);
			Assert.False(field<GameObject>(detail, "CatParent").GetComponentsInChildren<CatAnimationController>(true).Single().gameObject.activeSelf);
		}

		[Fact]
		public void statusShowsUserAndFoodAndFollowsChanges()
		{
			using var game = mainMenu(s => TestGame.login(s)["MyData"]["Name"] = "Neko");
			var status = UnityEngine.Object.FindObjectOfType<Status>().gameObject;
			// Counts are shown with a thousands separator and the 個 suffix, for example 12345
			// becomes "12,345個".
			Assert.Equal(("Neko", "12,345個", "2個"), (TestGame.text("UserName"), TestGame.text("CatFood"), TestGame.text("LimitCatFood")));
			Assert.True(tapIn(status, "LimitCatFoodButton"));
			Assert.Equal("限定きゃっとふ〜ど", TestGame.Dialog.TitleText);
			Assert.True(tapIn(status, "CatFoodButton"));
			Assert.Equal("FoodShop", Menu.ActiveMenuName);

			// A limited food count of 0 removes the LimitCatFood text and makes its button refuse
			// taps.
			gv.Instance.recoverStamina(new RecoverStaminaResponse
			{
				MyData = new RecoverStaminaResponse.MyDataParam { Stamina = 30, CatFood = 1000 },
				LimitedCatFood = new RecoverStaminaResponse.LimitedCatFoodParam { EventId = "EV001", Count = 0 },
			});
			EngineHost.step();
			Assert.Equal("1,000個", TestGame.text("CatFood"));
			Assert.False(tapIn(status, "LimitCatFoodButton"));
			// FindObjectsOfType returns only active objects, so the text is hidden rather than
			// merely blank.
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Text>(), x => x.name == "LimitCatFood");
			// A direct change to the user's food count appears after one frame, without any server
			// response.
			gv.Instance.My.UserCatFood = 7;
			EngineHost.step();
			Assert.Equal("7個", TestGame.text("CatFood"));
		}
	}
}
