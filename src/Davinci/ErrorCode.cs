namespace Davinci
{
	/// <summary>
	/// What went wrong in a call that failed with a <see cref="DavinciException"/>.
	/// The server's error codes map onto these values by name.
	/// </summary>
	public enum ErrorCode
	{
		None,
		Network_Error,
		Server_Error,
		Event_Already_Finish,
		Invalid_Session,
	}
}
