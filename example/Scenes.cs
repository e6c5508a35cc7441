using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalriro;

namespace Example
{
	/// <summary>
	/// The host's part of the scenes that have scripts: which components each scene holds. Scene
	/// files are not written; everything else a component needs comes from the blank scene.
	/// </summary>
	public static class Scenes
	{
		private const BindingFlags Field_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Registers the builders of every scene with scripts.
		/// </summary>
		public static void registerAll()
		{
			SceneManager.register("Title", () => add<Title>("Title"));
			SceneManager.register("Prologue", () => add<Prologue>("Prologue"));
			SceneManager.register("PolicyAgreement", () => add<PolicyAgreement>("PolicyAgreement"));
			SceneManager.register("MainMenu", () => buildMainMenu());
			SceneManager.register("GameResult", () => buildGameResult());
		}

		/// <summary>
		/// The main menu with its status bar, menus and popups.
		/// </summary>
		public static MainMenu buildMainMenu()
		{
			add<MenuController>("MenuController", controller =>
			{
				controller.Menus = new[] { "Dictionary", "MusicSelect", "Options", "Gift", "Event", "News", "InviteReward", "Settings", "Help", "LINEInvite", "SCT", "InputSerialCode", "FoodShop", "Shop" }
					.Select(name => child(controller.gameObject, name)).ToList();
				controller.Popups = new[] { "ShopSelect", "BaitSelect", "CatDetail" }.Select(name => child(controller.gameObject, name)).ToList();
				controller.NewsList.transform.SetParent(controller.Menus.First(x => x.name == "News").transform);
				set(controller.Menus.First(x => x.name == "Options").AddComponent<OptionsMenu>(), "Credit", "Music, art and program: the Zalriro team");
				controller.Popups.First(x => x.name == "ShopSelect").AddComponent<PopupShopSelect>();
				controller.Popups.First(x => x.name == "BaitSelect").AddComponent<PopupBaitSelect>();
				// One blank rarity sprite a gv.CatRare value.
				var detail = controller.Popups.First(x => x.name == "CatDetail").AddComponent<PopupCatDetail>();
				foreach (var field in new[] { "RareObjs", "RarityFrames", "RarityDecorations", "RaritySymbols" })
				{
					set(detail, field, Enum.GetNames(typeof(gv.CatRare)).Select((_, i) => new Sprite { name = field + i }).ToArray());
				}
				controller.Popups.ForEach(x => x.SetActive(false));
				controller.Menus.ForEach(x => x.SetActive(false));
			});

			// The limited cat food label sits on its button.
			add<Status>("Status", status => status.transform.Find("LimitCatFood").SetParent(status.transform.Find("LimitCatFoodButton")));
			return add<MainMenu>("MainMenu", menu =>
			{
				set(menu, "EncounterableCats", Enumerable.Range(0, 3).Select(i => child(menu.gameObject, "Cat" + i).AddComponent<DictionaryCatNode>()).ToArray());
				// Running, ended and campaign banners, one blank image each.
				var bannerType = typeof(MainMenu).GetNestedType("EventBannerImages", BindingFlags.NonPublic);
				var banners = Array.CreateInstance(bannerType, 3);
				for (int i = 0; i < 3; i++)
				{
					var banner = Activator.CreateInstance(bannerType, true);
					set(banner, "Images", new[] { new Sprite { name = "Banner" + i } });
					banners.SetValue(banner, i);
				}
				set(menu, "EventBannerList", banners);
			});
		}

		/// <summary>
		/// The result screen, with the slots its arrays index.
		/// </summary>
		public static GameResult buildGameResult()
		{
			return add<GameResult>("GameResult", result =>
			{
				var root = result.gameObject;
				// Every window starts hidden, with its buttons inside it; GameResult shows each one.
				foreach (var (window, buttons) in new[] { ("LuckyChanceWindow", "PlayLuckyChance BackButtonLuckyChance"),
					("StartDashSalePopup", "StartDashSaleBuyButton StartDashSaleCloseButton"), ("GetCatsWindow", "LeftButton RightButton") })
				{
					foreach (var button in buttons.Split(' ')) root.transform.Find(button).SetParent(root.transform.Find(window));
				}
				foreach (var window in new[] { "HiscoreWindow", "GetCatsWindow", "GetBaitWindow", "BeatGaugeUpPopUp", "LuckyChanceWindow", "StartDashSalePopup",
					"NekoScoreBonusText", "LevelUp", "NewCatWindow", "GetNewCatEffect" })
				{
					root.transform.Find(window).gameObject.SetActive(false);
				}
				set(result, "RankObjs", Enumerable.Range(0, 5).Select(i => hidden(child(root, "Rank" + i))).ToArray());
				set(result, "RarityFrames", Enumerable.Range(0, 5).Select(i => new Sprite { name = "Frame" + i }).ToArray());
				set(result, "RaritySymbols", Enumerable.Range(0, 5).Select(i => new Sprite { name = "Symbol" + i }).ToArray());
				set(result, "Nodes", Enumerable.Range(0, 6).Select(i => child(root, "Node" + i).AddComponent<ResultCatNode>()).ToList());
				set(result, "LuckyChanceCats", Enumerable.Range(0, 3).Select(i => child(root, "LuckyCat" + i).AddComponent<ResultCatNode>()).ToArray());
				var infoType = typeof(GameResult).GetNestedType("NewCatAnimationInfo", BindingFlags.NonPublic);
				var animations = Array.CreateInstance(infoType, 3);
				for (int i = 0; i < 3; i++)
				{
					var info = Activator.CreateInstance(infoType, true);
					// The new-cat animation lasts New_Cat_Get_Time (4.5 s), longer than a menu sound.
					var animation = hidden(child(root, "NewCatAnimation" + i)).AddComponent<Animation>();
					animation.length = 4.5f;
					set(info, "Animation", animation);
					set(info, "NewCatImage", child(animation.gameObject, "NewCatImage" + i).AddComponent<Image>());
					animations.SetValue(info, i);
				}
				set(result, "NewCatAnimations", animations);
			});
		}

		/// <summary>
		/// A new root object carrying the component; setup fills its fields before it is enabled,
		/// as a scene file would.
		/// </summary>
		public static T add<T>(string name, Action<T> setup = null) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(false);
			var component = go.AddComponent<T>();
			setup?.Invoke(component);
			go.SetActive(true);
			return component;
		}

		/// <summary>
		/// Sets a serialized field, as the scene file would.
		/// </summary>
		public static void set(object target, string field, object value)
		{
			// Private fields of a base class are found on that class.
			var type = target.GetType();
			while (type.GetField(field, Field_Flags) == null && type.BaseType != null) type = type.BaseType;
			type.GetField(field, Field_Flags).SetValue(target, value);
		}

		private static GameObject child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go;
		}

		private static GameObject hidden(GameObject go)
		{
			go.SetActive(false);
			return go;
		}
	}
}
