using UnityEngine;

/// <summary>
/// The copies of one poolable asset, kept as children of the pool's object. A copy that has gone
/// back to the pool is inactive and is handed out again before a new one is made.
/// </summary>
public class AssetPool : MonoBehaviour
{
    public PoolableAsset asset;

    /// <summary>
    /// One pool per asset, kept by AssetPoolContainer under its "Pools" object.
    /// </summary>
    public static AssetPool GetOrCreateAssetPoolForAsset(PoolableAsset asset)
    {
        var container = AssetPoolContainer.Instance;
        AssetPool pool;
        if (container != null && container.Pools.TryGetValue(asset, out pool) && pool != null)
        {
            return pool;
        }
        var poolGo = new GameObject(asset.name + " Pool");
        pool = poolGo.AddComponent<AssetPool>();
        pool.asset = asset;
        if (container != null)
        {
            poolGo.transform.SetParent(container.transform, false);
            container.Pools[asset] = pool;
        }
        return pool;
    }

    /// <summary>
    /// Returns an inactive copy, which every caller places and then switches on: one from the pool,
    /// reset to the asset's local placement, or else a new one made under the pool.
    /// </summary>
    public PoolableAsset InstantiateNewPoolableAsset()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            var pooled = child.GetComponent<PoolableAsset>();
            if (pooled != null && !child.gameObject.activeSelf)
            {
                child.localPosition = asset.transform.localPosition;
                child.localRotation = asset.transform.localRotation;
                child.localScale = asset.transform.localScale;
                return pooled;
            }
        }
        var copy = Instantiate(asset);
        copy.ownerPool = this;
        copy.transform.SetParent(transform, false);
        copy.gameObject.SetActive(false);
        return copy;
    }
}
