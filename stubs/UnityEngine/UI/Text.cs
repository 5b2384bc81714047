// Stand-in for UnityEngine.UI.Text: a UI text element; src only derives from it.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
    }
}
