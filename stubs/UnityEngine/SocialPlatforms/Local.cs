// Stand-in for UnityEngine.SocialPlatforms.Local: a social platform that keeps the scores and progress it is sent and answers from them.
using System;
using System.Collections.Generic;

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
            public string userID { get; set; }
            public string userName { get; set; }
            public long value { get; set; }
            public int rank { get; set; }
        }

        private User user = new User();
        private Dictionary<string, List<Score>> boards = new Dictionary<string, List<Score>>();
        private Dictionary<string, double> progress = new Dictionary<string, double>();

        public ILocalUser localUser { get { return user; } }

        public void KeepScore(string leaderboardId, string userId, string userName, long value)
        {
            if (!boards.TryGetValue(leaderboardId, out var scores))
            {
                scores = new List<Score>();
                boards[leaderboardId] = scores;
            }
            var score = scores.Find(s => s.userID == userId);
            if (score == null)
            {
                scores.Add(new Score { userID = userId, userName = userName, value = value });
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
            boards.TryGetValue(leaderboardID, out var scores);
            callback(scores == null ? new IScore[0] : scores.ToArray());
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements shown");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Social: leaderboards shown");
        }
    }
}
