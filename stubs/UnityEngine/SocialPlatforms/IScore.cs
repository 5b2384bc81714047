// Stand-in for UnityEngine.SocialPlatforms.IScore: one player's score on a leaderboard.
namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
        string userID { get; }
        string userName { get; }
        long value { get; }
        int rank { get; }
    }
}
