/*
 * Keeps the ground's cracks in a circular doubly linked list around a sentinel, ordered by
 * ascending maxPos along next. Insertion repositions a crack, renumbers it and every later crack,
 * and resets them. Queries walk the list from one end or the other: overlap and furthest-before
 * scan from the far end, closest-after from the near end. Update draws every crack's countdown
 * outline each frame.
 */
using UnityEngine;

public class Ground : MonoBehaviour 
{
	public static Ground Instance 
	{
		get
		{
			return Game.Instance.ground; 
		}
	}
	/// <summary>
	/// List anchor: loops start at its next or prev and stop on returning to it.
	/// </summary>
	public Crack crackListSentinel = Crack.NewSentinel;

	private int currentChunkIndex = 0;
	private float spawnPos;
	private float moveAwaySpeed;
	public void AddCrackToListInOrder(Crack crack)
	{
		// Unlinking first lets a crack already in the list be re-added to move it. Scanning back
		// from the largest maxPos, it goes after the first crack with a smaller maxPos, so it
		// lands ahead of equal ones, or at the front if none is smaller.
		crack.RemoveFromList();
		float maxPos = crack.maxPos;
		bool inserted = false;
		for (Crack tempCrack = crackListSentinel.prev; tempCrack != crackListSentinel; tempCrack = tempCrack.prev)
		{
			if (maxPos > tempCrack.maxPos)
			{
				crack.InsertAfterCrack(tempCrack);
				inserted = true;
				break;
			}
		}
		if(inserted == false)
			crack.InsertAfterCrack(crackListSentinel);
		// Renumbers from the inserted crack onward. For example, inserting maxPos 7 between cracks
		// 5 and 9 gives it crack 5's index plus one and shifts crack 9's index by one.
		int index = 0;
		if(crack.prevCrack != null)
			index = crack.prevCrack.crackIndex;
		for (Crack tempCrack = crack; tempCrack != crackListSentinel; tempCrack = tempCrack.next)
		{
			index++;
			tempCrack.crackIndex = index;
			tempCrack.ResetCrack();
		}
	}
	// Use this for initialization
	void Start () 
	{

	}

	//if not overlapping, will return null
	public Crack CrackOverlapping(float zPos, float width)
	{
		// Bounds are inclusive, so a crack merely touching the edge counts. Since the scan starts
		// at the far end, the overlapping crack with the largest maxPos is returned.
		float minPos = zPos - width * 0.5f;
		float maxPos = zPos + width * 0.5f;
		for (Crack crack = crackListSentinel.prev; crack != crackListSentinel; crack = crack.prev)
		{
			if(minPos <= crack.maxPos && maxPos >= crack.minPos)
			{
				return crack;
			}
		}
		return null;
	}

	public Crack FurthestCrackBeforePosition(float zPos)
	{
		for (Crack crack = crackListSentinel.prev; crack != crackListSentinel; crack = crack.prev)
		{
			if(crack.maxPos <= zPos)
			{
				return crack;
			}
		}
		return null;
	}


	public float MovementNeededToAvoidAnyCracks(float zPos, float width)
	{
		Crack crack = CrackOverlapping(zPos, width);
		if(crack != null)
		{
			// The sign follows which half of the crack zPos is in. For example, with crack 4..6
			// and zPos 5.5, width 1, the centre is 5, so the result is 6 - 5 = 1, which puts the
			// near edge exactly on 6.
			float cracksCentre = Mathf.Lerp(crack.minPos, crack.maxPos, 0.5f);
			if(zPos > cracksCentre)
			{
				return crack.maxPos - (zPos - width * 0.5f);
			}
			else
			{
				return crack.minPos - (zPos + width * 0.5f);
			}
		}
		return 0;
	}

	public Crack ClosestCrackAfterPosition(float zPos)
	{
		// First crack in order whose far edge is strictly beyond zPos.
		for (Crack crack = crackListSentinel.next; crack != crackListSentinel; crack = crack.next)
		{
			if(crack.maxPos > zPos)
			{
				return crack;
			}
		}
		return null;
	}
	private float currentBipedPos{ get { return transform.InverseTransformPoint(BiPed.InstancePos).z;} }



	void Update()
	{
		for (Crack crack = crackListSentinel.next; crack != crackListSentinel; crack = crack.next)
		{
			crack.DrawCountdownOutline();
		}
	}


	void FixedUpdate ()
	{
	}

	public void ResetCracks()
	{
		for (Crack crack = crackListSentinel.next; crack != crackListSentinel; crack = crack.next)
		{
			crack.ResetCrack();
		}
	}
}
