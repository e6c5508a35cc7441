/*
 * Sets IsStarted once Unity has called this component's Start.
 */
using Davinci.Unity;

namespace Zalriro
{
	public class StartedObject : MyMonoBehaviour
	{
		public StartedObject()
		{
		}

		public bool IsStarted{ get; private set; }

		private void Start()
		{
			IsStarted = true;
		}
	}
}
