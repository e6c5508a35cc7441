using System;

namespace Davinci
{
	/// <summary>
	/// An error the framework or a server call reports, with its <see cref="ErrorCode"/>.
	/// </summary>
	public class DavinciException : Exception
	{
		public DavinciException(ErrorCode code, string message, Exception innerException = null)
			: base(message, innerException)
		{
			this.Code = code;
		}

		/// <summary>
		/// What went wrong.
		/// </summary>
		public ErrorCode Code { get; private set; }
	}
}
