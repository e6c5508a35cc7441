using Davinci.Unity;
using UnityEngine;
using UniRx;

namespace Zalriro
{
	/// <summary>
	/// First scene: logs in with the saved session and moves on to the prologue.
	/// </summary>
	public class Title : MyMonoBehaviour
	{
		private void Start()
		{
			WebAPI.login(PlayerPrefs.GetString("SessionId"))
				.Subscribe(response =>
				{
					gv.Instance.login(response);
					SceneCoordinator.Instance.toPrologue();
				}, error => ErrorHelper.defaultTitleBackError(error))
				.AddTo(this);
		}
	}
}
