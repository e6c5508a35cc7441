using System.Collections.Generic;
using Davinci.Unity.Utils;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// Holds one play from the game scene to the result scene. Created on demand, so it lives on
	/// across the scene load until the result screen leaves and calls <see cref="suicide"/>.
	/// </summary>
	public class GameModel : UniqueComponent<GameModel>
	{
		/// <summary>
		/// Where the result scene goes: Result shows the screen, the others leave at once.
		/// </summary>
		public enum TransitionMode
		{
			Result,
			Retry,
			Main_Menu,
			Food_Shop
		}

		/// <summary>
		/// The figures of one play, as the result screen shows and uploads them.
		/// </summary>
		public class ResultData
		{
			public long Score { get; set; }

			public int MaxCombo { get; set; }

			public int PerfectCount { get; set; }

			public int GreatCount { get; set; }

			public int GoodCount { get; set; }

			public int BadCount { get; set; }

			public int MissCount { get; set; }

			/// <summary>
			/// Caught cat id to the number caught, in the order they were caught.
			/// </summary>
			public Dictionary<string, int> CatCount { get; set; }
		}

		/// <summary>
		/// Set by the game scene before it loads the result scene.
		/// </summary>
		public TransitionMode NextMode { get; set; }

		/// <summary>
		/// The music score that was played.
		/// </summary>
		public MusicScore Score { get; private set; }

		private ResultData play;

		/// <summary>
		/// Records a finished play, as the game scene does when the music ends.
		/// </summary>
		public void recordPlay(MusicScore score, long points, int maxCombo, int perfect, int great, int good, int bad,
			int miss, IEnumerable<KeyValuePair<string, int>> caughtCats)
		{
			this.Score = score;
			this.play = new ResultData
			{
				Score = points,
				MaxCombo = maxCombo,
				PerfectCount = perfect,
				GreatCount = great,
				GoodCount = good,
				BadCount = bad,
				MissCount = miss,
				CatCount = new Dictionary<string, int>()
			};
			foreach (var cat in caughtCats)
			{
				this.play.CatCount.Add(cat.Key, cat.Value);
			}
		}

		/// <summary>
		/// A copy of the recorded play.
		/// </summary>
		public ResultData createResultData()
		{
			return new ResultData
			{
				Score = this.play.Score,
				MaxCombo = this.play.MaxCombo,
				PerfectCount = this.play.PerfectCount,
				GreatCount = this.play.GreatCount,
				GoodCount = this.play.GoodCount,
				BadCount = this.play.BadCount,
				MissCount = this.play.MissCount,
				CatCount = new Dictionary<string, int>(this.play.CatCount)
			};
		}

		/// <summary>
		/// Destroys this model with its GameObject; the next play gets a new one.
		/// </summary>
		public void suicide()
		{
			Object.Destroy(this.gameObject);
		}
	}
}
