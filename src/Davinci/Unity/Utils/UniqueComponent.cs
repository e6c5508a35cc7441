using UnityEngine;

namespace Davinci.Unity.Utils
{
	/// <summary>
	/// A component of which one instance a type is used, reached through <see cref="Instance"/>.
	/// Derived classes initialize in <see cref="initialize"/> and must not declare Awake.
	/// </summary>
	public class UniqueComponent<T> : MyMonoBehaviour where T : UniqueComponent<T>
	{
		private static T instance;

		/// <summary>
		/// The live instance; else one found in the scene; else one created on a new GameObject,
		/// which is kept across scene loads.
		/// </summary>
		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = Object.FindObjectOfType<T>();
				}
				if (instance == null)
				{
					var created = new GameObject(typeof(T).Name);
					Object.DontDestroyOnLoad(created);
					instance = created.AddComponent<T>();
				}
				return instance;
			}
		}

		/// <summary>
		/// Registers this instance when none is live, then initializes.
		/// </summary>
		protected void Awake()
		{
			if (instance == null)
			{
				instance = (T)this;
			}
			this.initialize();
		}

		/// <summary>
		/// Called once from Awake.
		/// </summary>
		protected virtual void initialize()
		{
		}
	}
}
