/*
 * Turns Unity's global sceneLoaded event into a stream of loaded scene names. The first call to
 * OnLoadSceneAsObservable creates the subject and hooks the event, and later calls return that
 * same subject. On destroy, the handler is unhooked and subscribers get OnCompleted.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine.SceneManagement;

namespace Zalriro
{
	/// <summary>
	/// シーンの読み込みを通知するトリガー
	/// </summary>
	public class ObservableLoadSceneTrigger : ObservableTriggerBase
	{
		private Subject<string> onLoadScene;

		/// <summary>
		/// シーンが読み込まれるたびにそのシーン名を通知する(破棄時に完了する)
		/// </summary>
		/// <returns>The loaded scene's name on each load.</returns>
		public IObservable<string> OnLoadSceneAsObservable()
		{
			if (this.onLoadScene == null)
			{
				this.onLoadScene = new Subject<string>();
				SceneManager.sceneLoaded += this.onSceneLoaded;
			}
			return this.onLoadScene;
		}

		/// <summary>
		/// 読み込まれたシーン名を流す
		/// </summary>
		private void onSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			this.onLoadScene.OnNext(scene.name);
		}

		/// <summary>
		/// 破棄時に購読をやめて完了を通知する
		/// </summary>
		protected override void RaiseOnCompletedOnDestroy()
		{
			if (this.onLoadScene != null)
			{
				// The static event holds this handler, so it must be removed here, or it would
				// keep running for a destroyed component.
				SceneManager.sceneLoaded -= this.onSceneLoaded;
				this.onLoadScene.OnCompleted();
			}
		}
	}
}
