/// <summary>
/// One leaderboard entry: the player, their packed PlayerContext, rank and score, and isFriend 1 for
/// a friend, 0 otherwise.
/// </summary>
public struct PlayerScore
{
    public FixedString playerId;
    public FixedString displayName;
    public ulong context;
    public int rank;
    public int score;
    public byte isFriend;
}
