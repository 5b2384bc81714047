// Stand-in for UnityEngine.SocialPlatforms.Local: a social platform that keeps the progress it is sent, and every player's leaderboard entries in a file (EngineHost.ScoresPath), as a server would, and answers from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine.SocialPlatforms
{
    public class Local : ISocialPlatform
    {
        private class User : ILocalUser
        {
            public string id { get { return "local"; } }
            public string userName { get { return "Player"; } }
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                Debug.Log("Social: signed in as " + userName);
                callback(true);
            }
        }

        private class Score : IScore
        {
            public string board { get; set; }
            public string userID { get; set; }
            public string userName { get; set; }
            public long value { get; set; }
            [JsonIgnore]
            public int rank { get; set; }
        }

        private User user = new User();
        private Dictionary<string, List<Score>> boards;
        private string boardsPath;
        private Dictionary<string, double> progress = new Dictionary<string, double>();

        public ILocalUser localUser { get { return user; } }

        /// <summary>
        /// The leaderboards kept in EngineHost.ScoresPath, read on first use and again when the path changes.
        /// </summary>
        private Dictionary<string, List<Score>> Boards
        {
            get
            {
                if (boards == null || boardsPath != EngineHost.ScoresPath)
                {
                    boardsPath = EngineHost.ScoresPath;
                    boards = new Dictionary<string, List<Score>>();
                    if (File.Exists(boardsPath))
                    {
                        foreach (var entry in JsonSerializer.Deserialize<Score[]>(File.ReadAllText(boardsPath)))
                        {
                            KeepScore(entry.board, entry.userID, entry.userName, entry.value);
                        }
                    }
                }
                return boards;
            }
        }

        private void KeepScore(string leaderboardId, string userId, string userName, long value)
        {
            if (!Boards.TryGetValue(leaderboardId, out var scores))
            {
                scores = new List<Score>();
                boards[leaderboardId] = scores;
            }
            var score = scores.Find(s => s.userID == userId);
            if (score == null)
            {
                scores.Add(new Score { board = leaderboardId, userID = userId, userName = userName, value = value });
            }
            else if (value > score.value)
            {
                score.value = value;
            }
            scores.Sort((a, b) => b.value.CompareTo(a.value));
            for (int i = 0; i < scores.Count; i++)
            {
                scores[i].rank = i + 1;
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            KeepScore(board, user.id, user.userName, score);
            EngineHost.SaveJson(boardsPath, boards.Values.SelectMany(scores => scores).ToList());
            Debug.Log("Social: score " + score + " reported to " + board);
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            this.progress[achievementID] = progress;
            Debug.Log("Social: progress " + progress + " reported for " + achievementID);
            callback?.Invoke(true);
        }

        public void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            Boards.TryGetValue(leaderboardID, out var scores);
            callback(scores == null ? new IScore[0] : scores.ToArray());
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements shown");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Social: leaderboards shown");
            foreach (var board in Boards)
            {
                Debug.Log("Social: " + board.Key + ": " + string.Join(", ", board.Value.Select(score => score.rank + ". " + score.userName + " " + score.value)));
            }
        }
    }
}
