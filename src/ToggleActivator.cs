/*
 * Keeps Target active exactly when the sibling Toggle is on. It syncs once at Start and again on
 * each onValueChanged call.
 */
using Davinci.Unity;
using UnityEngine.UI;
using UnityEngine;

namespace Zalriro
{
	[RequireComponent(typeof(Toggle))]
	public class ToggleActivator : MyMonoBehaviour
	{
		[SerializeField]
		private GameObject Target;

		private void Start()
		{
			onValueChanged(GetComponent<Toggle>().isOn);
		}

		public void onValueChanged(bool activated)
		{
			Target.SetActive(activated);
		}
	}
}
