namespace Zalriro
{
	/// <summary>
	/// The notes of one music at one difficulty.
	/// </summary>
	public class MusicScore
	{
		/// <summary>
		/// Difficulty of a music score; the value is the difficulty number the server uses.
		/// </summary>
		public enum Difficulity
		{
			Easy = 0,
			Normal = 1,
			Hard = 2
		}

		private readonly int totalNoteCount;

		public MusicScore(int totalNoteCount)
		{
			this.totalNoteCount = totalNoteCount;
		}

		/// <summary>
		/// The number of notes in the score.
		/// </summary>
		public int getTotalNoteCount()
		{
			return this.totalNoteCount;
		}
	}
}
