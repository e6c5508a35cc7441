namespace Zalriro
{
	/// <summary>
	/// The game's settings: addresses it opens or talks to and its version.
	/// </summary>
	public static class GameConfig
	{
		/// <summary>Store page where the user writes a review.</summary>
		public const string Review_Url = "https://app-support.example/review";

		/// <summary>Terms of use shown before the user agrees.</summary>
		public const string Policy_Agreement_Url = "https://app-support.example/terms";

		/// <summary>Privacy policy.</summary>
		public const string Privacy_Policy_Url = "https://app-support.example/privacy";

		/// <summary>Version shown to the user and sent with support mails.</summary>
		public const string Version = "1.0.0";

		/// <summary>
		/// Base address of the game server (ends with '/'); the host or a test may point it elsewhere.
		/// </summary>
		public static string Server_Url { get; set; } = "http://127.0.0.1:8080/";
	}
}
