/*
 * Pairs a player name with a score value.
 */
namespace Fusion
{
	public struct Score
	{
		public Score(string n, int s)
		{
			name = n; score = s;
		}
		public string name;
		public int score;
	}
}
