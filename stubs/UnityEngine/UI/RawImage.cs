// Stand-in for UnityEngine.UI.RawImage: keeps the texture it shows; nothing is drawn.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
