using UnityEngine;

/// <summary>
/// Marks an asset whose copies are kept in an AssetPool; each copy knows the pool it goes back to.
/// </summary>
public class PoolableAsset : MonoBehaviour
{
    public AssetPool ownerPool;
}
