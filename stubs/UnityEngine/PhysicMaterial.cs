// Stand-in for UnityEngine.PhysicMaterial: a blank physics material placeholder.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
