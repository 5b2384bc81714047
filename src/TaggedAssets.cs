/*
 * Holds the tagged assets and tag definitions as a single ScriptableObject loaded from Resources,
 * and picks assets for tag conditions. Matching builds a weighted candidate list. Each asset is
 * first dropped if it conflicts with the identifier locks active above a transform, then scored by
 * the condition, and PickRandom chooses among nonzero scores in proportion to their weight. After
 * a pick, the asset's identifiers are pushed back into those locks so that later picks under the
 * same ancestors agree.
 */
using UnityEngine;
using System.Collections.Generic;

[UnityEngine.CreateAssetMenu()]
public class TaggedAssets : UnityEngine.ScriptableObject, UnityEngine.ISerializationCallbackReceiver
{
	static TaggedAssets __instance;
	public static TaggedAssets Instance
	{
		get
		{
			if(__instance == null)
				__instance = (TaggedAssets)Resources.Load("TaggedAssets");
			return __instance;
		}
	}
	
	[System.Serializable]
	public class TagType
	{
		public static TagType empty = new TagType();
	
		[System.Serializable]
		public class TagIdentifier
		{
			public static TagIdentifier empty = new TagIdentifier();
		
			public string name;
			// Stable Id's
			public int uniqueId;
		}
			
		public string name;
		// Stable Id's
		public int uniqueId;
		public List<string> usedByGuids = new List<string>();
		public List<TagIdentifier> possibleIdentifiers = new List<TagIdentifier>();
	}
		
	public int m_IsDynamicTag;
	public int IsDynamicTag { get { return m_IsDynamicTag; } }

	public int m_placeTagId;
	public int PlaceTagId { get { return m_placeTagId; } }

	public int ChunkStartType;
	public int ChunkEndType;
	public int LevelChunkTagId;
	public int CrossingIdentifierId;

	public List<TaggedAsset> assets;
	public List<TagType> tags;
	public int nextUniqueId = 1;

	public struct PotentialTagMatch
	{
		public float matchChance;
		public TaggedAsset asset;
	}

	public class PotentialTagMatches
	{
		public float totalChance
		{
			get
			{
				float total = 0;
				for(int idx = 0; idx < count; idx++)
					total += potentialAssets[idx].matchChance;
					
				return total;
			}
		}
		
		public PotentialTagMatch[] potentialAssets;
		public int count;
		
		/// <summary>
		/// The array only grows, so reusing it avoids allocating on each search.
		/// </summary>
		public void Reset(int ensureSize)
		{
			count = 0;
			if(potentialAssets == null || potentialAssets.Length < ensureSize)
				potentialAssets = new PotentialTagMatch[ensureSize];
		}
		
		public void AddPossibleMatch(TaggedAsset asset, float matchChance)
		{
			// Zero or negative chances are dropped, so every stored entry has positive weight.
			if(asset != null && matchChance > 0)
			{
				if(count >= potentialAssets.Length)
					potentialAssets = Utils.Resize(potentialAssets, potentialAssets.Length * 2);

				potentialAssets[count].matchChance = matchChance;
				potentialAssets[count].asset = asset;
				count++;
			}
		}

		public TaggedAsset PickRandom(float randUnilateral)
		{
			float totalChance = 0;
			for(int idx = 0; idx < count; idx++)
				totalChance += potentialAssets[idx].matchChance;
				
			// Weighted pick: chances 1 and 3 total 4, and a draw of 0.5 gives 2, which passes the
			// running total of 1 and falls under 4, so the second asset is chosen.
			float pickChance = randUnilateral * totalChance;
			float currentTotal = 0;
			for(int idx = 0; idx < count; idx++)
			{
				var e = potentialAssets[idx];
				currentTotal += e.matchChance;
				if(pickChance < currentTotal)
					return e.asset;
			}
			
			// Reached when pickChance is not below the total, such as with a draw of 1, so the
			// last candidate is returned.
			return count > 0 ? potentialAssets[count - 1].asset : null;
		}
	}
	
	static PotentialTagMatches s_reusableTagMatches = new PotentialTagMatches();

	public int serialisationIndex { get; private set; }
	
	
	void OnEnable()
	{
	}
	
	public void ClearAssets()
	{
	}

	public TaggedAsset FindAssetByGuid(string guid)
	{
		for(int idx = 0; idx < assets.Count; idx++)
		{
			var asset = assets[idx];
			if(asset.guid == guid)
				return asset;
		}
		
		return null;
	}

	public void GeneratePotentialMatches(TagConditionsSerialized tagMatch, ref PotentialTagMatches result, RestrictedTagIdentifiers restrictTagsToIdentifiers = null)
	{
		if(result == null)
			result = new PotentialTagMatches();
		// Capacity equals the asset count, enough for every asset to be a candidate.
		result.Reset(assets.Count);

		if(tagMatch != null)
		{
			for(int idx = 0; idx < assets.Count; idx++)
			{
				var possibleAsset = assets[idx];
				if (restrictTagsToIdentifiers != null)
				{
					for (int tagIdx = restrictTagsToIdentifiers.count - 1; tagIdx >= 0; tagIdx--)
					{
						int assetIdentifier = possibleAsset.GetIdentifierForTag(restrictTagsToIdentifiers.pairs[tagIdx].tag);
						int restrictIdentifier = restrictTagsToIdentifiers.pairs[tagIdx].identifier;
						
						// A conflict needs both identifiers to be positive; an asset without the
						// tag reads zero and passes.
						if(assetIdentifier > 0
								&& restrictIdentifier > 0
								&& assetIdentifier != restrictIdentifier)
						{
							possibleAsset = null;
							break;
						}
					}
				}

				if(possibleAsset != null)
					result.AddPossibleMatch(possibleAsset, tagMatch.GetChanceForAsset(possibleAsset));
			} // for each asset
		}
	}

	public void GeneratePotentialMatches(TagConditionsSerialized tagMatch, ref PotentialTagMatches result, Transform forTransform)
	{
		GeneratePotentialMatches(tagMatch, ref result, TaggedAssetIdentifierRestrictions.GetActiveTagRestrictions(forTransform));
	}

	public TaggedAsset FindAssetMatchingTag(float randUnilateral, TagConditionsSerialized tagMatch, Transform forTransform = null)
	{
		if(tagMatch != null)
		{
			// Fills a shared static buffer, so the pick is made right away, before another search
			// reuses it.
			GeneratePotentialMatches(tagMatch, ref s_reusableTagMatches, forTransform);
			var foundAsset = s_reusableTagMatches.PickRandom(randUnilateral);

			if(foundAsset == null)
				Debug.Log("Whaaaaaa");
				
			if(forTransform != null && foundAsset != null)
			{
				// Update any matching unset restrictions - so that they will be kept consistent
				for(int tagIdx = 0; tagIdx < foundAsset.tags.Count; tagIdx++)
				{
					var t = foundAsset.tags[tagIdx];
					if(t.identifier > 0)
					{
						// Every positive identifier on the chosen asset is recorded, so unset
						// restrictions above forTransform lock onto it.
						TaggedAssetIdentifierRestrictions.IdentifierWasChosenForTag(forTransform, t.tag, t.identifier);
					}
				}
			}
			
			return foundAsset;
		}

		return null;
	}
	
	public void OnBeforeSerialize()
	{
		{
			int idx = 0;
			while(idx < assets.Count)
			{
				var asset = assets[idx];
				// Assets with no tags are removed before saving; idx only advances when nothing
				// was removed, so no entry is skipped.
				if(asset.tags.Count == 0)
					assets.RemoveAt(idx);
				else
					idx++;
			}
			
			// Counts every save and load of this object.
			serialisationIndex ++;
		}
	}
	
	public void OnAfterDeserialize()
	{
		RebuildTagsArray();
		serialisationIndex ++;
	}
	
	void RebuildTagsArray()
	{
	}
}
