// Replacement for the scene-manager asset: SMSceneConfigurationLoader, which loads a configuration
// from Resources ("<name>": a JSON list of scene names in order).
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class SMSceneConfigurationLoader
{
	public static SMSceneConfiguration LoadActiveConfiguration(string name)
	{
		var text = Resources.Load<TextAsset>(name);
		if (text == null)
		{
			throw new FileNotFoundException("Scene configuration not found in Resources: " + name);
		}
		return new SMSceneConfiguration(name, JsonSerializer.Deserialize<string[]>(text.text));
	}
}
