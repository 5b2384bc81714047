/*
 * Wraps Unity's Social API, activated through the Google Play Games platform, for score reports,
 * achievement progress, a one-time login prompt and asynchronous score downloads. Update must be
 * called regularly: it activates the platform once the game leaves startup or transition-out, then
 * delivers finished downloads. Each download is a ScoreRequestHandle in activeRequests. Its
 * request and score array are held by GC handles until Update sees numScores set and calls back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class Leaderboards
{
	public const int Scores = 0;
	public const int DistanceReached = 1;
	
    [StructLayout(LayoutKind.Sequential)]
    public struct Player
    {
        public FixedString userId;
		public FixedString userName;
        public FixedString firstName;
        public FixedString lastName;

        public long context;

        public int rank;
        public int distance;
        public byte isFriend;
    }

    public enum PlayerScope
    {
        Global,
        Friends,
    }

    public enum TimeScope
    {
        Today,
        Weekly,
        AllTime,
    }

    private static Dictionary<string, Player> players;
    
    private static bool HasInitialised = false;

    public static bool IsAuthenticated
    {
        get
        {
            // True only after initialization, once the single login attempt has finished, and
            // while the platform reports the local user as signed in.
            return HasInitialised && loginAttemptsLeft <= 0 && UnityEngine.Social.localUser.authenticated;
        }
    }
    
	public static void Initialize()
	{
        HasInitialised = true;

        GooglePlayGames.PlayGamesPlatform.Activate();
	}

	/// <summary>
	/// Maps Scores and DistanceReached to platform IDs; any other value gives an empty string.
	/// </summary>
	public static string GetLeaderboardID(int leaderboard)
	{
		if (leaderboard == Scores)
			return "LEADERBOARD_ID_SCORES";
		if (leaderboard == DistanceReached)
			return "LEADERBOARD_ID_DISTANCE";
		return string.Empty;
	}

	public class ScoreRequestHandle
	{
		public GCHandle requestHandle;
		public GCHandle scoreDataHandle;
		public PlayerScore[] scoreData;
		public ScoresRequest request;
		public System.Action<ScoresRequest, PlayerScore[]> callback;
	}
	public static List<ScoreRequestHandle> activeRequests = new List<ScoreRequestHandle>();

	public static void SubmitScore(int leaderboard, long score)
	{
        UnityEngine.Social.ReportScore(score, GetLeaderboardID(leaderboard), success => {
        });
	}
    static bool isAttemptingLogin = false;
    static int loginAttemptsLeft = 3;
    
    public static void PermitLoginView()
    {
        // Only one authentication runs at a time. None starts after the first one completes, since
        // both outcomes zero the remaining attempts.
        if (HasInitialised && !isAttemptingLogin && loginAttemptsLeft > 0)
        {
            isAttemptingLogin = true;
            UnityEngine.Social.localUser.Authenticate((success) => {
                isAttemptingLogin = false;
                if (success)
                {
                    // Disable trying after the 1st one succeeds, so the user can log out if they want
                    loginAttemptsLeft = 0;
                }
                else
                {
                    // no sense trying
                    loginAttemptsLeft = 0;
                }
            });
        }
    }

	public static void ShowUI()
	{
        UnityEngine.Social.ShowLeaderboardUI();
	}

	public static void DownloadScores(int leaderboard, TimeScope timeScope, PlayerScope playerScope, int firstRank, int scoresToGrab, System.Action<ScoresRequest, PlayerScore[]> callback)
	{
		// The platform's kept scores fill the request and its array; Update polls them and calls
		// back. The time scope is not kept by the platform, and other players count as friends in
		// the friends scope.
		var a = new ScoreRequestHandle { request = new ScoresRequest(), scoreData = new PlayerScore[scoresToGrab], callback = callback };
		a.requestHandle = GCHandle.Alloc(a.request);
		a.scoreDataHandle = GCHandle.Alloc(a.scoreData);
		activeRequests.Add(a);
		UnityEngine.Social.LoadScores(GetLeaderboardID(leaderboard), scores => {
			int count = 0;
			foreach (var score in scores)
			{
				bool isLocal = score.userID == UnityEngine.Social.localUser.id;
				var playerScore = new PlayerScore { playerId = new FixedString(score.userID), displayName = new FixedString(score.userName), rank = score.rank, score = (int)score.value, isFriend = (byte)(playerScope == PlayerScope.Friends && !isLocal ? 1 : 0) };
				if (isLocal)
				{
					a.request.localPlayerScore = playerScore;
				}
				// Only entries with rank of at least firstRank fill the array, in the order the
				// platform returns them, up to scoresToGrab. The local player's score is kept even
				// when it doesn't fit.
				if (score.rank >= firstRank && count < scoresToGrab)
				{
					a.scoreData[count++] = playerScore;
				}
			}
			// Setting numScores, even to 0, marks the request as done for Update.
			a.request.numScores = count;
		});
    }

    public static void UnlockAchievement(Achievement achievement)
    {
        UnityEngine.Social.ReportProgress(achievement.androidId, 100.0f, (success) => {
            Debug.Log("Succesfully uploaded achievement " + achievement.id);
        });
    }

	public static void Update()
	{
        if (!HasInitialised && !Game.Instance.IsDoingStartupOrTransitionOut)
        {
            Initialize();
        }
        
        // Walks backwards so RemoveAt doesn't skip the next entry. A request stays listed until
        // its numScores is no longer -1.
        for (int i = activeRequests.Count - 1; i >= 0; i--)
        {
			var a = activeRequests[i];
			if (a.request.numScores >= 0)
			{
				Debug.Log("Got a leaderboard with " + a.request.numScores);
				// The callback runs before the handles are freed and the entry is removed.
				a.callback(a.request, a.scoreData);
				a.requestHandle.Free();
				a.scoreDataHandle.Free();
				activeRequests.RemoveAt(i);
			}
        }
	}
}
