/*
 * Keeps one lazily created coordinator that wraps an SMSceneManager built from the active
 * "Configurations" configuration. Named shortcut methods pass a fixed scene name and a transition
 * path to changeScene, which loads the screen and then publishes a Unit on a subject. Subscribers
 * obtained through onChangeSceneAsObservable receive that signal after each changeScene call.
 * next() instead advances through LoadNextLevel and sends no signal.
 */
using System;
using UnityEngine;
using UniRx;

namespace Zalriro {
	/// <summary>
	/// コピペしたシーン遷移スクリプトを制御するクラス
	/// </summary>
	public class SceneCoordinator {
	    /// <summary>
	    /// Holds the single coordinator, created on the first read of Instance and reused
	    /// afterwards.
	    /// </summary>
	    private static SceneCoordinator instance;

	    private SceneCoordinator(){
	        // The scene manager must be built first, because the level progress on the next line
	        // is keyed by its ConfigurationName.
	        SceneManager = new SMSceneManager(SMSceneConfigurationLoader.LoadActiveConfiguration("Configurations"));
	        SceneManager.LevelProgress = (SMILevelProgress)new SMLevelProgress(SceneManager.ConfigurationName);
	        // Created in the constructor so the subject exists before any caller can subscribe
	        // through onChangeSceneAsObservable.
	        OnChangeSceneSubject = new Subject<Unit>();
	    }
	    /// <summary>
	    /// インスタンスを取得します。
	    /// </summary>
	    /// <value>The instance.</value>
	    public static SceneCoordinator Instance {
	        get {
	            // The first read builds the coordinator, and every later read returns that same
	            // object.
	            if(instance == null){
	                instance = new SceneCoordinator();
	            }
	            return instance;
	        }
	    }
	    /// <summary>
	    /// シーケンシャル遷移用のシーンマネージャー
	    /// 予め定義されていないと遷移できない
	    /// </summary>
	    /// <value>The scene manager.</value>
	    SMSceneManager SceneManager{ get; set; }

	    Subject<Unit> OnChangeSceneSubject{ get; set; }
	    /// <summary>
	    /// シーンを変更する
	    /// </summary>
	    /// <param name="name">Name.</param>
	    /// <param name="transition">Transition.</param>
	    public void changeScene(string name, string transition = Transition.Fade){
	        this.SceneManager.LoadScreen(name, transition);
	        // Runs after LoadScreen returns, so subscribers get one signal per changeScene call,
	        // whatever scene name was passed.
	        OnChangeSceneSubject.OnNext(Unit.Default);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているCautionシーンに遷移する
	    /// </summary>
	    public void toCaution(){
	        changeScene("Caution", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているTitleシーン（タイトルメニュー）に遷移する。
	    /// </summary>
	    public void toTitleMenu(){
	        changeScene("Title", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているPrologueシーン(プロローグ）に遷移する。
	    /// </summary>
	    public void toPrologue(){
	        changeScene("Prologue", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているPolicyAgreementシーン（規約・プライバシーポリシーの同意）に遷移する。
	    /// </summary>
	    public void toPolicyAgreement(){
	        changeScene("PolicyAgreement", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているNameEntryシーン（ユーザ登録）に遷移する。
	    /// </summary>
	    public void toNameEntry(){
	        changeScene("NameEntry", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているMainMenuシーン(メイン）に遷移する。
	    /// </summary>
	    public void toMainMenu(){
	        changeScene("MainMenu", Transition.Fade);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているMainMenuシーン(Main)に遷移する
	    /// </summary>
	    /// <param name="transition">Transition.</param>
	    public void toMain(string transition = Transition.Fade){
	        // Loads the same "MainMenu" scene as toMainMenu, but the caller may pick the
	        // transition.
	        changeScene("MainMenu", transition);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているGameResultシーン(feat.リザルト)に遷移する
	    /// </summary>
	    /// <param name="transition">Transition.</param>
	    public void toResult(string transition = Transition.Fade){
	        changeScene("GameResult", transition);
	    }
	    /// <summary>
	    /// シーンキャッシュに登録されているGameMainシーン(ゲーム本編）に遷移する
	    /// </summary>
	    /// <param name="transition">Transition.</param>
	    public void toGame(string transition = Transition.Fade){
	        changeScene("GameMain", transition);
	    }
	    /// <summary>
	    /// シーンキャッシュに保存された次のシーンに遷移する
	    /// 前提として、前シーンでこのローダーメソッドを実行していると次に進んでいる
	    /// </summary>
	    public void next(){
         	// Goes straight to LoadNextLevel with the plain transition, bypassing changeScene, so
         	// onChangeSceneAsObservable subscribers are not signalled for this move.
         	SceneManager.LoadNextLevel(Transition.Plain);
     	}
	    /// <summary>
	    /// シーンを変更したとき
	    /// GameManager側でX-tingでハンドリングして
	    /// 初期化処理を行わせます
	    /// </summary>
	    /// <returns>The change scene as observable.</returns>
	    public IObservable<Unit> onChangeSceneAsObservable(){
	        // Returns the subject typed as IObservable, so callers see it only as something to
	        // subscribe to.
	        return OnChangeSceneSubject;
	    }
		/// <summary>
		/// どのtransitionを使うか設定できるクラス
		/// camera/animatorプレハブからいじることは可能
		/// </summary>
	    public class Transition{
	        /// <summary>
	        /// These path strings are passed unchanged as the transition argument to LoadScreen or
	        /// LoadNextLevel.
	        /// </summary>
	        public const string Plain = "Transitions/SMPlainTransition";
	        public const string Fade = "Transitions/SMFadeTransition";
	    }
	}
}
