namespace Zalriro.Network
{
	/// <summary>
	/// Answer of a name change: the name as the server stored it.
	/// </summary>
	public class EditUserNameResponse
	{
		public string ReplacedName { get; set; }
	}
}
