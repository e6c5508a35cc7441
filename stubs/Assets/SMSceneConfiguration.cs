// Replacement for the scene-manager asset: SMSceneConfiguration, a named, ordered list of scenes.
public class SMSceneConfiguration
{
	public SMSceneConfiguration(string name, string[] scenes)
	{
		this.Name = name;
		this.Scenes = scenes;
	}

	/// <summary>The configuration's name (its resource name).</summary>
	public string Name { get; }

	/// <summary>Scene names in load order.</summary>
	public string[] Scenes { get; }
}
