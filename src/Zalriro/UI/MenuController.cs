using System.Collections.Generic;
using System.Linq;
using Davinci.Unity.Utils;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Opens the main menu's menus and popups by object name. Menus form a stack: opening one hides
	/// the one below, popping shows it again. One popup is open at a time.
	/// </summary>
	public class MenuController : UniqueComponent<MenuController>
	{
		/// <summary>
		/// The menu objects, found by name ("Dictionary", "Options", "News", "FoodShop", ...).
		/// </summary>
		public List<GameObject> Menus;

		/// <summary>
		/// The popup objects, found by name ("ShopSelect", "BaitSelect", "CatDetail").
		/// </summary>
		public List<GameObject> Popups;

		/// <summary>
		/// Parent of the news rows, inside the "News" menu.
		/// </summary>
		public GameObject NewsList;

		private List<GameObject> MenuStack { get; set; }

		/// <summary>
		/// Name of the menu on top, null when none is open.
		/// </summary>
		public string ActiveMenuName { get { return this.MenuStack.Count > 0 ? this.MenuStack.Last().name : null; } }

		protected override void initialize()
		{
			base.initialize();

			this.MenuStack = new List<GameObject>();
		}

		private void Start()
		{
			// GameResult names the menu the main menu opens with (the food shop); it is used once.
			if (!string.IsNullOrEmpty(gv.Instance.NextMainMenuName))
			{
				this.openMenu(gv.Instance.NextMainMenuName);
				gv.Instance.NextMainMenuName = null;
			}
		}

		public void toDictionary() { this.openMenu("Dictionary"); }

		public void toMusicSelect() { this.openMenu("MusicSelect"); }

		public void toOptions() { this.openMenu("Options"); }

		public void toGift() { this.openMenu("Gift"); }

		public void toEvent() { this.openMenu("Event"); }

		public void toInviteReward() { this.openMenu("InviteReward"); }

		public void toSettings() { this.openMenu("Settings"); }

		public void toHelp() { this.openMenu("Help"); }

		public void toLINEInvite() { this.openMenu("LINEInvite"); }

		public void toSCT() { this.openMenu("SCT"); }

		public void toInputSerialCode() { this.openMenu("InputSerialCode"); }

		public void toFoodShop() { this.openMenu("FoodShop"); }

		public void toShop() { this.openMenu("Shop"); }

		public void openShopSelectPopup() { this.openPopup("ShopSelect"); }

		/// <summary>
		/// Opens the news menu with one row for each active news item.
		/// </summary>
		public void toNews()
		{
			foreach (var node in this.NewsList.GetComponentsInChildren<NewsNode>(true))
			{
				Destroy(node.gameObject);
			}

			foreach (var news in gv.Instance.ActiveNews.Value)
			{
				NewsNode.create(this.NewsList, news);
			}

			this.openMenu("News");
		}

		/// <summary>
		/// Shows the offer wall's placement.
		/// </summary>
		public void startTapjoyPlacement(string placement)
		{
			Tapjoy.OfferWall.showPlacement(placement);
		}

		/// <summary>
		/// Hides the menu on top and shows the one below it again.
		/// </summary>
		public void popActiveMenu()
		{
			if (this.MenuStack.Count == 0)
			{
				return;
			}

			var top = this.MenuStack.Last();
			this.MenuStack.Remove(top);
			top.SetActive(false);

			if (this.MenuStack.Count > 0)
			{
				this.MenuStack.Last().SetActive(true);
			}
		}

		/// <summary>
		/// Hides the open popup.
		/// </summary>
		public void closePopupWindow()
		{
			this.Popups.ForEach(x => x.SetActive(false));
		}

		/// <summary>
		/// Closes the open popup and puts the named menu on top (moving it there when it is already
		/// in the stack).
		/// </summary>
		private void openMenu(string name)
		{
			var menu = this.Menus.First(x => x.name == name);
			this.closePopupWindow();

			if (this.MenuStack.Count > 0 && this.MenuStack.Last() != menu)
			{
				this.MenuStack.Last().SetActive(false);
			}

			this.MenuStack.Remove(menu);
			this.MenuStack.Add(menu);
			menu.SetActive(true);
		}

		private void openPopup(string name)
		{
			var popup = this.Popups.First(x => x.name == name);
			this.closePopupWindow();
			popup.SetActive(true);
		}
	}
}
