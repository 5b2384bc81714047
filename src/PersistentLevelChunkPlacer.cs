/*
 * Streams level chunks along z around the player, each LengthPerChunk long. Each frame Update
 * drops chunks that left a window around the current index, creates missing ones from a root asset
 * chosen by weighted tags, and gives existing chunks a bounded number of CreateNextItem steps.
 * Chunk indexes are z / LengthPerChunk plus baseIndex, which Offset raises when positions are
 * moved back. Difficulty and environment settings are looked up by index and shape the root asset
 * weights and each chunk's tag restrictions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class PersistentLevelChunkPlacer : MonoBehaviour
{
	/// <summary>
	/// Z length of one chunk; also the distance step for StaticLOD selection.
	/// </summary>
	public const float LengthPerChunk = 20.0f;

	[Serializable]
	public class Difficulty
	{
		/// <summary>
		/// Number of consecutive chunks this difficulty covers, counted in list order.
		/// </summary>
		public int length;
		public TagConditionsSerialized tags;
	}

	public List<Difficulty> difficulties;

	List<PersistentLevelChunk> chunks = new List<PersistentLevelChunk>();

	/// <summary>
	/// Added to the position-derived index, so chunks keep their index after Offset moves them
	/// back.
	/// </summary>
	int baseIndex = 0;


	[Serializable]
	public class EnvironmentType
	{
		public string name;
		public int[] possibleCameras;

		public TagConditionsSerialized tagConditionsForStartOfChunk;
		public TagConditionsSerialized tagConditionsForEndOfChunk;
		public TagConditionsSerialized tagConditionsForMiddleChunks;

		public TagWithIdentifier[] restrictTags;

		/// <summary>
		/// Chunks share a camera in groups of MeshesLong, so chunk 12 is group 2. With no
		/// possibleCameras the group wraps over the gameplay camera positions.
		/// </summary>
		public int GetCameraIndexForChunk(int chunkIndex)
		{
			chunkIndex /= PersistentLevelChunk.MeshesLong;

			if (possibleCameras.IsNullOrEmpty())
			{
				return chunkIndex.Mod(Game.Instance.gameplayCameraPositions.Length);
			}

			return possibleCameras.GetWrappedElementOrDefault(chunkIndex);
		}
	}


	public TagConditionsSerialized tagConditionIfChunkEnvironmentsAreDifferent;


	/// <summary>
	/// Walks cumulative lengths: with lengths 3 and 5, chunks 0-2 get the first entry, 3-7 the
	/// second, later ones the last. Index 0 or below returns the first directly.
	/// </summary>
	public Difficulty DifficultyForChunk(int chunkIndex)
	{
		int total = 0;
		if (chunkIndex <= 0)
		{
			return difficulties.FirstOrDefault();
		}
		for (int i = 0; i < difficulties.Count; ++i)
		{
			var d = difficulties[i];
			if (chunkIndex >= total && chunkIndex < (total + d.length))
			{
				return d;
			}
			total += d.length;
		}

		return difficulties.LastOrDefault();
	}

	RestrictedTagIdentifiers restrictionsForChunk = new RestrictedTagIdentifiers();

	public PersistentLevelChunk GetChunkAtIndex(int index)
	{
		return chunks.FirstOrDefault(c => c.chunkIndex == index);
	}

	public bool IsChunkCompleteAtPos(float zPos)
	{
		var chunk = GetChunkAtIndex(Mathf.RoundToInt(zPos / LengthPerChunk) + baseIndex);
		if (chunk != null)
		{
			return chunk.isFullyCreated;
		}

		return false;
	}

	public EnvironmentType[] environmentTypes;



	/// <summary>
	/// Chunks below 10 use entry 0; after that each block of 10 uses entry index / 10, wrapping, so
	/// chunk 25 uses entry 2.
	/// </summary>
	public EnvironmentType GetEnvironmentTypeForChunkIndex(int chunkIndex)
	{
		if (chunkIndex < 10)
		{
			return environmentTypes.GetElementOrDefault(0);
		}

		return environmentTypes.GetWrappedElementOrDefault(chunkIndex / 10);
	}

	public int GetGameplayCameraIndexForChunk(int chunkIndex)
	{
		return GetEnvironmentTypeForChunkIndex(chunkIndex).GetCameraIndexForChunk(chunkIndex);
	}

	/// <summary>
	/// Shared by every new chunk to avoid allocating; reset with the asset count before weights are
	/// added.
	/// </summary>
	static TaggedAssets.PotentialTagMatches s_reusableTagMatches = new TaggedAssets.PotentialTagMatches();

	void Update()
	{
		// After death the window follows the menu camera offset instead of the player.
		var pos = BiPed.InstancePos.z;
		if (Game.Instance.HasPlayerDied)
		{
			pos = Game.Instance.mainMenuCameraZOffset;
		}
		int currentIndex = Mathf.RoundToInt(pos / LengthPerChunk) + baseIndex;
		// Chunks are kept from two behind to one ahead; removal waits until a chunk is one further
		// out, so moving back and forth over a boundary does not rebuild chunks.
		int minChunk = Mathf.Max(0, currentIndex - 2);
		int maxChunk = Mathf.Max(0, currentIndex + 1);


		for (int i = chunks.Count - 1; i >= 0; --i)
		{
			var chunk = chunks[i];
			if (chunk.chunkIndex < minChunk - 1 || chunk.chunkIndex > maxChunk + 1)
			{
				chunk.Destroy();
				chunks.RemoveAt(i);
			}
		}

		for (int i = minChunk; i <= maxChunk; ++i)
		{
			var chunk = GetChunkAtIndex(i);
			if (chunk == null)
			{
				// Seeded from the index, then advanced (i % 31) - 1 times, so i = 5 makes 4 draws;
				// a destroyed chunk rebuilds the same way.
				var rand = new System.Random(i);
				int mod = (i % 31);
				while (--mod > 0)
				{
					rand.Next(mod);
				}

				var difficulty = DifficultyForChunk(i);
				restrictionsForChunk.Clear();

				// Start uses the previous index, so at index 10 start and end environments differ.
				var startEnviron = GetEnvironmentTypeForChunkIndex(i - 1);
				var endEnviron = GetEnvironmentTypeForChunkIndex(i);

				var taggedAssets = TaggedAssets.Instance;
				s_reusableTagMatches.Reset(taggedAssets.assets.Count);

				for (int f = 0; f < taggedAssets.assets.Count; ++f)
				{
					var asset = taggedAssets.assets[f];
					// Weight is the product of start, end, difficulty and transition or middle
					// conditions; once it is 0 further lookups are skipped.
					float chanceOfUsing = 1.0f;
					{
						if(chanceOfUsing > 0)
						{
							chanceOfUsing *= startEnviron.tagConditionsForStartOfChunk.GetChanceForAssetOrOneIfInvalid(asset);
						}
						if(chanceOfUsing > 0)
						{
							chanceOfUsing *= endEnviron.tagConditionsForEndOfChunk.GetChanceForAssetOrOneIfInvalid(asset);
						}
						if(chanceOfUsing > 0)
						{
							chanceOfUsing *= difficulty.tags.GetChanceForAssetOrOneIfInvalid(asset);
						}
						if(chanceOfUsing > 0 && startEnviron != endEnviron)
						{
							chanceOfUsing *= tagConditionIfChunkEnvironmentsAreDifferent.GetChanceForAssetOrOneIfInvalid(asset);
						}
						if(chanceOfUsing > 0 && startEnviron == endEnviron)
						{
							chanceOfUsing *= startEnviron.tagConditionsForMiddleChunks.GetChanceForAssetOrOneIfInvalid(asset);
						}
					}



					s_reusableTagMatches.AddPossibleMatch(asset, chanceOfUsing);
				}

				var newTaggedLoader = s_reusableTagMatches.PickRandom(rand.NextUnilateral());

				// If the pick cannot instantiate yet, no chunk is made and the pick is repeated
				// next frame.
				if (newTaggedLoader != null)
				{
					if (newTaggedLoader.canInstantiate)
					{
						// chunkIndex is set before Init, which seeds the chunk's
						// RandomisedLevelComponent from it.
						var newChunk = new PersistentLevelChunk();
						newChunk.chunkIndex = i;
						chunks.Add(newChunk);

						newChunk.startEnviron = startEnviron;
						newChunk.endEnviron = endEnviron;

						var go = new GameObject(newTaggedLoader.loadedAsset.name);
						go.transform.SetParent(transform, false);
						go.transform.localScale = Vector3.one;
						go.transform.localRotation = Quaternion.identity;
						// Placed at (index - baseIndex) * LengthPerChunk along local z.
						go.transform.localPosition = Vector3.forward * (float)(i - baseIndex) * LengthPerChunk;
						newChunk.Init(go.transform, (newTaggedLoader.loadedAsset as GameObject).transform, rand);
					}
				}
			}
			else
			{
				bool definatelyStopProcessingForThisFrame;

				int iii = 0;
				// At most 21 steps per chunk per frame, fewer if a step instantiates or bakes; a
				// chunk created this frame gets its first steps next frame.
				while (chunk.CreateNextItem(out definatelyStopProcessingForThisFrame))
				{
					if (iii >= 20 || definatelyStopProcessingForThisFrame)
					{
						break;
					}
					iii++;
				}
			}
		}
	}

	/// <summary>
	/// Moves every chunk back by amount * LengthPerChunk and raises baseIndex by amount, so round(z
	/// / LengthPerChunk) + baseIndex still gives each chunk's index.
	/// </summary>
	public void Offset(int amount)
	{
		baseIndex += amount;

		var offset = Vector3.forward * (float)amount * LengthPerChunk;

		for (int i = chunks.Count - 1; i >= 0; --i)
		{
			chunks[i].baseTransform.localPosition -= offset;
		}
	}
}
