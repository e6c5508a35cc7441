// Replacement for the sound-manager asset: SoundManager, which plays sound effects on AudioSources of
// a kept GameObject, capped to one playing at a time per clip and category. Nothing is heard; the
// host side records what played.
using System.Collections.Generic;
using UnityEngine;

public static class SoundManager
{
	private static GameObject host;
	private static readonly List<(AudioSource Source, string Category)> sources = new List<(AudioSource, string)>();

	/// <summary>Host side: each clip name played, with its category, in order.</summary>
	public static List<(string Clip, string Category)> PlayedClips { get; } = new List<(string, string)>();

	/// <summary>Plays the clip Resources "Sounds/&lt;clipName&gt;" (see the AudioClip overload).</summary>
	public static AudioSource PlayCappedSFX(string clipName, string cappedId)
	{
		var clip = Resources.Load<AudioClip>("Sounds/" + clipName);
		clip.name = clipName;
		return PlayCappedSFX(clip, cappedId);
	}

	/// <summary>
	/// Plays the clip in the category; returns its source, or null when the same clip is still
	/// playing in that category.
	/// </summary>
	public static AudioSource PlayCappedSFX(AudioClip clip, string cappedId)
	{
		if (!host)
		{
			host = new GameObject("SoundManager");
			Object.DontDestroyOnLoad(host);
			sources.Clear();
		}
		sources.RemoveAll(s => !s.Source);
		foreach (var s in sources)
		{
			if (s.Category == cappedId && s.Source.isPlaying && s.Source.clip != null && s.Source.clip.name == clip.name)
			{
				return null;
			}
		}
		var index = sources.FindIndex(s => !s.Source.isPlaying);
		var source = index >= 0 ? sources[index].Source : host.AddComponent<AudioSource>();
		if (index >= 0)
		{
			sources.RemoveAt(index);
		}
		sources.Add((source, cappedId));
		source.clip = clip;
		source.loop = false;
		source.pitch = 1f;
		source.Play();
		PlayedClips.Add((clip.name, cappedId));
		return source;
	}
}
