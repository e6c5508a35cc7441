using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Something that tells where loaded objects wait (are placed).
	/// </summary>
	public interface IWaitPointProvider
	{
		/// <summary>
		/// The anchor object loaded objects are placed at.
		/// </summary>
		GameObject getWaitPoint();
	}
}
