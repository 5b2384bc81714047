// Stand-in for UnityEngine.MeshRenderer: the renderer of a MeshFilter's mesh; draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
