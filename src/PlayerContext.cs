/*
 * Defines a string wrapper with a hash, the request record that score downloads fill, and a player
 * context packed into one ulong. Legs, body and head take a byte each, then one bit holds
 * isFemale, then 14 bits hold the best score.
 */
using System.Runtime.InteropServices;


public struct FixedString
{
	public FixedString(string fromString)
	{
		asString = fromString;
	}

    public string asString { get; private set; }

	public ulong hash
	{
		get
		{
			return asString == null ? 0 : (ulong)asString.GetHashCode();
		}
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class ScoresRequest
{
    /// <summary>
    /// Stays -1 until a download fills it.
    /// </summary>
    public int numScores = -1;
    public int maxRange;
    public PlayerScore localPlayerScore;
}

public struct PlayerContext
{
	public const ulong maxScore = 16384; // 2^14

	public byte legs;
	public byte body;
	public byte head;
	public bool isFemale;
	public ushort bestScore; // The largest score the player has ever gotten

	/// <summary>
	/// Unpacks in the same order asLong packs. For example, 0x010203 gives legs 3, body 2 and head
	/// 1; bestScore comes back modulo 16384.
	/// </summary>
	public PlayerContext(ulong fromLong)
	{
		legs = (byte)(fromLong % 256);
		fromLong /= 256;
		body = (byte)(fromLong % 256);
		fromLong /= 256;
		head = (byte)(fromLong % 256);
		fromLong /= 256;
		isFemale = fromLong % 2 != 0;
		fromLong /= 2;
		bestScore = (ushort)(fromLong % maxScore);
		fromLong /= maxScore;
	}

	public ulong asLong
	{
		get
		{
			ulong ret = 0;
			ulong m = 1;

			ret += legs * m;
			m *= 256;

			ret += body * m;
			m *= 256;

			ret += head * m;
			m *= 256;

			ret += (isFemale ? 1ul : 0) * m;
			m *= 2;

			ret += bestScore * m;
			m *= maxScore;

			return ret;
		}
	}
}
