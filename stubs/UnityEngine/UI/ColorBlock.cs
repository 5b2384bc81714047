// Stand-in for UnityEngine.UI.ColorBlock: the tint colours of a button's states, kept as set.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }
}
