using Davinci.Unity;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// A row that a menu builds at run time, one per id, as a child of the menu's list object.
	/// </summary>
	public class DynamicMenuNode : MyMonoBehaviour
	{
		/// <summary>
		/// Returns the row named id under parent, making it when there is none.
		/// </summary>
		protected static T create<T>(string id, GameObject parent) where T : DynamicMenuNode
		{
			var existing = parent.transform.Find(id);
			if (existing != null && existing.GetComponent<T>() != null)
			{
				return existing.GetComponent<T>();
			}

			var obj = new GameObject(id);
			obj.transform.SetParent(parent.transform);
			return obj.AddComponent<T>();
		}
	}
}
