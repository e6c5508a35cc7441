/*
 * Plays sound effects through SoundManager.PlayCappedSFX and then sets loop and pitch on the
 * AudioSource it returns. Menu sounds go through playMenuSFX with the "Menu" category, and SFX
 * holds clip names as constants.
 */
using UnityEngine;

namespace Zalriro
{
	public class SoundPlayer
	{
		private static AudioSource playSFX(string name, string category, bool loop, float pitch = 1f)
		{
			AudioSource audioSource = SoundManager.PlayCappedSFX(name, category);
			// Unity's bool test is false for a missing or destroyed source, so the settings are
			// applied only to a real one.
			if (audioSource)
			{
				audioSource.loop = loop;
				audioSource.pitch = pitch;
			}
			return audioSource;
		}

		/// <summary>
		/// Unlike the name overload, this one leaves pitch as the source already has it.
		/// </summary>
		private static AudioSource playSFX(AudioClip audio, string category, bool loop)
		{
			AudioSource audioSource = SoundManager.PlayCappedSFX(audio, category);
			if (audioSource)
			{
				audioSource.loop = loop;
			}
			return audioSource;
		}

		public static AudioSource playMenuSFX(string name, bool loop = false)
		{
			return playSFX(name, "Menu", loop);
		}

		public class SFX
		{
			public const string Ok = "Button";

			public const string Cancel = "Cancel";

			public const string Select = "Cursor";

			public const string ShowMassage = "Tap";
		}
	}
}
