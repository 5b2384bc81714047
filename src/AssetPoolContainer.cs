/*
 * Creates one persistent "Pools" object that holds the pools keyed by asset and a queue of assets
 * waiting to go back to their pool. Each LateUpdate empties the queue, deactivating each asset and
 * parenting it under its owner pool's transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AssetPoolContainer : MonoBehaviour
{
	private static bool createdOnce = false;
	
	[System.NonSerialized]
	public Dictionary<PoolableAsset,AssetPool> Pools = new Dictionary<PoolableAsset, AssetPool>();
	
	private Queue<PoolableAsset> objectsThatHaventDetatchedThereParents = new Queue<PoolableAsset>();
	
	private static AssetPoolContainer _instance = null;
	public static AssetPoolContainer Instance
	{
		get
		{
			// Once the instance is destroyed, createdOnce blocks a rebuild, so Instance returns
			// null and the static methods do nothing.
			if(_instance == null && !createdOnce)
			{
				createdOnce = true;
				var poolGo = new GameObject("Pools");
				_instance = poolGo.GetOrCreateComponent<AssetPoolContainer>();
				DontDestroyOnLoad(poolGo);
			}
			
			return _instance;
		}
	}
	
	public static void DetatchParent(PoolableAsset assetToDetach)
	{
		if(Instance != null)
		{
			Instance.objectsThatHaventDetatchedThereParents.Enqueue(assetToDetach);
		}
	}
	
	public static void AttachObjectsToTherePool(bool now)
	{
		if(Instance != null)
		{
			if(now)
			{
				Instance.isQueued = false;
				while(Instance.objectsThatHaventDetatchedThereParents.Count > 0)
				{
					var asset = Instance.objectsThatHaventDetatchedThereParents.Dequeue();
					// Destroyed assets and assets with no owner pool leave the queue untouched.
					if(asset != null && asset.ownerPool != null)
					{
						asset.gameObject.SetActive(false);
						// Passing false keeps the asset's local position, rotation and scale under
						// the pool.
						asset.transform.SetParent(asset.ownerPool.transform,false);
					}
				}
			}

			else if(!Instance.isQueued)
			{
				Instance.isQueued = true;
			}
		}
	}
	
	private bool isQueued;
	private void LateUpdate()
	{
		AttachObjectsToTherePool(true);
	}
}
