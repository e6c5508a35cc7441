using UnityEngine;

namespace Davinci.Unity
{
	/// <summary>
	/// The common base of the game's behaviours.
	/// </summary>
	public class MyMonoBehaviour : MonoBehaviour
	{
	}
}
