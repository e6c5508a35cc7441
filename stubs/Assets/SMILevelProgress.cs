// Replacement for the scene-manager asset: SMILevelProgress, the progress the manager keeps.
public interface SMILevelProgress
{
	/// <summary>The scene the manager loaded last (null before its first load).</summary>
	string CurrentScene { get; set; }
}
