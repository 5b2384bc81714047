using UnityEngine;

/// <summary>
/// Struct enumerator for foreach without allocation; walks the root slice, then body slice, then
/// head slice.
/// </summary>
public struct AllBodiesEnumerator
{
	private BiPed biPed;
	private int currentTypeIndex;
	private int currentBodyIndex;
	
	public AllBodiesEnumerator(BiPed _biPed)
	{
		biPed = _biPed;
		currentTypeIndex = 0;
		// Starts at -1 because MoveNext increments before the first read.
		currentBodyIndex = -1;
	}
	
	public CharacterSlice currentSlice
	{
		get
		{
			if(biPed != null)
			{
				if(currentTypeIndex == 0) return biPed;
				if(currentTypeIndex == 1) return biPed.desiredBodySlice;
				if(currentTypeIndex == 2) return biPed.desiredHeadSlice;
			}
			return null;
		}
	}
	
	public CharacterRigidbody Current
	{
		get
		{
			CharacterSlice slice = currentSlice;
			if(slice != null && currentBodyIndex >= 0 && currentBodyIndex < slice.bodies.Count)
			{
				return slice.bodies[currentBodyIndex];
			}
			return null;
		}
	}
	
	public void Reset()
	{
		currentTypeIndex = 0;
		currentBodyIndex = -1;
	}
	
	public bool MoveNext()
	{
		while(currentTypeIndex < 3)
		{
			++currentBodyIndex;
			CharacterSlice slice = currentSlice;
			// A missing slice counts as zero bodies, so iteration moves on instead of stopping.
			int bodyCount = slice != null ? slice.bodies.Count : 0;
			if(currentBodyIndex < bodyCount) return true;
			
			// Reset to -1 so the next slice starts at index 0 after the increment.
			currentBodyIndex = -1;
			++currentTypeIndex;
		}
		return false;
	}
}

public struct AllBodies
{
	public BiPed biPed;
	
	public AllBodiesEnumerator GetEnumerator()
	{
		//This func is added so this struct can be used to iterate all the bodies of a biped with a foreach loop.
		return new AllBodiesEnumerator(biPed);
	}
	
	public static AllBodies ForBiPed(BiPed biPed)
	{
		return new AllBodies{biPed = biPed};
	}
}
