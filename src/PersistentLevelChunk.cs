/*
 * Builds one level chunk from a prefab hierarchy a step at a time, using creationStack as an
 * explicit depth-first stack so the work can be spread across frames. Each CreateNextItem call
 * visits one node: tagged loaders pick a child asset by tag, box colliders go to BoxManager,
 * static meshes are queued into BakedMesh bins keyed by grid cell, material and shadow flags, and
 * nodes with other components are instantiated whole under dynamicObjects. Once the stack empties,
 * isFullyCreated is set and each later call combines one bin into a single mesh. Init must run
 * first, and Destroy releases what the chunk made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class PersistentLevelChunk
{
	public Transform baseTransform;
	public Transform dynamicObjects;
	public Transform boxes;

	public List<BakedMesh> bakedMeshes;

	/// <summary>
	/// Used for pavement cracks and loader spawn rolls; the placer seeds it from the chunk index,
	/// so the same draws in the same order rebuild the same chunk.
	/// </summary>
	public System.Random rand;
	/// <summary>
	/// Tag restrictions in force for the current node. Entries added while visiting a node or
	/// making its children are dropped when that node pops, because count is reset to the node's
	/// saved restrictedTagsCount.
	/// </summary>
	public RestrictedTagIdentifiers restrictedTags = new RestrictedTagIdentifiers();

	/// <summary>
	/// Must be set before Init, which seeds RandomisedLevelComponent from it.
	/// </summary>
	public int chunkIndex = 0;

	/// <summary>
	/// Index of the next bin to turn into a GameObject once traversal is done.
	/// </summary>
	private int bakedMeshesCreated = 0;
	public bool isFullyCreated = false;

	/// <summary>
	/// Lowest and highest crackIndex among cracks made by every pavement placer in the chunk;
	/// Destroy walks nextCrack from the first to the last.
	/// </summary>
	public Crack firstCrack;
	public Crack lastCrack;

	public PersistentLevelChunkPlacer.EnvironmentType startEnviron;
	public PersistentLevelChunkPlacer.EnvironmentType endEnviron;

	/// <summary>
	/// Bake grid size: MeshesLong cells of 4 units along z and MeshesWide cells of 12 units along
	/// -x. MeshesLong is also the number of chunks that share a camera.
	/// </summary>
	public const int MeshesLong = 5;
	public const int MeshesWide = 3;

	/// <summary>
	/// Mesh parts that share a grid cell, material and shadow flags; CreateNextItem later combines
	/// them into one renderer.
	/// </summary>
	public class BakedMesh
	{
		public int xPos;
		public int yPos;
		public Material material;
		public MeshFilter filter;
		public MeshRenderer renderer;
		public Transform transform;
		public bool noShadowsCast = false;
		public bool noShadowsRecieved = false;

		public List<CombineInstance> meshes = new List<CombineInstance>();
	}

	public int currentStackDepth = 0;

	/// <summary>
	/// One pending node of the depth-first walk; transform is its matrix in chunk space, the
	/// product of its ancestors' local matrices.
	/// </summary>
	public struct CreationStack
	{
		public Matrix4x4 transform;
		public Transform asset;
		/// <summary>
		/// Set for a child picked by a tag loader; when visited it becomes asset, or is
		/// instantiated directly if dynamic.
		/// </summary>
		public TaggedAsset assetToLoad;

		/// <summary>
		/// childrenMade counts children already pushed or skipped; restrictedTagsCount is the
		/// restrictedTags.count to restore when this entry pops.
		/// </summary>
		public int childrenMade;
		public int restrictedTagsCount;

		/// <summary>
		/// Child index the loader must spawn whatever its roll, or -1 for none.
		/// </summary>
		public int forceLoadOnChild;

		/// <summary>
		/// Placeholder children of asset, raised to 1 when the node has a loader, so a loader with
		/// no placeholders still makes one child.
		/// </summary>
		public int numChildrenToMake
		{
			get
			{
				int count = asset ? asset.transform.childCount : 0;
				if (assetLoader != null)
				{
					count = Mathf.Max(count, 1);
				}
				return count;
			}
		}

		public TaggedAssetLoader assetLoader;
	}


	/// <summary>
	/// The fixed size of 128 bounds how deeply nested a chunk prefab may be.
	/// </summary>
	public CreationStack[] creationStack = new CreationStack[128];

	/// <summary>
	/// Makes the Boxes and DynamicObjects containers under the chunk root and puts baseAsset on the
	/// stack as the root entry at identity. With Game.loadThingsInstantly the whole chunk, baking
	/// included, is built before returning.
	/// </summary>
	public void Init(Transform _baseTransform, Transform baseAsset, System.Random _rand)
	{
		rand = _rand;

		baseTransform = _baseTransform;
		var cmp = _baseTransform.GetOrCreateComponent<RandomisedLevelComponent>();
		cmp.RecalcSeedForIndex(chunkIndex);

		boxes = new GameObject("Boxes").transform;
		dynamicObjects = new GameObject("DynamicObjects").transform;

		boxes.SetParent(baseTransform, false);
		dynamicObjects.SetParent(baseTransform, false);

		bakedMeshes = new List<BakedMesh>(); 

		currentStackDepth = 0;

		creationStack[0].transform = Matrix4x4.identity;
		creationStack[0].asset = baseAsset;
		creationStack[0].childrenMade = 0;
		creationStack[0].restrictedTagsCount = restrictedTags.count;
		creationStack[0].forceLoadOnChild = -1;

		if (Game.loadThingsInstantly)
		{
			bool dud;
			while (CreateNextItem(out dud)) ;
		}
	}

	/// <summary>
	/// Queues one submesh for baking. The bin is chosen from the mesh bounds centre moved into
	/// chunk space by mtx, so a large mesh goes wholly into the cell its centre falls in. A missing
	/// material or the character material becomes the level material.
	/// </summary>
	private void AddMesh(Mesh mesh, Matrix4x4 mtx, int subMeshIndex, Material material, bool noShadowsCast, bool noShadowsRecieved)
	{
		if (mesh)
		{
			if (!material || material == GlobalReferences.Instance.characterMaterial)
			{
				material = GlobalReferences.Instance.levelMaterial;
			}

			var bakedMesh = GetBakedMeshForPos(mtx.MultiplyPoint(mesh.bounds.center), material, noShadowsCast, noShadowsRecieved);
			bakedMesh.meshes.Add(new CombineInstance()
			{
				transform = mtx,
				mesh = mesh,
				subMeshIndex = subMeshIndex,
			});
		}
	}

	/// <summary>
	/// Does one step and returns false only when every bin is baked. During traversal it visits the
	/// top entry, then pops finished entries and pushes the next child; skipped children are passed
	/// over in the same call. The out flag is set after an instantiate or a bake so the caller can
	/// stop for the frame.
	/// </summary>
	public bool CreateNextItem(out bool definatelyStopProcessingForThisFrame)
	{
		definatelyStopProcessingForThisFrame = false;

		// Baking phase: one bin per call in creation order; empty bins are counted but make
		// nothing.
		if (isFullyCreated)
		{
			if (bakedMeshesCreated < bakedMeshes.Count)
			{
				var bakedMesh = bakedMeshes[bakedMeshesCreated];
				bakedMeshesCreated++;

				if (bakedMesh.meshes.Count > 0)
				{
					var newGO = new GameObject("BakedMesh");
					newGO.layer = (int)Layers.World;
					bakedMesh.filter = newGO.AddComponent<MeshFilter>();
					bakedMesh.renderer = newGO.AddComponent<MeshRenderer>();
					bakedMesh.renderer.sharedMaterial = bakedMesh.material;
					bakedMesh.renderer.shadowCastingMode = bakedMesh.noShadowsCast ? ShadowCastingMode.Off : ShadowCastingMode.On;
					bakedMesh.renderer.receiveShadows = !bakedMesh.noShadowsRecieved; ;
					bakedMesh.transform = newGO.transform;

					// Parented without keeping world position so the baked mesh sits at the chunk
					// root and the chunk-space matrices line up.
					bakedMesh.transform.SetParent(baseTransform, false);

					var finalMesh = new Mesh();
					// Merging into one submesh works because all parts in a bin share one
					// material; UploadMeshData(true) drops the CPU-side copy, so the mesh is no
					// longer readable from script.
					finalMesh.CombineMeshes(bakedMesh.meshes.ToArray(), true, true);
					finalMesh.UploadMeshData(true);

					definatelyStopProcessingForThisFrame = true;

					bakedMesh.filter.sharedMesh = finalMesh;
				}

				return true;
			}
			return false;
		}

		bool processed = false;
		// A copy of the struct; changes reach the stack only when written back before a child is
		// pushed.
		var creationData = creationStack[currentStackDepth];

		if (creationData.assetToLoad != null && creationData.asset == null)
		{
			// Returning with the entry still on top makes the next call try the same loader again.
			if (!creationData.assetToLoad.canInstantiate)
			{
				return true;
			}

			// A dynamic asset is instantiated and not walked: processed skips the component scan
			// and the children, and asset stays null so the copy below does not run too.
			if (creationData.assetToLoad.isDynamic)
			{
				processed = true;
				var go = creationData.assetToLoad.InstantiateAsset() as GameObject;
				if (go)
				{
					go.transform.localPosition = creationData.transform.GetTranslation();
					go.transform.localRotation = creationData.transform.GetRotation();
					go.transform.localScale = creationData.transform.GetScale();
					go.transform.SetParent(dynamicObjects, false);
					go.SetActive(true);

					definatelyStopProcessingForThisFrame = true;
				}
			}
			else
			{
				creationData.asset = (creationData.assetToLoad.loadedAsset as GameObject).transform;
			}
		}

		MeshRenderer meshRenderer = null;
		Mesh mesh = null;
		TaggedAssetIdentifierRestrictions assetIDInRestrictions = null;
		StaticLOD staticLOD = null;
		// Saved before this node's components add restrictions, so popping the node removes them.
		creationData.restrictedTagsCount = restrictedTags.count;

		if (!processed)
		{
			// Sorts each component into its role. A component matched by none of these and not a
			// Transform, PoolableAsset or RandomisedLevelComponent marks the node processed, so it
			// is instantiated whole instead of baked.
			foreach (var comp in creationData.asset.GetComponents<Component>())
			{
				var taggedLoadAbleAsset = comp as TaggedAssetLoader;
				var meshFilter = comp as MeshFilter;
				var renderer = comp as MeshRenderer;
				var assetID = comp as TaggedAssetIdentifierRestrictions;
				var box = comp as BoxCollider;
				var pavementPlacer = comp as PavementPlacer;
				var staticLOD0 = comp as StaticLOD;

				if (box)
				{
					BoxManager.Instance.AddBox(boxes, creationData.asset.gameObject.layer, creationData.asset.gameObject.tag, creationData.transform, box.center, box.size, 8);
				}
				else if (assetID)
				{
					assetIDInRestrictions = assetID;
					foreach (var tag in assetIDInRestrictions.ensureIdentifiersAreSameForTags)
					{
						// A positive forced identifier is fixed from the start; zero leaves it
						// open for the first chosen asset to set.
						restrictedTags.AddPair(new RestrictedTagIdentifiers.Pair() { tag = tag.tag, identifier = tag.forceAlwaysToBeThisIdentifier, hasBeenForced = tag.forceAlwaysToBeThisIdentifier > 0 });
					}
				}
				else if (taggedLoadAbleAsset)
				{
					creationData.assetLoader = taggedLoadAbleAsset;
				}
				else if (meshFilter)
				{
					mesh = meshFilter.sharedMesh;
				}
				else if (staticLOD0)
				{
					staticLOD = staticLOD0;
				}
				else if (renderer)
				{
					meshRenderer = renderer;
				}
				else if (pavementPlacer)
				{
					Crack startCrack;
					Crack finalCrack;
					pavementPlacer.CreateCracks(rand, baseTransform, creationData.transform.GetTranslation().z, out startCrack, out finalCrack);

					// Walks the linked cracks from start to final, widening firstCrack and
					// lastCrack by crackIndex and queuing one pavement mesh per crack.
					for (var currentCrack = startCrack; currentCrack != null; currentCrack = currentCrack.nextCrack)
					{
						if (firstCrack == null || currentCrack.crackIndex < firstCrack.crackIndex)
						{
							firstCrack = currentCrack;
						}
						if (lastCrack == null || currentCrack.crackIndex > lastCrack.crackIndex)
						{
							lastCrack = currentCrack;
						}

						AddMesh(GlobalReferences.Instance.PavementMesh, currentCrack.localChunkTransformMatrix, 0, null, false, false);
					
						if (currentCrack == finalCrack)
						{
							break;
						}
					}
				}
				else if (!(comp is BoxCollider || comp is Transform || comp is PoolableAsset || comp is RandomisedLevelComponent))
				{
					processed = true;
				}
			}
		}

		// StaticLOD picks a mesh by distance along -x: lod index = round(chunk-space x /
		// -LengthPerChunk), so x = -40 gives 2; a null entry keeps the original mesh.
		if (staticLOD && mesh)
		{
			var boundsCenter = Vector3.zero;
			{
				if (mesh)
				{
					boundsCenter = mesh.bounds.center;
				}
			}

			var meshForPos = staticLOD.lods.GetClampedElementOrDefault((creationData.transform.MultiplyPoint(boundsCenter).x / -PersistentLevelChunkPlacer.LengthPerChunk).RoundToInt());

			if (meshForPos)
			{
				mesh = meshForPos;
			}
		}

		if (!processed)
		{
			// Each submesh is queued with the renderer material at the same index and the
			// renderer's shadow settings; without both filter and renderer nothing is baked.
			if (mesh && meshRenderer)
			{
				for (int i = 0; i < mesh.subMeshCount; ++i)
				{
					AddMesh(mesh, creationData.transform, i, meshRenderer.sharedMaterials.GetClampedElementOrDefault(i), meshRenderer.shadowCastingMode == ShadowCastingMode.Off, !meshRenderer.receiveShadows);
				}
			}
		}
		else
		{
			// Nodes with an unrecognised component are copied whole, children included, so the
			// walk does not descend into them.
			if (creationData.asset != null)
			{
				var newGO = GameObject.Instantiate(creationData.asset.gameObject);
				newGO.transform.SetLocalTransformMatrix(creationData.transform);
				newGO.transform.SetParent(dynamicObjects, false);
				newGO.SetActive(true);

				definatelyStopProcessingForThisFrame = true;
			}
		}

	// Pops each finished entry, or one just instantiated, restoring the restriction count it
	// saved. Popping past the root ends traversal; otherwise the parent is checked again for
	// remaining children.
	PushUpTheStack:
		if (creationData.childrenMade >= creationData.numChildrenToMake || processed)
		{
			processed = false;

			restrictedTags.count = creationData.restrictedTagsCount;
			creationStack[currentStackDepth] = new CreationStack();
			currentStackDepth--;
			if (currentStackDepth < 0)
			{
				isFullyCreated = true;
				return true;
			}

			creationData = creationStack[currentStackDepth];

			goto PushUpTheStack;
		}


		var childItem = new CreationStack();

		{
			var currentChild = creationData.childrenMade; //just saving us from writing creationData.childrenMade all day

			creationData.childrenMade++;

			if (creationData.assetLoader)
			{
				// Chosen once per loader at its first child: with forceAtLeastOne, a random index
				// in [0, numChildrenToMake) always spawns, so 3 placeholders give 0, 1 or 2.
				if (currentChild == 0)
				{
					creationData.forceLoadOnChild = creationData.assetLoader.forceAtLeastOne ? rand.Next(0, creationData.numChildrenToMake) : -1;
				}

				var loadGroup = creationData.asset;
				var loader = creationData.assetLoader;
				var transformChild = (currentChild < loadGroup.childCount) ? loadGroup.GetChild(currentChild) : null;

				// transformChild is null when the loader has no placeholder children; the child then
				// stands where the loader does.
				var positioning = transformChild != null ? transformChild.GetLocalTransformMatrix() : Matrix4x4.identity;

				var childGenerationState = loader.GetSpawnState(rand);

				// Child matrix = parent * placeholder * spawn offset and scale, so offset and
				// scale act in the placeholder's own space.
				positioning *= Matrix4x4.TRS(childGenerationState.offset, Quaternion.identity, childGenerationState.scale);
				positioning = creationData.transform * positioning;

				if (childGenerationState.spawn || creationData.forceLoadOnChild == currentChild)
				{

					// Children beyond z 7.5 in the chunk take the end environment's restrictions,
					// others the start's; they stay until the loader pops.
					var pos = positioning.GetTranslation().z;
					var environ = pos > 7.5f ? endEnviron : startEnviron;
					if (environ != null && environ.restrictTags != null)
					{
						foreach (var entry in environ.restrictTags)
						{
							restrictedTags.AddTagIdentifier(entry.tag, entry.identifier, false);
						}
					}

					TaggedAssets.PotentialTagMatches tagMatch = null;

					TaggedAssets.Instance.GeneratePotentialMatches(loader.tags, ref tagMatch, restrictedTags);
					var newTaggedLoader = tagMatch.PickRandom(childGenerationState.assetRandomness); 

					if (newTaggedLoader != null)
					{
						// Pins open restrictions: when a restricted tag still has identifier 0 and
						// the chosen asset has that tag with a positive identifier, it is stored,
						// so later picks in the same scope must match it.
						for (int i = 0; i < restrictedTags.count; ++i)
						{
							for (int j = 0; j < newTaggedLoader.tags.Count; ++j)
							{
								var restrictedPair = restrictedTags.pairs[i];
								var assetTag = newTaggedLoader.tags[j];

								if (assetTag.tag == restrictedPair.tag)
								{
									if (assetTag.identifier > 0 && restrictedPair.identifier == 0)
									{
										restrictedPair.identifier = assetTag.identifier;
										restrictedTags.pairs[i] = restrictedPair;
									}
								}
							}
						}

						childItem.transform = positioning;
						childItem.assetToLoad = newTaggedLoader;
					}
				}
				// No spawn or no matching asset: the child is skipped and the next one is tried in
				// this call.
				if (childItem.assetToLoad == null)
				{
					goto PushUpTheStack;
				}
			}
			else
			{
				// Without a loader, real children are pushed in order; inactive ones are skipped.
				childItem.asset = creationData.asset.GetChild(currentChild);
				if (childItem.asset && !childItem.asset.gameObject.activeSelf)
				{
					goto PushUpTheStack;
				}

				childItem.transform = creationData.transform * childItem.asset.GetLocalTransformMatrix();
			}
		}
		// Writes back the parent's childrenMade and loader data before pushing, since creationData
		// is a copy.
		creationStack[currentStackDepth] = creationData;
		currentStackDepth++;
		creationStack[currentStackDepth] = childItem;


		return true;
	}

	/// <summary>
	/// Finds or makes the bin for a chunk-space point. Cell x = clamp(floor(-pos.x / 12), 0, 2),
	/// cell y = clamp(floor(pos.z / 4), 0, 4); (-30, 0, 9) gives x 2, y 2. Cells with x above 0
	/// have no shadows, and with useLessShadows anything past x -0.1 casts none. Lookup is a linear
	/// search.
	/// </summary>
	public BakedMesh GetBakedMeshForPos(Vector3 pos, Material mat, bool noShadowsCast, bool noShadowsRecieved)
	{
		var x = Mathf.Clamp(Mathf.FloorToInt(-pos.x / 12), 0, MeshesWide - 1);
		var y = Mathf.Clamp(Mathf.FloorToInt(pos.z / 4), 0, MeshesLong - 1);

		if (x > 0)
		{
			noShadowsCast = true;
			noShadowsRecieved = true;
		}

		if(pos.x < -0.1f && Game.Instance.useLessShadows)
		{
			noShadowsCast = true;
		}

		for (int i = 0; i < bakedMeshes.Count; ++i)
		{
			var bakedMesh = bakedMeshes[i];
			if (bakedMesh.xPos == x && bakedMesh.yPos == y && bakedMesh.material == mat && bakedMesh.noShadowsCast == noShadowsCast && bakedMesh.noShadowsRecieved == noShadowsRecieved)
			{
				return bakedMesh;
			}
		}

		var res = new BakedMesh { xPos = x, yPos = y, material = mat, noShadowsCast = noShadowsCast, noShadowsRecieved = noShadowsRecieved };
		bakedMeshes.Add(res);

		return res;
	}

	/// <summary>
	/// Destroys the baked Mesh objects, which are not freed with their GameObject, then returns
	/// boxes, removes dynamic objects and cracks, and destroys the chunk root.
	/// </summary>
	public void Destroy()
	{
		for (int i = 0; i < bakedMeshes.Count; ++i)
		{
			var bakedMesh = bakedMeshes[i];
			if (bakedMesh.filter != null)
			{
				var mesh = bakedMesh.filter.sharedMesh;
				bakedMesh.filter.sharedMesh = null;
				GameObject.Destroy(mesh);
			}
		}
		bakedMeshes.Clear();


		// Walked from the last child down so indices stay valid if releasing detaches a box.
		for (int i = boxes.transform.childCount - 1; i >= 0; --i)
		{
			BoxManager.Instance.ReleaseBox(boxes.transform.GetChild(i));
		}

		for (int i = dynamicObjects.transform.childCount - 1; i >= 0; --i)
		{
			Utils.DestroyObject(dynamicObjects.GetChild(i), true);
		}

		if (firstCrack != null && lastCrack != null)
		{
			// Walks nextCrack from firstCrack and stops after lastCrack; the next link is read
			// before the crack is destroyed.
			for (var crack = firstCrack; crack != null;)
			{
				var currentCrack = crack;
				crack = crack.nextCrack;

				Crack.Destroy(currentCrack);

				if (currentCrack == lastCrack)
				{
					break;
				}
			}

			firstCrack = null;
			lastCrack = null;
		}

		Utils.DestroyObject(baseTransform.gameObject, true);
		baseTransform = null;
	}
}
