/*
 * Holds score tables for the six game modes, one list of scores and one list of personal bests per
 * mode, as public fields.
 */
using System.Collections.Generic;

namespace Fusion
{
	public class ScoreData
	{
		/// <summary>
		/// Every list starts empty, so a new instance has no null fields.
		/// </summary>
		public ScoreData()
		{
			normalScores = new List<Score>();
			predatorScores = new List<Score>();
			wraithScores = new List<Score>();
			hoardScores = new List<Score>();
			sportScores = new List<Score>();
			danceScores = new List<Score>();
			
			personalBestNormal = new List<Score>();
			personalBestPredator = new List<Score>();
			personalBestWraith = new List<Score>();
			personalBestHoard = new List<Score>();
			personalBestSport = new List<Score>();
			personalBestDance = new List<Score>();
		}
		
		public List<Score> normalScores;
		public List<Score> predatorScores;
		public List<Score> wraithScores;
		public List<Score> hoardScores;
		public List<Score> sportScores;
		public List<Score> danceScores;
		
		public List<Score> personalBestNormal;
		public List<Score> personalBestPredator;
		public List<Score> personalBestWraith;
		public List<Score> personalBestHoard;
		public List<Score> personalBestSport;
		public List<Score> personalBestDance;
	}
}
