// Stand-in for UnityEngine.UI.LayoutRebuilder: there is no layout pass here, so marking does nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
