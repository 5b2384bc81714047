// Stand-in for UnityEngine.Rendering.ShadowCastingMode: whether a mesh casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
