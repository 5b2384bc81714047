/*
 * Each Crack marks a gap in the pavement, from minPos to maxPos along world z, followed by a span
 * of `length` that starts at maxPos; positions come from the owning chunk's z plus
 * localStartPoint. Cracks form a doubly linked list through prev/next, and unused ones are pooled
 * in a circular free list headed by a static sentinel, taken by GetNewCrack and returned by
 * Destroy. StretchCracksToLengthAndAddToList rescales a new run and calls ResetCrack on each
 * crack. SteppedOn and SteppedInBetween turn foot contacts into combos, scoring, coins,
 * checkpoints and speedups, and DrawCountdownOutline draws the combo outline, fills, coin and
 * coffee for each call.
 */
using UnityEngine;
using System;


public class Crack
{
	/// <summary>
	/// Upper end of the lift-foot window; timeNeededToLiftFootBeforeLosingCombo starts from this at
	/// low combos.
	/// </summary>
	public const float MaxTimeBetweenStepsThatAllowsForCombos = 0.7f;
	/// <summary>
	/// Thickness of each outline strip drawn by DrawCountdownOutline, also used as the strips' y
	/// offset.
	/// </summary>
	private const float outlineHeight = 0.0078125f;
	/// <summary>
	/// Height of a slab; DrawMesh lifts everything by this, and minPos falls back to maxPos minus
	/// this when there is no previous crack.
	/// </summary>
	public const float Height = 0.0625f;

	public float length = 1.0f;
	public float width = 1.0f;

    public float yScale = 1.0f;

	public bool wasHitByDeadHead = false;
	public bool steppedBetweenMeAndPrevious = false;
	public bool hasCoin = false;
	public bool isCoinBag = false;

	public Transform chunkTransform;
	public float localStartPoint;

	public Crack prev;
	public Crack next;

	public int stepCount; //0 if haven't stepped on yet
	public float lastSteppedOnAtTime;
	public float firstSteppedOnAtTime;
	public float firstStartedLiftedNextFootAtTime;
	public float firstSteppedOnNextCrackAtTime;
	/// <summary>
	/// Holds the crackIndex of the biped's lastCrackSteppedOver at this crack's first step, or -1
	/// after ResetCrack.
	/// </summary>
	public int indexOfTheNextSteppedOnCrack;

	/// <summary>
	/// When positive, shutterDoorTransitionAmount blends the outline toward 1 over the 0.1 s after
	/// this time.
	/// </summary>
	public float loseComboAtTime = 0.0f;
	public float footFirstLiftedOffAtTime = 0.0f;

	public bool willBeHitByFoot;
	public bool isCrackExplosive;
	public bool isFilledIn;
	public bool hasSpawnedExplosionParticle;

	public Transform middle;

	[NonSerialized]
	public Color currentColor;

	public bool isSpeedupCrack;
	public float explosionStartedAtTime = -1.0f;
	public float collectedSpeedupAtTime = -1.0f;
	
	/// <summary>
	/// Starts at float.MaxValue, which counts as positive, until ResetCrack sets it to 0;
	/// SteppedInBetween stamps it on the cracks of a chain when the combo pays out.
	/// </summary>
	public float cashInAtTime = float.MaxValue; //if nonzero, we've just earned some points for it. This renders cooler
	/// <summary>
	/// Returns 1 s while cashed in; otherwise shrinks from 0.7 s at combo 4 or less to 0.4 s at
	/// combo 10 or more, e.g. combo 7 gives 0.55 s.
	/// </summary>
	public float timeNeededToLiftFootBeforeLosingCombo
	{
		get
		{
			if(cashInAtTime > 0)
			{
				return 1;
			}
			return Mathf.Lerp(MaxTimeBetweenStepsThatAllowsForCombos, 0.4f, Mathf.InverseLerp(4, 10, comboCountOnStep));
		}
	}
	public int comboCountOnStep { get; set; } //if we keep stepping on cracks in quick succession, this combo count will go up, otherwise we'll lose the combo
	/// <summary>
	/// The chain this crack joined, copied from the static g_comboIndex at first step; cracks
	/// sharing it form one unbroken combo.
	/// </summary>
	public int comboIndexOnStep { get; private set; }

	/// <summary>
	/// Negative while pooled or for a sentinel; prevCrack and nextCrack ignore neighbours with a
	/// negative index.
	/// </summary>
	public int crackIndex = -1;

	/// <summary>
	/// Midpoint of the gap between minPos and maxPos, at slab height.
	/// </summary>
	public Vector3 centerOfCrackHole
	{
		get
		{
			return new Vector3(0, Crack.Height, (minPos + maxPos) * 0.5f);
		}
	}

	/// <summary>
	/// Start of the gap: the end of the previous crack's span, or Height before maxPos when there
	/// is none.
	/// </summary>
	public float minPos
	{
		get
		{
			if(prevCrack == null)
			{
				return maxPos - Crack.Height;
			}
			return prevCrack.maxPos + prevCrack.length;
		}
	}

	/// <summary>
	/// Where this crack's span begins in world z; the setter stores it relative to the chunk, so
	/// chunkTransform must be assigned.
	/// </summary>
	public float maxPos
	{
		get
		{
			return chunkTransform.position.z + localStartPoint;
		}
		set
		{
			localStartPoint = value - chunkTransform.position.z;
		}
	}


	/// <summary>
	/// Links this crack right after afterCrack; afterCrack.next must be non-null, as it is in the
	/// circular free list. A null afterCrack does nothing.
	/// </summary>
	public void InsertAfterCrack(Crack afterCrack)
	{
		if(afterCrack != null)
		{
			var prev = afterCrack;
			var next = afterCrack.next;
			
			this.next = next;
			this.prev = prev;
			
			next.prev = this;
			prev.next = this;
		}
	}

	/// <summary>
	/// Unlinks this crack and bridges its neighbours; either neighbour may be null at a list end.
	/// </summary>
	public void RemoveFromList()
	{
		var prev = this.prev;
		var next = this.next;
		
		if(prev != null)
		   prev.next = next;
		
		if(next != null)
		   next.prev = prev;

		this.next = null;
		this.prev = null;
	}
	
	public Crack prevCrack
	{
		get
		{
			if(prev != null && prev.crackIndex >= 0)
			{
				return prev;
			}
			return null;
		}
	}
	
	public Crack nextCrack
	{
		get
		{
			if(next != null && next.crackIndex >= 0)
			{
				return next;
			}
			return null;
		}
	}

	/// <summary>
	/// Empty when freeList.next is the sentinel itself; the sentinel's crackIndex stays -1.
	/// </summary>
	public static Crack freeList = NewSentinel;

	public static Crack NewSentinel
	{
		get
		{
			var crack = new Crack();
			crack.next = crack;
			crack.prev = crack;
			return crack;
		}
	}

	/// <summary>
	/// Takes the first pooled crack or allocates one, clearing only coin, explosive and yScale;
	/// timers and step state are reset later by ResetCrack.
	/// </summary>
	public static Crack GetNewCrack()
	{
		var crack = freeList.next;
		if(crack != freeList)
		{
			crack.RemoveFromList();
		}
		else
		{
			crack = new Crack();
		}
		
		crack.isCrackExplosive = false;
		crack.hasCoin = false;
		crack.isCoinBag = false;
		crack.yScale = 1.0f;
		return crack;
	}

	/// <summary>
	/// Clears state, unlinks the crack and pushes it to the front of the free list. Null is
	/// ignored.
	/// </summary>
	public static void Destroy(Crack crack)
	{
		if(crack != null)
		{
			crack.RemoveFromList();
			crack.hasCoin = false;
			crack.isCoinBag = false;
			crack.isSpeedupCrack = false;
			crack.collectedSpeedupAtTime = -1;
			crack.chunkTransform = null;
			crack.crackIndex = -1;
			crack.explosionStartedAtTime = -1;
			crack.hasSpawnedExplosionParticle = false;
			crack.isFilledIn = false;
			
			crack.InsertAfterCrack(freeList);
		}
	}

	public void OnDisable()
	{
		hasCoin = false;
		isCoinBag = false;
		RemoveFromList();
	}

	public Color desiredColor
	{
		get
		{
			return Color.white;
		}
	}

	/// <summary>
	/// True when position lies within 1.25% of a chunk length of a boundary: 3.01 chunks along
	/// gives fraction 0.01 and true, 2.5 chunks gives false. Floor keeps the fraction in 0..1 for
	/// negative positions too.
	/// </summary>
	public static bool IsCloseToChunkBorder(float position)
	{
		float chunkShiftAmount = position / PersistentLevelChunkPlacer.LengthPerChunk;

		float frac = chunkShiftAmount - Mathf.Floor(chunkShiftAmount);
		float minFrac = 0.0125f;
		return (frac < minFrac || frac > 1.0f - minFrac);
	}

	/// <summary>
	/// Walks from firstCrack through next until null, so the run must end in null rather than loop.
	/// Gaps keep their sizes and every span is scaled by one factor so that the run, plus one
	/// trailing distanceBetweenCracks, measures desiredLength.
	/// </summary>
	public static void StretchCracksToLengthAndAddToList(Crack firstCrack, float desiredLength, float distanceBetweenCracks)
	{
		if(firstCrack != null)
		{
			var startPos = firstCrack.maxPos;
		
			var originalFullLength = 0.0f;
			var originalCrackLength = 0.0f;
			for(var crack = firstCrack; crack != null; crack = crack.next)
			{
				originalCrackLength += crack.length;
				originalFullLength = (crack.maxPos - startPos) + crack.length + distanceBetweenCracks;
			}
			
			var originalDistanceBetweenLength = originalFullLength - originalCrackLength;
			var newDistanceBetweenLength = desiredLength - originalDistanceBetweenLength;
			// Example: spans of 1 at maxPos 0 and 1.5 with spacing 0.5 give full length 3, spans 2
			// and gaps 1; for desiredLength 5 the spans must total 4, so scale is 2.
			var scale = newDistanceBetweenLength / originalCrackLength;
			
			float addUp = 0.0f;


			Crack lastCrack = null;

			Crack followingCrack;
			for(var crack = firstCrack; crack != null; crack = followingCrack)
			{
				// Read before the crack is passed to Ground and reset, so the walk follows the
				// original chain.
				followingCrack = crack.next;

				// Shifts each crack by how much earlier spans grew; in the example the second
				// crack moves from 1.5 to 2.5 and its gap stays 0.5.
				crack.maxPos += addUp;

				var prevLength = crack.length;
				crack.length *= scale;
				addUp += crack.length - prevLength;
				
				if(Game.Instance.GetDistanceForWorldPosition(crack.minPos) <= Inventory.Instance.DistanceReached.Value)
				{
					crack.hasCoin = false; //that way you don't get caught out avoiding easy coins
				}
				
				if(IsCloseToChunkBorder(crack.minPos) || IsCloseToChunkBorder(crack.maxPos + crack.length) || crack.isSpeedupCrack)
				{
					crack.hasCoin = false; //don't show coins close to borders because it Causes rendering issues where the coin goes under the mesh
				}

				// With the coin doubler, about one coin in five becomes a bag, worth 6 when
				// collected.
				if(crack.hasCoin && Game.CoinDoublerOwned)
				{
					crack.isCoinBag = UnityEngine.Random.value < 0.2f;
				}

                Ground.Instance.AddCrackToListInOrder(crack);
				// ResetCrack reads prevCrack to decide isSpeedupCrack, so it runs after the crack
				// is added.
				crack.ResetCrack();


				lastCrack = crack;
			}
		}
	}

	/// <summary>
	/// pos and scale are in chunk space relative to the span start, lifted by Height; any negative
	/// scale axis, which a shrinking outline can produce, skips drawing.
	/// </summary>
	private void DrawMesh(Vector3 pos, Vector3 scale, MaterialPropertyBlock color)
	{
		pos.y += Height;
		if(scale.x >= 0 && scale.y >= 0 && scale.z >= 0)
		{
			var matrix = chunkTransform.localToWorldMatrix * Matrix4x4.TRS(Vector3.forward * localStartPoint, Quaternion.identity, Vector3.one);
			matrix *= Matrix4x4.TRS(pos, Quaternion.identity, scale);

			Graphics.DrawMesh(GlobalReferences.Instance.PavementMesh, matrix, GlobalReferences.Instance.levelMaterial, (int)Layers.World, null, 0, color, false);
		}
	}

	/// <summary>
	/// Shown combo is the step combo minus 2, so 1 and 2 show 0 and 5 shows 3. A crack not yet
	/// stepped on, whose previous crack was, shows what its step would earn: the previous combo
	/// plus 1.
	/// </summary>
	public int currentComboNumber
	{
		get
		{
			int comboNum = comboCountOnStep;
			if(prevCrack != null && prevCrack.stepCount > 0 && comboNum == 0)
			{
				comboNum = prevCrack.comboCountOnStep + 1; //we've reached this crack, but the player hasn't collected the combo yet
			}


			var minCombo = 2;

			if(comboNum > minCombo)
			{
				comboNum -= minCombo;
			}
			else if(comboNum > 0)
			{
				comboNum = 0;
			}
			
			return comboNum;
		}
	}

	/// <summary>
	/// Shown combo 3 gives 2 points, 6 gives 3, up to 6 at 15 and beyond; any combo not a multiple
	/// of 3 gives 1.
	/// </summary>
	public int currentPointsValueNumber
	{
		get
		{
			var comboNum = currentComboNumber;
			if(comboNum > 0 && comboNum % 3 == 0)
			{
				return Mathf.Min(6, 1 + currentComboNumber/3);
			}
			
			return 1;
		}
	}
	
	public Color currentComboColor
	{
		get
		{
			return Game.Instance.GetColorForCombo(currentComboNumber);
			
		}
	}
	
	private UnityEngine.MaterialPropertyBlock outlineColourPropertyBlock;
	private UnityEngine.MaterialPropertyBlock numberColourPropertyBlock;

	/// <summary>
	/// 1 means closed, 0 fully open, and values down to -1 shrink the side strips in
	/// DrawCountdownOutline. After a cash-in it flashes to 1 in the later half of each third of a
	/// second from 0.25 s, and stays 1 after 1 s.
	/// </summary>
	public float shutterDoorTransitionAmount
	{
		get
		{
			if(cashInAtTime > 0)
			{
				var timeSince = Time.time - cashInAtTime;
				if(timeSince > 0.25f)
				{ 
					if(timeSince > 1.0f || (timeSince * 3.0f) % 1.0f > 0.5f)
					{
						return 1.0f;
					}
				}
			}

			if(currentComboNumber == 0 || willBeHitByFoot)
			{
				return 1.0f;
			}
			float inAmt = 1.0f;
			
			var next = nextCrack;
			
			//if i've been stepped on, sit back
			
			if(stepCount > 0) 
			{
				// Without a stepped-on next crack the clock runs on, so inAmt rises from -1 to 0
				// within 0.1 s of the first step; once the next crack is stepped, it freezes at
				// the time between the two steps.
				var nextTime = Time.time;
				if(next != null && next.stepCount > 0)
				{
					nextTime = next.firstSteppedOnAtTime;
				}

				var timeSinceIRanIn = nextTime -  firstSteppedOnAtTime;
				inAmt = Mathf.Lerp(0.0f, -1.0f, Mathf.InverseLerp(0.1f, 0.0f, timeSinceIRanIn));

			}
			

			// When the next crack continues this chain, ease back toward 0 over 0.1 s from its
			// step.
			if(next != null && next.stepCount > 0 && next.comboIndexOnStep == comboIndexOnStep)
			{
				inAmt = Mathf.Lerp(inAmt, 0.0f, Mathf.InverseLerp(0.0f, 0.1f, Time.time - next.firstSteppedOnAtTime));
			}
			
			// A lost combo closes the outline toward 1; after a cash-in the clock stops at
			// cashInAtTime.
			if(loseComboAtTime > 0)
			{
				var time = Time.time;
				if(cashInAtTime > 0)
				{
					time = cashInAtTime;
				}

				inAmt = Mathf.Lerp(inAmt, 1.0f, Mathf.InverseLerp(loseComboAtTime, loseComboAtTime + 0.1f, time));
			}
			if(cashInAtTime > 0)
			{
				inAmt = Mathf.Lerp(inAmt, 0.0f, Mathf.InverseLerp(cashInAtTime, cashInAtTime + 0.1f, Time.time));
			}
			return inAmt;
		}
	}

	/// <summary>
	/// Graphics.DrawMesh renders only for the current frame, so this must run every frame to stay
	/// visible. The outline comes from shutterDoorTransitionAmount; then one fill is chosen in the
	/// order filled-in, explosive, death warning, followed by coin and coffee.
	/// </summary>
	public void DrawCountdownOutline()
	{
		// Eases currentColor 15% toward white on each call.
		currentColor = Color.Lerp(currentColor, desiredColor, 0.15f);

		var countdown = shutterDoorTransitionAmount;


		var pointsValue = currentPointsValueNumber;


		var color = currentComboColor;
		
		var comboNumber = currentComboNumber;

		// True for shown combos 1, 4, 7 and so on; it adds a bar at the near end of the span.
		var divisibleBy3 = (comboNumber - 1) % 3 == 0;

		// More than 1 point adds a bar at the far end of the span.
		var firstHalf = pointsValue > 1;

		if(pointsValue > 0)
		{
			if(outlineColourPropertyBlock == null){
				outlineColourPropertyBlock = new MaterialPropertyBlock();
			}
			outlineColourPropertyBlock.SetColor("_Color", color);
		}


		
		var height = outlineHeight;
		
		var strength = 0.125f;

		// On cash-in the strips thicken from 0.125 to half the width over 0.1 s.
		if(cashInAtTime > 0)
		{
			strength = Mathf.Lerp(strength, width*0.5f, Mathf.InverseLerp(cashInAtTime, cashInAtTime + 0.1f, Time.time));
		}


		// At -1 or below no outline is drawn; between -1 and 0 the side strips grow along z toward
		// 0, e.g. -0.25 draws them at 75% of length.
		if(countdown <= -1)
		{
			//nothing
		}
		else if(countdown < 0)
		{
			countdown = Mathf.Clamp01(1.0f + countdown);
			
			var lineShrinkSize = new Vector3(strength, height, length * countdown);
			
			var offsetBot = new Vector3(width * 0.5f - lineShrinkSize.x * 0.5f, height, 0);
			var offsetTop = offsetBot;
			offsetTop.x *= -1;

			this.DrawMesh(offsetBot, lineShrinkSize, outlineColourPropertyBlock);
			this.DrawMesh(offsetTop, lineShrinkSize, outlineColourPropertyBlock);

			
			if(divisibleBy3)
			{
				var min = Mathf.Min(strength, length * 0.5f);
				
				var lineWideSize = new Vector3(width - min * 2, height, Mathf.Min(min, length * countdown));

				var offset = new Vector3(0, height, 0);
				
				this.DrawMesh(offset, lineWideSize, outlineColourPropertyBlock);

			}
			if(firstHalf)
			{
				var min = Mathf.Min(length * 0.5f, strength);
				var offset = new Vector3(0, height, length - min);
				
				// This depth stays negative until the strips pass length minus min, so DrawMesh
				// skips the far bar until then.
				var lineWideSize = new Vector3(width - min * 2, height, length * countdown - (length - min));
				this.DrawMesh(offset, lineWideSize, outlineColourPropertyBlock);
			}
		}
		else if(countdown < 1)
		{
			// From 0 up to 1 the strips keep full length and thin as countdown rises: 1 minus
			// countdown scales their width, so 0.25 gives 75%. divisibleBy3Amount goes from 0 at 1
			// to 1 at 0.75.
			float divisibleBy3Amount = Mathf.InverseLerp(1.0f, 0.75f, countdown);

			countdown = Mathf.InverseLerp(1.0f, 0.0f, countdown);
			
			
			var lineShrinkSize = new Vector3(countdown * strength, height, length);
			var offsetBot = new Vector3(width * 0.5f - lineShrinkSize.x * 0.5f, height, 0);
			
			var offsetTop = offsetBot;
			offsetTop.x *= -1;
			
			
			var lineMin = Mathf.Min(length * 0.5f, strength);
			
			var lineWideSize = new Vector3(width - lineMin * 2 * countdown, height, lineMin * countdown);

			var offset = new Vector3(0, height, 0);

			var offset2 = new Vector3(0, height, length - lineWideSize.z);
			
			this.DrawMesh(offsetBot, lineShrinkSize, outlineColourPropertyBlock);
			this.DrawMesh(offsetTop, lineShrinkSize, outlineColourPropertyBlock);
			
			
			if(divisibleBy3)
			{
				this.DrawMesh(offset, lineWideSize, outlineColourPropertyBlock);
			}
			if(firstHalf)
			{
				this.DrawMesh(offset2, lineWideSize, outlineColourPropertyBlock);
			}
			


			if(divisibleBy3Amount > 0 && pointsValue > 1)
			{
				divisibleBy3Amount = divisibleBy3Amount*divisibleBy3Amount;

				var numberColor = color;
				
				float recentlySteppedOnAmt = 0.0f;
				if(stepCount > 0)
				{
					var timeSince = Time.time - firstSteppedOnAtTime;

					var extra = Mathf.InverseLerp(0.25f, 0.0f, timeSince);

					recentlySteppedOnAmt = extra; // lerp up
					divisibleBy3Amount *= Mathf.Pow(1.4f, extra);
				}

				if(divisibleBy3Amount > 0 && recentlySteppedOnAmt < 1.0f)
				{
					numberColor = Color.Lerp(numberColor, UnityEngine.Color.white, recentlySteppedOnAmt);
					if(numberColourPropertyBlock == null){
						numberColourPropertyBlock = new MaterialPropertyBlock();
					}
					numberColourPropertyBlock.SetColor("_Color", numberColor);
				}
			}
		}

		MaterialPropertyBlock currentColorBlock = null;

		// Shared static blocks are created on first use and keep fixed colours.
		if(failColorPropertyBlock == null)
		{
			failColorPropertyBlock = new MaterialPropertyBlock();
			failColorPropertyBlock.SetColor("_Color", UnityEngine.Color.red);
		}
		if(tntFontColorPropertyBlock == null)
		{
			tntFontColorPropertyBlock = new MaterialPropertyBlock();
			tntFontColorPropertyBlock.SetColor("_Color", UnityEngine.Color.yellow);
		}
		if(filledInColorPropertyBlock == null)
		{
			filledInColorPropertyBlock = new MaterialPropertyBlock();
			filledInColorPropertyBlock.SetColor("_Color", new UnityEngine.Color(0.9f, 0.9f, 0.9f, 1.0f));
		}
		
		bool warning = false;
		
		// After a death, cracks stepped between flash red for 0.75 s of unscaled time, lit in the
		// first 0.125 s of each 0.25 s: three flashes.
		if(steppedBetweenMeAndPrevious && Game.Instance.HasPlayerDied)
		{
			var timeSinceDeath = BiPed.Instance.unscaledTimeSinceDeath;
			if(timeSinceDeath < 0.75f)
			{
				if(timeSinceDeath % 0.25f < 0.125f)
				{
					warning = true;
				}
			}
		}
		if(isFilledIn)
		{
			currentColorBlock = filledInColorPropertyBlock;
		}
		else if(isCrackExplosive)
		{
			var amo = 0.0f;
			if(explosionStartedAtTime >= 0)
			{
				amo = Game.unscaledTime - explosionStartedAtTime;
			}
			
			// Detonation comes 0.5 s after Explode, once only.
			if(amo >= 0.5f && hasSpawnedExplosionParticle == false)
			{
				if(Game.Instance.isDoingDeathSlowdown)
				{
					//This means we'll be able to see the chunk exploding as we transition to the death state
					explosionStartedAtTime = Game.unscaledTime - 0.75f;
				}
				else
				{
					// Centred on the gap midpoint at x 0, y 0.
					var explosionCenter = Vector3.forward * (minPos + maxPos) * 0.5f;

					hasSpawnedExplosionParticle = true;
					
					GameObject.Instantiate(GlobalReferences.Instance.ExplosionParticle, explosionCenter, GlobalReferences.Instance.ExplosionParticle.transform.localRotation);
					
					foreach(var body in BiPed.Instance.allBodies)
					{
						if(body.properties.canBeExploded)
						{
							
							// Force 1000, cut by a quarter for bodies whose parentSlice is the
							// BiPed itself, times mass^0.9: mass 10 gives about 7943, or 5957 on
							// the BiPed.
							var localPower = 1000.0f;
							if(body.parentSlice == BiPed.Instance)
							{
								localPower *= 0.75f;
							}
							
							localPower *= Mathf.Pow(body.body.mass, 0.9f);

							body.body.AddExplosionForce(localPower, explosionCenter, 6.0f, 0.5f);
						}
						
						// Every body becomes non-kinematic, including those not pushed.
						body.isKinematic = false;
					}
				}
			}
			
			
			// Until detonation the gap is filled red with yellow glyphs, the two colours swapping
			// every 0.125 s.
			if(hasSpawnedExplosionParticle == false)
			{
				currentColorBlock = failColorPropertyBlock;
				
				var tntFont = PCFFont.Instance.ReferenceMesh(84);
				
				var tntFontFlip = PCFFont.Instance.ReferenceMesh(78);
				
				var tntColor = tntFontColorPropertyBlock;
				
				//flicker on and off at certain rate
				if((amo + 0.251f) % 0.25f > 0.125f)
				{
					Utils.Swap(ref currentColorBlock, ref tntColor);
				}
				
				
				if(tntFont != null && tntFontFlip != null)
				{
					// Glyphs lie flat (90° about x) at 0.033 scale over the gap midpoint; the
					// first and third use the same mesh, shifted 9 units left and right in glyph
					// space, with the other between them.
					var tntTransform = Matrix4x4.TRS(new Vector3(0, Height, (maxPos + minPos) * 0.5f), Quaternion.Euler(90,0,0), Vector3.one * 0.033f);
					
					var tntSublocalTransform1 = Matrix4x4.TRS(-tntFont.bounds.center - Vector3.right * 9 - Vector3.forward * tntFont.bounds.size.z * 0.5f, Quaternion.identity, Vector3.one);
					
					var tntSublocalTransform2 = Matrix4x4.TRS(-tntFontFlip.bounds.center - Vector3.forward * tntFontFlip.bounds.size.z * 0.5f, Quaternion.identity, Vector3.one);
					
					var tntSublocalTransform3 = Matrix4x4.TRS(-tntFont.bounds.center + Vector3.right * 9 - Vector3.forward * tntFont.bounds.size.z * 0.5f, Quaternion.identity, Vector3.one);
					
					Graphics.DrawMesh(tntFont, tntTransform * tntSublocalTransform1, PCFFont.Instance.sharedMaterial_Flyback, (int)Layers.Ground, null, 0, tntColor, UnityEngine.Rendering.ShadowCastingMode.On, true);
					Graphics.DrawMesh(tntFontFlip, tntTransform * tntSublocalTransform2, PCFFont.Instance.sharedMaterial_Flyback, (int)Layers.Ground, null, 0, tntColor, UnityEngine.Rendering.ShadowCastingMode.On, true);
					Graphics.DrawMesh(tntFont, tntTransform * tntSublocalTransform3, PCFFont.Instance.sharedMaterial_Flyback, (int)Layers.Ground, null, 0, tntColor, UnityEngine.Rendering.ShadowCastingMode.On, true);
					
				}
			}
		}
		else if(warning)
		{
			currentColorBlock = failColorPropertyBlock;
		}
		

		// The fill sits size behind the span start with depth size, at the average of this and the
		// previous crack's width.
		if(currentColorBlock != null)
		{
			var size = maxPos - minPos;
			
			
			var prev = this.prevCrack;
			float prevWidth = prev != null ? prev.width : width;
			var halfWidth = (width + prevWidth) * 0.5f;
			
			DrawMesh(new Vector3(0,0,-size), new Vector3(halfWidth, Height, size), currentColorBlock);
		}
		

		{
			if(hasCoin)
			{
				var mesh = GlobalReferences.Instance.CoinMesh;
				var mat = GlobalReferences.Instance.CoinFlybackMaterial;
				if(isCoinBag)
				{
					mesh = GlobalReferences.Instance.CoinBagMesh;
				}
				Graphics.DrawMesh(mesh, coinPos, coinRotation, mat, (int)Layers.Default, null, 0, null, false, false);
			}


			if(isSpeedupCrack)
			{
				float timeSinceCollected = 0.0f;
				// Speedups below maxPos 20, or after a death in the same 20-unit bracket as the
				// distance reached, count as collected, stamped with the last death time (at least
				// 0.01 so it reads as set).
				if(maxPos < 20 || Game.Instance.HasPlayerDied && (int)Inventory.Instance.DistanceReached/20 == Game.Instance.GetDistanceForWorldPosition(maxPos)/20)
				{
					if(collectedSpeedupAtTime < 0)
					{
						collectedSpeedupAtTime = Mathf.Max(Game.Instance.playerLastDiedAtTime, 0.01f);
					}
				}
				if(collectedSpeedupAtTime >= 0)
				{
					timeSinceCollected = Game.unscaledTime - collectedSpeedupAtTime;
				}
				// Coffee shows until 0.3 s after collection, spinning 180° per second, its scale
				// input falling from 1 to 0; an uncollected speedup keeps timeSinceCollected at 0.
				if(timeSinceCollected < 0.3f)
				{
					var mesh = GlobalReferences.Instance.CoffeeMesh;
					
					var mat = GlobalReferences.Instance.flybackCharacterMaterial;
					
					var transform = Matrix4x4.TRS(coffeePos, Quaternion.Euler(0.0f, Time.time * 180, 0), Game.Instance.mainButtons.GetScaleForInAmount(Mathf.InverseLerp(0.3f, 0.0f, timeSinceCollected)));
					
					Graphics.DrawMesh(mesh, transform, mat, (int)Layers.Ground, null, 0, null, true, true);
				}
				
			}
		}
	}

	/// <summary>
	/// Shared by every crack and created once in DrawCountdownOutline.
	/// </summary>
	private static MaterialPropertyBlock failColorPropertyBlock = null;
	private static MaterialPropertyBlock tntFontColorPropertyBlock = null;

	private static MaterialPropertyBlock filledInColorPropertyBlock = null;

	
	private Vector3 coinPos
	{
		get
		{
			// Middle of the span, just above the slab surface.
			return new Vector3(0.0f, Crack.Height + 0.025f, maxPos + length * 0.5f);
		}
	}
	
	private Vector3 coffeePos
	{
		get
		{
			// Bobs 1/32 around 0.3 above the coin, one cycle every 2 s.
			return coinPos + Vector3.up * (0.3f + Mathf.Cos(Time.time * Mathf.PI) * 1.0f/32.0f);
		}
	}

	public Matrix4x4 localChunkTransformMatrix
	{
		get
		{
			// Slab transform in chunk space: at localStartPoint, scaled to width, Height times
			// yScale, and length.
			return Matrix4x4.TRS(new Vector3(0.0f, Crack.Height, localStartPoint), Quaternion.identity, new Vector3(width, Crack.Height * yScale, length));
		}
	}

	Quaternion coinRotation
	{
		get
		{
			return Quaternion.identity;
		}
	}

    /// <summary>
    /// Returns a placed crack to its unstepped state. A crack is a speedup when its maxPos and the
    /// previous one's, divided by 20, round differently: 29 and 31 give 1 and 2, so the crack at 31
    /// is one, while 19 and 21 both give 1. Speedup cracks carry no coin.
    /// </summary>
    public void ResetCrack()
    {
        isSpeedupCrack = false;
        if (prevCrack != null)
        {
            isSpeedupCrack = Mathf.RoundToInt(prevCrack.maxPos / 20f) != Mathf.RoundToInt(maxPos / 20f);
        }
        if (isSpeedupCrack)
        {
            hasCoin = false;
        }
        isFilledIn = false;

        lastSteppedOnAtTime = 0.0f;
        firstSteppedOnAtTime = 0.0f;
        firstStartedLiftedNextFootAtTime = 0.0f;
        firstSteppedOnNextCrackAtTime = 0.0f;
        loseComboAtTime = 0.0f;
        footFirstLiftedOffAtTime = 0.0f;
        // Zero replaces the float.MaxValue start, so cash-in tests read false until a combo pays
        // out.
        cashInAtTime = 0.0f;
        wasHitByDeadHead = false;
        comboCountOnStep = 0;
		comboIndexOnStep = 0;
        stepCount = 0;
        indexOfTheNextSteppedOnCrack = -1;
        steppedBetweenMeAndPrevious = false;
        willBeHitByFoot = false;
        explosionStartedAtTime = -1.0f;
        hasSpawnedExplosionParticle = false;


        if (middle != null)
        {
            middle.localScale = new Vector3(width, Height, length);
            middle.localPosition = Vector3.up * Height;
        }

        currentColor = desiredColor;
    }

    /// <summary>
    /// Only the first call starts the timer and plays the buzz; DrawCountdownOutline detonates 0.5
    /// s later.
    /// </summary>
    public void Explode()
    {
        if (explosionStartedAtTime < 0)
        {
            explosionStartedAtTime = Game.unscaledTime;

            Utils.PlayUI(GlobalReferences.Instance.tntBuzz, 0.7f);
        }
    }

    public void UpdateExplosion()
    {
    }

    /// <summary>
    /// Filled-in cracks ignore feet.
    /// </summary>
    public void SteppedOn(Foot foot)
    {
        if (!isFilledIn)
        {
            foot.biPed.FootTouchedCrack(foot, this);

            steppedBetweenMeAndPrevious = true;

            if (isCrackExplosive)
            {
                Explode();
            }
        }
    }

    /// <summary>
    /// The first call after ResetCrack sets up combo, scoring and coin; every call counts a step,
    /// and any call after the first loses the combo.
    /// </summary>
    public void SteppedInBetween(Foot foot)
    {
        lastSteppedOnAtTime = Time.time;

        var inventory = Inventory.Instance;

        // Reached distance is divided by 20 before and after being pushed to just past the next
        // crack's start; a difference means this step crossed a checkpoint.
        var distanceBefore = inventory.DistanceReached.Value / 20;
        if (nextCrack != null)
        {
            inventory.DistanceReached.SetMax(Game.Instance.GetDistanceForWorldPosition(nextCrack.maxPos + 0.05f));
        }
        var distanceAfter = inventory.DistanceReached.Value / 20;

        if (stepCount == 0)
        {
            firstSteppedOnAtTime = Time.time;

            if (foot.biPed.lastCrackSteppedOver != null )
            {
                indexOfTheNextSteppedOnCrack = foot.biPed.lastCrackSteppedOver.crackIndex;
                foot.biPed.lastCrackSteppedOver.firstSteppedOnNextCrackAtTime = Time.time;

            }

            // The chain continues only if the previous crack was stepped exactly once, its combo
            // isn't lost, and this step isn't failed (this or the next crack about to be hit by a
            // foot, or a fallen biped); otherwise a new chain takes a fresh g_comboIndex.
            comboCountOnStep = 1;

            var prevIsFailedStep = willBeHitByFoot || nextCrack != null &&  nextCrack.willBeHitByFoot || foot.biPed.hasFallenOver;

            if(prevCrack != null && prevCrack.stepCount == 1 && prevIsFailedStep == false && prevCrack.loseComboAtTime <= 0)
            {
                comboCountOnStep = prevCrack.comboCountOnStep + 1;
            }

            if(comboCountOnStep == 1)
            {
                foot.biPed.LoseCombo();
                
				g_comboIndex++;
            }
			comboIndexOnStep = g_comboIndex;

            // Scoring waits until reached distance passes 20. When the shown combo pays more than
            // 1 point, each earlier crack of this chain not yet cashed in is stamped, and the
            // extra goes to Score: step combo 5 shows 3, worth 2, so GiveCombo gets 1.
            if (prevIsFailedStep == false && inventory.DistanceReached.Value > 20)
            {
                if (currentPointsValueNumber > 1)
                {
                    for (var crack = this; crack != null && crack.comboIndexOnStep == this.comboIndexOnStep && crack.cashInAtTime == 0; crack = crack.prevCrack)
                    {
                        crack.cashInAtTime = Time.time;
                    }
                    
                    Score.Instance.GiveCombo(currentPointsValueNumber - 1, currentComboNumber, maxPos + length);
                }

                Score.Instance.AddStep(1);
            }

            if (hasCoin)
            {
                Game.Instance.AddCollectedCoin(coinPos, coinRotation, Coin.Destination.CoinCounter_MainMenu, isCoinBag ? 6 : 1, 0.05f, true, true);
                
                hasCoin = false;
            }
        }
        foot.biPed.lastCrackSteppedOver = this;

        stepCount++;

        // stepCount counts every contact, so a second landing on the same crack loses the combo.
        if (stepCount != 1)
        {
            foot.biPed.LoseCombo();
        }


        if (distanceBefore != distanceAfter)
        {
            if(comboIndexOnStep > 1)
            {
                // hitPerfect is set when the chain reaches back to a crack outside the bracket
                // being left, meaning one unbroken combo covered that whole 20-unit section; that
                // extends the gold streak, otherwise it resets to 0.
                bool hitPerfect = false;
                
				for(var crack = this; crack != null && crack.comboIndexOnStep == comboIndexOnStep; crack = crack.prevCrack)
                {
                    var dist = Game.Instance.GetDistanceForWorldPosition(crack.minPos - 0.05f) / 20;
                    if(dist != distanceBefore)
                    {
                        hitPerfect = true;
                        break;
                    }
                }
                


                inventory.LastLevelRank.Value = hitPerfect ? 1 : 0;

                if(hitPerfect)
                {
                    inventory.CurrentGoldCheckpointsInARow.Value++;
                    inventory.BestGoldCheckpointsInARow.SetMax(inventory.CurrentGoldCheckpointsInARow.Value);
                }
                else
                {
                    inventory.CurrentGoldCheckpointsInARow.Value = 0;
                }
            }

            Game.Instance.otherPlayers.CheckShouldSpawnNextDancer();
        }

        // The speedup fires once, until Destroy clears collectedSpeedupAtTime; that time also
        // drives the coffee fade in DrawCountdownOutline.
        if (isSpeedupCrack && collectedSpeedupAtTime < 0)
        {
            Game.Instance.DoSpeedup();
            collectedSpeedupAtTime = Game.unscaledTime;

            if (GlobalReferences.Instance.CoffeeCollectParticle != null)
            {
                GameObject.Instantiate(GlobalReferences.Instance.CoffeeCollectParticle, coffeePos, Quaternion.Euler(-90, 0, 0));
            }

        }
    }

    /// <summary>
    /// Keeps only the first time; 0 means unset after ResetCrack.
    /// </summary>
    public void StartedLiftingNextFoot()
    {
        if (firstStartedLiftedNextFootAtTime <= 0)
        {
            firstStartedLiftedNextFootAtTime = Time.time;
        }
    }
    

    /// <summary>
    /// Shared by every crack and incremented before each new chain, so the first chain gets index
    /// 2.
    /// </summary>
    static int g_comboIndex = 1;
}
