// Replacement for the scene-manager asset: SMLevelProgress, the in-memory progress of one configuration.
public class SMLevelProgress : SMILevelProgress
{
	public SMLevelProgress(string configurationName)
	{
		this.ConfigurationName = configurationName;
	}

	public string ConfigurationName { get; }

	public string CurrentScene { get; set; }
}
