using System;
using System.Collections.Generic;
using Zalriro.Network;

namespace Zalriro
{
	/// <summary>
	/// A stage the user has released, with the user's progress on it.
	/// </summary>
	public class UserStageInfo
	{
		/// <summary>
		/// Normal stages stay; event stages are open until <see cref="LimitTime"/>.
		/// </summary>
		public enum StageCategory
		{
			Normal,
			Event,
		}

		public UserStageInfo(LoginResponse.StageInfoParam param)
			: this(param.StageId, param.RareCatId, param.CurrentBeatGauge, param.MaxBeatGauge, param.Category, param.BeatLevel, param.EncounterableCatIds, param.LimitTime)
		{
		}

		public UserStageInfo(UploadMissionResultResponse.StageInfoParam param)
			: this(param.StageId, param.RareCatId, param.CurrentBeatGauge, param.MaxBeatGauge, param.Category, param.BeatLevel, param.EncounterableCatIds, param.LimitTime)
		{
		}

		private UserStageInfo(string stageId, string rareCatId, long currentBeatGauge, long maxBeatGauge, int category, int beatLevel, string[] encounterableCatIds, DateTime limitTime)
		{
			this.StageId = stageId;
			this.RareCatId = rareCatId;
			this.CurrentBeatGauge = currentBeatGauge;
			this.MaxBeatGauge = maxBeatGauge;
			this.Category = (StageCategory)category;
			this.BeatLevel = beatLevel;
			this.EncounterableCatIds = encounterableCatIds ?? new string[0];
			this.LimitTime = limitTime;
		}

		/// <summary>
		/// The stage id (a folder name under Resources/Assets/ST001).
		/// </summary>
		public string StageId { get; private set; }

		/// <summary>
		/// The rare cat met on this stage.
		/// </summary>
		public string RareCatId { get; private set; }

		/// <summary>
		/// The beat gauge so far at this level.
		/// </summary>
		public long CurrentBeatGauge { get; private set; }

		/// <summary>
		/// The beat gauge needed for the next level.
		/// </summary>
		public long MaxBeatGauge { get; private set; }

		public StageCategory Category { get; private set; }

		public int BeatLevel { get; private set; }

		/// <summary>
		/// The cats met on this stage so far (shown open on the stage view).
		/// </summary>
		public IEnumerable<string> EncounterableCatIds { get; private set; }

		/// <summary>
		/// When a non-Normal stage closes.
		/// </summary>
		public DateTime LimitTime { get; private set; }
	}
}
