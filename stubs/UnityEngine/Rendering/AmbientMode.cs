// Stand-in for UnityEngine.Rendering.AmbientMode: how ambient light is set up.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3
    }
}
