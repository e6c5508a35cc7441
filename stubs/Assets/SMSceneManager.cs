// Replacement for the scene-manager asset: SMSceneManager, which loads the configuration's scenes
// through the engine's SceneManager. Transition prefabs are not shown; their names are recorded.
using System;
using UnityEngine.SceneManagement;

public class SMSceneManager
{
	private readonly SMSceneConfiguration configuration;

	public SMSceneManager(SMSceneConfiguration configuration)
	{
		this.configuration = configuration;
	}

	public SMILevelProgress LevelProgress { get; set; }

	public string ConfigurationName => this.configuration.Name;

	/// <summary>Host side: the transition prefab name of the last load requested by any manager.</summary>
	public static string LastTransition { get; private set; }

	public void LoadScreen(string screenName, string transitionPrefab)
	{
		LastTransition = transitionPrefab;
		if (this.LevelProgress != null)
		{
			this.LevelProgress.CurrentScene = screenName;
		}
		SceneManager.LoadScene(screenName);
	}

	/// <summary>
	/// Loads the configured scene after the current one (the manager's last load, else the active
	/// scene; a scene not in the configuration goes to the first). Past the last scene nothing loads.
	/// </summary>
	public bool LoadNextLevel(string transitionPrefab)
	{
		var current = this.LevelProgress?.CurrentScene ?? SceneManager.GetActiveScene().name;
		var next = Array.IndexOf(this.configuration.Scenes, current) + 1;
		if (next >= this.configuration.Scenes.Length)
		{
			return false;
		}
		this.LoadScreen(this.configuration.Scenes[next], transitionPrefab);
		return true;
	}
}
