/*
 * Keeps a leaderboard and a personal-best list for each game mode inside a serializable ScoreData,
 * plus each player's running total per mode, which is held only in memory. The topScores and
 * bestScore properties pick the list for Core.game.mode, so every read and write acts on the
 * current mode. Update must run before Add, SetBestScore or GetTotalScore, because it creates
 * scoreData, totalScores and the current mode's inner dictionary, and indexing a missing mode
 * would throw. Add marks a save as pending, and Update later writes scoreData to the XML file that
 * Load reads back.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Fusion
{
    public class Highscores
    {
        /// <summary>
        /// Cap on the leaderboard length: Add trims every entry from index MaxScores onward.
        /// </summary>
        public static int MaxScores = 6;
        /// <summary>
        /// Set by Add and cleared only by a Save that finds a connected device, so while no device
        /// is connected each Update tries the save again.
        /// </summary>
        public static bool saveRequired;

        public static ScoreData scoreData;

        /// <summary>
        /// Update resets this and purpleScore to zero in every mode except Sport, so they only
        /// carry over between frames in Sport.
        /// </summary>
        public static int orangeScore = 0;
        public static int purpleScore = 0;

        /// <summary>
        /// Maps mode to player name to the sum of every score passed to SetBestScore; this is not
        /// part of scoreData, so Save never writes it.
        /// </summary>
        public static Dictionary<GameMode, Dictionary<string, int>> totalScores;

        /// <summary>
        /// Any mode without its own branch falls back to the Normal list.
        /// </summary>
        public static List<Score> topScores
        {
            get
            {
                if (Core.game.mode == GameMode.Normal)
                {
                    return Highscores.scoreData.normalScores;
                }
                else if (Core.game.mode == GameMode.Predator)
                {
                    return Highscores.scoreData.predatorScores;
                }
                else if (Core.game.mode == GameMode.Wraith)
                {
                    return Highscores.scoreData.wraithScores;
                }
                else if (Core.game.mode == GameMode.Hoard)
                {
                    return Highscores.scoreData.hoardScores;
                }
                else if (Core.game.mode == GameMode.Sport)
                {
                    return Highscores.scoreData.sportScores;
                }
                else if (Core.game.mode == GameMode.Dance)
                {
                    return Highscores.scoreData.danceScores;
                }
                return Highscores.scoreData.normalScores;
            }
        }

        public static List<Score> bestScore
        {
            get
            {
                if (Core.game.mode == GameMode.Normal)
                {
                    return Highscores.scoreData.personalBestNormal;
                }
                else if (Core.game.mode == GameMode.Predator)
                {
                    return Highscores.scoreData.personalBestPredator;
                }
                else if (Core.game.mode == GameMode.Wraith)
                {
                    return Highscores.scoreData.personalBestWraith;
                }
                else if (Core.game.mode == GameMode.Hoard)
                {
                    return Highscores.scoreData.personalBestHoard;
                }
                else if (Core.game.mode == GameMode.Sport)
                {
                    return Highscores.scoreData.personalBestSport;
                }
                else if (Core.game.mode == GameMode.Dance)
                {
                    return Highscores.scoreData.personalBestDance;
                }
                return Highscores.scoreData.personalBestNormal;
            }
        }

        /// <summary>
        /// Scans the current mode's personal bests for the first matching name and returns 0 when
        /// the player has none.
        /// </summary>
        public static int GetBestScore(string name)
        {
            foreach (Score score in bestScore)
            {
                if (score.name == name)
                    return score.score;
            }
            return 0;
        }

        public static int GetTotalScore(string name)
        {
            if (totalScores[Core.game.mode].ContainsKey(name))
            {
                return totalScores[Core.game.mode][name];
            }
            return 0;
        }

        /// <summary>
        /// Adds score to the player's total first. It then replaces an existing best only when
        /// score is strictly higher, so a best of 50 followed by a score of 30 keeps 50 while the
        /// total grows by 30. A new name is appended to the end, so this list is not kept sorted.
        /// </summary>
        public static void SetBestScore(string name, int score)
        {
            if (totalScores[Core.game.mode].ContainsKey(name))
            {
                totalScores[Core.game.mode][name] += score; 
            }
            else
            {
                totalScores[Core.game.mode][name] = score;
            }

            for (int i = 0; i < bestScore.Count; i++)
            {
                if (bestScore[i].name == name)
                {
                    if (score > bestScore[i].score)
                        bestScore[i] = new Score(name, score);
                    return;
                }
            }
            bestScore.Add(new Score(name, score));
        }

        public static void Update()
        {
            if (Core.game.mode != GameMode.Sport)
            {
                orangeScore = 0;
                purpleScore = 0;
            }
            if (Highscores.scoreData == null)
                Highscores.scoreData = new ScoreData();
            if (totalScores == null)
                totalScores = new Dictionary<GameMode, Dictionary<string,int>>();
            if (!totalScores.ContainsKey(Core.game.mode))
                totalScores[Core.game.mode] = new Dictionary<string, int>();

            // The write waits until Core.game.boredTimer reaches 2, so a pending save is held
            // until then.
            if (saveRequired && Core.game.boredTimer >= 2f)
                Highscores.Save();
        }

        /// <summary>
        /// The first loop finds the player's existing entry. If the new score is higher, the old
        /// entry is removed and its count refreshed. Otherwise found stops both later steps, so a
        /// player's lower score never enters the board. The second loop inserts before the first
        /// strictly lower score, which keeps the list descending and puts a tie after the older
        /// equal score. For example, adding a new 60 to [90, 70, 40] yields [90, 70, 60, 40].
        /// </summary>
        public static void Add(string name, int score)
        {
            Score newScore = new Score(name, score);

            SetBestScore(name, score);

            bool found = false;
            int count = topScores.Count;
            for (int i = 0; i < count; i++)
            {
                if (topScores[i].name == name)
                {
                    if (score > topScores[i].score)
                    {
                        topScores.Remove(topScores[i]);
                        count = topScores.Count;
                    }
                    else
                    {
                        i = count;
                        found = true;
                    }
                }
            }

            if (!found)
            {
                count = topScores.Count;
                for (int i = 0; i < count; i++)
                {
                    if (score > topScores[i].score)
                    {
                        topScores.Insert(i, newScore);
                        i = count;
                        found = true;
                    }
                }
            }

            // Reached when no lower score exists, so the entry goes last and may be trimmed right
            // away.
            if (!found)
                topScores.Add(newScore);

            while (topScores.Count > Highscores.MaxScores)
                topScores.RemoveAt(Highscores.MaxScores);

            Highscores.saveRequired = true;
        }

        /// <summary>
        /// FileMode.Create overwrites the previous file. The flag stays set when no device is
        /// connected.
        /// </summary>
        public static void Save()
        {
            if (Core.storageDevice != null && Core.storageDevice.IsConnected)
            {
                using (StorageContainer container = Core.storageDevice.OpenContainer("Constrictor"))
                {
                    string filename = Path.Combine(container.Path, "highscores.xml");

                    using (FileStream file = File.Open(filename, FileMode.Create))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ScoreData));
                        serializer.Serialize(file, Highscores.scoreData);
                    }
                }

                Highscores.saveRequired = false;
            }
        }

        /// <summary>
        /// Reads the same container and file name that Save writes. If the file is absent,
        /// scoreData is left unchanged and may stay null until Update creates it.
        /// </summary>
        public static void Load()
        {
            if (Core.storageDevice == null || !Core.storageDevice.IsConnected)
            {
                return;
            }

            using (StorageContainer container = Core.storageDevice.OpenContainer("Constrictor"))
            {
                string filename = Path.Combine(container.Path, "highscores.xml");

                if (File.Exists(filename))
                {
                    using (FileStream file = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ScoreData));
                        Highscores.scoreData = (ScoreData)serializer.Deserialize(file);
                    }
                }
            }
        }
    }
}
