// Stand-in for UnityEngine.UI.Image: keeps its fill amount; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }
}
