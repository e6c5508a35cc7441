namespace Zalriro
{
	public partial class GameResult
	{
		/// <summary>
		/// Enables or disables the Back and Retry buttons together.
		/// </summary>
		private void changeStateMenuButton(bool enable)
		{
			this.Back.interactable = enable;
			this.Retry.interactable = enable;
		}
	}
}
