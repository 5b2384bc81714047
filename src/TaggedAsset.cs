/*
 * Describes one loadable asset and its weighted tags, loads it through Resources on first use and
 * instantiates copies. Amounts of zero or less are never stored, so a missing tag reads as amount
 * zero and identifier zero. Loading starts the first time loadRequest, isAssetLoaded or
 * loadedAsset is read, and GameObject assets get a pool created on demand.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct TagId
{
	public int tag;
	
	public static implicit operator int(TagId item)
	{
		return item.tag;
	}
}

[System.Serializable]
public class TaggedAsset
{
	[System.Serializable]
	public struct Tag
	{
		public int tag;
		public int identifier; // zero for any
		public float amount;
	}

	public string loadPath;
	public string guid;
	public List<Tag> tags = new List<Tag>();

	public bool isDynamic
	{
		get
		{
			return GetAmountForTag(TaggedAssets.Instance.IsDynamicTag) > 0;
		}
	}

	public Object loadedAsset { get { return loadRequest.asset; } }
	
	ResourceRequest _loadAssetOp = null;
	public ResourceRequest loadRequest
	{
		get
		{
			// The async load starts once, and later reads return the same request.
			if(_loadAssetOp == null)
				_loadAssetOp = Resources.LoadAsync(loadPath);
			return _loadAssetOp;
		}
	}
	public bool isAssetLoaded { get { return loadRequest.isDone; } }
	public bool canInstantiate { get { return Game.loadThingsInstantly || isAssetLoaded; } }

	public Object asyncLoadedAsset
	{
		get
		{
			if(isAssetLoaded)
				return loadRequest.asset;
				
			return null;
		}
	}

	AssetPool _assetPool;
	public AssetPool assetPool
	{
		get
		{
			if(_assetPool == null)
			{
				var asGO = loadedAsset as GameObject;
				// Non-GameObject assets get no pool, so this lookup runs again on every read.
				if(asGO != null)
				_assetPool = AssetPool.GetOrCreateAssetPoolForAsset(Utils.GetOrCreateComponent<PoolableAsset>(asGO));
			}
			return _assetPool;
		}
	} 

	public Object InstantiateAsset()
	{
		var pool = assetPool;
		if(pool != null)
		{
			return pool.InstantiateNewPoolableAsset().gameObject;
		}
		else if(loadedAsset != null)
		{
			var asset = Object.Instantiate(loadedAsset);
			// Instantiate appends a clone suffix to the name; copying the source name keeps it
			// unchanged.
			asset.name = loadedAsset.name;
			return asset;
		}
		
		return null;
	}
	
	public void SetAmountForTag(int tag, float amount)
	{
		for(int idx = 0; idx < tags.Count; idx++)
		{
			if(tags[idx].tag == tag)
			{
				if(amount > 0)
				{
					// Tag is a struct, so it is copied, changed and written back to the list.
					var newTag = tags[idx];
					newTag.amount = amount;
					tags[idx] = newTag;
				}
				else
					tags.RemoveAt(idx);

				return ;
			}
		}

		if(amount > 0)
		{
			// New tags start with identifier zero, and the list is kept sorted by tag.
			tags.Add (new Tag{amount = amount, tag = tag});
			tags.Sort( (Tag cmp1, Tag cmp2) => cmp1.tag.CompareTo(cmp2.tag) );
		}
	}
	
	public float GetAmountForTag(int tag)
	{
		for(int idx = 0; idx < tags.Count; idx++)
			if(tags[idx].tag == tag)
				return tags[idx].amount;

		return 0;
	}

	public int GetIdentifierForTag(int tag)
	{
		for(int idx = 0; idx < tags.Count; idx++)
			if(tags[idx].tag == tag)
				return tags[idx].identifier;

		return 0;
	}
	
	public void SetIdentifierForTag(int tag, int identifier)
	{
		// Only tags already present are updated; an absent tag is not added.
		for(int idx = 0; idx < tags.Count; idx++)
		{
			if(tags[idx].tag == tag)
			{
				var t = tags[idx];
				t.identifier = identifier;
				tags[idx] = t;
			}
		}
	}
}
