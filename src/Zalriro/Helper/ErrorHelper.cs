using System;

namespace Zalriro
{
	/// <summary>
	/// Default error handling: tell the player, then go back to a safe scene.
	/// </summary>
	public static class ErrorHelper
	{
		private const string Error_Title = "エラー";

		/// <summary>
		/// Shows the error; once closed, goes back to the title scene and calls handler.
		/// </summary>
		public static void defaultTitleBackError(Exception error, MessageBox.EventHandler handler = null)
		{
			MessageBox.Instance.confirm(Error_Title, error.Message, selected =>
			{
				SceneCoordinator.Instance.toTitleMenu();
				if (handler != null)
				{
					handler(selected);
				}
			});
		}

		/// <summary>
		/// Shows the error; once closed, goes back to the main menu and calls handler.
		/// </summary>
		public static void defaultMainMenuBackError(Exception error, MessageBox.EventHandler handler = null)
		{
			MessageBox.Instance.confirm(Error_Title, error.Message, selected =>
			{
				SceneCoordinator.Instance.toMainMenu();
				if (handler != null)
				{
					handler(selected);
				}
			});
		}
	}
}
