using System;
using Zalriro.Helper;

namespace Zalriro
{
	public static class MusicInfoLoader
	{
		/// <summary>
		/// Loads the music asset at Assets/Music/{musicId}/MusicInfo.
		/// </summary>
		public static IObservable<MusicInfo> load(string musicId)
		{
			return EtcHelper.LoadResourceAsync<MusicInfo>("Assets/Music/" + musicId + "/MusicInfo");
		}
	}
}
