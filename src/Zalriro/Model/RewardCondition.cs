namespace Zalriro
{
	/// <summary>
	/// The condition under which an event reward is given.
	/// </summary>
	public interface IRewardCondition
	{
		/// <summary>
		/// The sort key of the reward within its event: smaller comes first.
		/// </summary>
		int getScore();
	}

	/// <summary>
	/// Reward for reaching a beat level in an achievement event.
	/// </summary>
	public class AchievementRewardCondition : IRewardCondition
	{
		/// <summary>
		/// The beat level needed.
		/// </summary>
		public int RequireLevel { get; set; }

		/// <summary>
		/// Whether this is the final achievement reward.
		/// </summary>
		public bool IsLastReward { get; set; }

		/// <summary>
		/// Ordered by level; at the same level the final reward comes last.
		/// </summary>
		public int getScore()
		{
			return this.RequireLevel * 2 + (this.IsLastReward ? 1 : 0);
		}
	}

	/// <summary>
	/// Reward for a rank range in a ranking event.
	/// </summary>
	public class RankingRewaedCondition : IRewardCondition
	{
		/// <summary>
		/// The best rank of the range.
		/// </summary>
		public int FromRank { get; set; }

		/// <summary>
		/// The worst rank of the range.
		/// </summary>
		public int ToRank { get; set; }

		/// <summary>
		/// Ordered by rank: the top ranks come first.
		/// </summary>
		public int getScore()
		{
			return this.FromRank;
		}
	}
}
