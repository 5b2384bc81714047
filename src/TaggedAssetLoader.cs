/*
 * Spawns one randomly chosen tagged asset under each child transform of this object, treating the
 * children as spawn origins and creating a single origin when there are none. Spawning begins on
 * enable. LoadNextAsset then walks the origins in order, picking an asset and a random placement
 * for each; unless loading instantly, it instantiates at most one asset per frame, once that
 * asset's async load has finished. Disabling destroys what was spawned, so the next enable spawns
 * afresh.
 */
using UnityEngine;

public class TaggedAssetLoader : RandomisedLevelComponent
{
    public struct SpawnState
	{
		public Vector3 offset;
		public Vector3 scale;
		public float assetRandomness;
		public bool spawn;
	}

	public float chanceOfNothing = 0f;
	public Vector3 spawnOffsetMin = Vector3.zero;
	public Vector3 spawnOffsetMax = Vector3.zero;
	public float spawnOffsetGridSize = 0f;
	public Vector3 scaleVariance = Vector3.one;
	public Vector3 chanceOfSwappingAxis = Vector3.zero;
	public bool forceAtLeastOne = false;
	public TagConditionsSerialized  tags;
	
	bool hasMultipleSpawners = false;
	bool hasStartedSpawning = false;
	/// <summary>
	/// Starting as true lets OnEnable, which runs before Start, begin spawning; the later Start
	/// call then does nothing.
	/// </summary>
	bool hasStartedScript = true;
	int currentlySpawningChild = -1, forceOnChild = -1;

	TaggedAsset nextAssetToSpawn;
	SpawnState nextAssetSpawnState;

	void Start()
	{
		hasStartedScript = true;
		BeginSpawningAssets();
	}

	void OnEnable()
	{
		BeginSpawningAssets();
	}
	
	public override void OnDisable()
	{
		if(hasStartedSpawning)
		{
			// Destroy any spawned assets first
			for(int i = 0; i < transform.childCount; i++)
			{
				var newOriginTransform = transform.GetChild(i);
				if(newOriginTransform.transform.childCount > 0)
				{
					Utils.DestroyObject(newOriginTransform.transform.GetChild(0).gameObject, false);
				}
			}
			
			hasStartedSpawning = false;
		}
		
		nextAssetToSpawn = null;
		currentlySpawningChild = 0;
		
		
		base.OnDisable();
	}
	
	
	void BeginSpawningAssets()
	{
		if(hasStartedScript && hasStartedSpawning == false)
		{
			if(transform.childCount == 0)
			{
				var newOrigin = new GameObject("origin");
				newOrigin.transform.SetParent(transform, false);
			}

			hasStartedSpawning = true;
			
			// The draw is made even when forceAtLeastOne is off, so later draws from random do not
			// depend on that flag.
			forceOnChild = random.Next(0, transform.childCount);
			if(forceAtLeastOne == false)
				forceOnChild = -1;
				
			currentlySpawningChild = 0;

			LoadNextAsset(Game.loadThingsInstantly);
		}
	}
	
	void Update()
	{
		if(hasStartedSpawning)
		{
			LoadNextAsset(false);
		}
	}

	public SpawnState GetSpawnState(System.Random rand)
	{
		var result = new SpawnState();
		// The draws happen in a fixed order, so reordering them changes every result for a given
		// seed.
		result.assetRandomness = Utils.NextUnilateral(rand);
		result.spawn = !Utils.NextBool(rand, chanceOfNothing);
		result.scale = Vector3.one;
		for(int axis = 0; axis < 3; axis++)
		{
			// Each axis scales by scaleVariance raised to a random power; with variance 4 and a
			// draw of 0.5 the scale is 2.
			result.scale[axis] *= Mathf.Pow(scaleVariance[axis], Utils.NextUnilateral(rand));
			if(Utils.NextBool(rand, chanceOfSwappingAxis[axis]))
				result.scale[axis] = -result.scale[axis];
		}

		result.offset = Vector3.zero;
		result.offset.x = Mathf.Lerp(spawnOffsetMin.x, spawnOffsetMax.x, Utils.NextUnilateral(rand));
		result.offset.y = Mathf.Lerp(spawnOffsetMin.y, spawnOffsetMax.y, Utils.NextUnilateral(rand));
		result.offset.z = Mathf.Lerp(spawnOffsetMin.z, spawnOffsetMax.z, Utils.NextUnilateral(rand));
		if(spawnOffsetGridSize > 0)
		{
			// Snaps to the grid: 1.3 with size 0.5 becomes round(2.6) times 0.5, which is 1.5.
			result.offset.x = Mathf.Round(result.offset.x / spawnOffsetGridSize) * spawnOffsetGridSize;
			result.offset.y = Mathf.Round(result.offset.y / spawnOffsetGridSize) * spawnOffsetGridSize;
			result.offset.z = Mathf.Round(result.offset.z / spawnOffsetGridSize) * spawnOffsetGridSize;
		}
		
		return result;
	}
	
	void LoadNextAsset(bool instantly)
	{
		while(currentlySpawningChild < transform.childCount)
		{
			if(nextAssetToSpawn == null)
			{
				nextAssetSpawnState = GetSpawnState(random);
				nextAssetToSpawn = TaggedAssets.Instance.FindAssetMatchingTag(nextAssetSpawnState.assetRandomness, tags, transform);
				// The forced origin spawns even when the roll chose nothing, but not when no asset
				// matched.
				if(nextAssetToSpawn == null || (nextAssetSpawnState.spawn == false && forceOnChild != currentlySpawningChild))
				{
					nextAssetToSpawn = null;
					currentlySpawningChild ++;
					continue;
				}
			}
			
			// The chosen asset and its spawn state are kept across frames until its load
			// completes.
			if(instantly == false && nextAssetToSpawn.isAssetLoaded == false)
				return;
		
			if(instantly || nextAssetToSpawn.isAssetLoaded)
			{
				var newOriginTransform = transform.GetChild(currentlySpawningChild);
	
				var newAsset = nextAssetToSpawn.InstantiateAsset() as GameObject;				
				nextAssetToSpawn = null;
				currentlySpawningChild++;
				
				if(newAsset != null)
				{
					// Local values are set before parenting with worldPositionStays false, so they
					// end up relative to the origin.
					newAsset.transform.localPosition = nextAssetSpawnState.offset;
					newAsset.transform.localScale = nextAssetSpawnState.scale;
					
					newAsset.transform.SetParent(newOriginTransform.transform, false);
	
					newAsset.SetActive(true);
					
					if(instantly == false)
						return;
				}
			}
				
			
			
		}
	}
}
