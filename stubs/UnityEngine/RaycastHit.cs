// Stand-in for UnityEngine.RaycastHit: a physics hit record (src only allocates arrays of it).
namespace UnityEngine
{
    public struct RaycastHit
    {
    }
}
