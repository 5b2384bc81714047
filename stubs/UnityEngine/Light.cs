// Stand-in for UnityEngine.Light: keeps its colour, intensity and shadow strength; lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
    }
}
