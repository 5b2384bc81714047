/// <summary>
/// Small growable list of tag-to-identifier pins, reused between queries; Clear only resets count
/// and keeps the array.
/// </summary>
public class RestrictedTagIdentifiers
{
	public struct Pair
	{
		public int tag;
		public int identifier;
		public bool hasBeenForced;
	}
	
	// There aren't probaby ever more than a few of these, so lets just use an array
	public Pair[] pairs;
	public int count;
	
	public RestrictedTagIdentifiers()
	{
	}
	
	public void Clear()
	{
		count = 0;
	}
	
	public void AddPair(Pair newPair)
	{
		if(pairs == null)
			pairs = new Pair[20];
			
		if(count == pairs.Length)
		{
			Pair[] oldArray = pairs;
			pairs = new Pair[oldArray.Length * 2];
			oldArray.CopyTo(pairs, 0);
		}
		
		pairs[count++] = newPair;
	}
	
	/// <summary>
	/// Zero tag or identifier means unset and is ignored. The first pair for a tag wins, unless a
	/// forced pair replaces an unforced one; a forced pair is never replaced.
	/// </summary>
	public void AddTagIdentifier(int tag, int identifier, bool forceOnce)
	{
		if(tag != 0 && identifier != 0)
		{ 
			var newPair = new Pair{tag = tag, identifier = identifier, hasBeenForced = forceOnce};
			for(int i = 0; i < count; i++)
			{
				if(pairs[i].tag == tag)
				{
					if(forceOnce && pairs[i].hasBeenForced == false)
						pairs[i] = newPair;
					
					return;
				}
			}

			// OK, Not found, add a new one
			AddPair(newPair);
		}
	}
}
