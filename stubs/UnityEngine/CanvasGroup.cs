// Stand-in for UnityEngine.CanvasGroup: keeps the group's alpha; nothing is drawn.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
