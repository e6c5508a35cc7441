using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Davinci.Unity
{
	/// <summary>
	/// Copies of an object made ahead of use, kept inactive until the caller shows them.
	/// </summary>
	public class ObjectPool<T> where T : Component
	{
		private readonly List<T> pooled = new List<T>();

		/// <summary>
		/// Makes <paramref name="count"/> inactive copies of <paramref name="original"/> under
		/// <paramref name="parent"/> and pools the <typeparamref name="T"/> of each.
		/// </summary>
		public void clone(GameObject original, int count, GameObject parent)
		{
			for (var i = 0; i < count; ++i)
			{
				var copy = UnityEngine.Object.Instantiate(original, parent.transform);
				copy.SetActive(false);
				this.pooled.Add(copy.GetComponent<T>());
			}
		}

		/// <summary>
		/// The first pooled component that matches, or null when none does.
		/// </summary>
		public T find(Func<T, bool> predicate)
		{
			return this.pooled.FirstOrDefault(predicate);
		}
	}
}
