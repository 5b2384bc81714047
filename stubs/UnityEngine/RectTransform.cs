// Stand-in for UnityEngine.RectTransform: a Transform with anchors and offsets; its rect is centred on the pivot.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; } = new Vector2(-50f, -50f);
        public Vector2 offsetMax { get; set; } = new Vector2(50f, 50f);

        public Vector2 sizeDelta
        {
            get { return offsetMax - offsetMin; }
            set
            {
                var center = (offsetMin + offsetMax) * 0.5f;
                offsetMin = center - value * 0.5f;
                offsetMax = center + value * 0.5f;
            }
        }

        public Rect rect
        {
            get
            {
                // Anchors and parent size are ignored, while in Unity anchors that differ add a
                // share of the parent's size to this rect.
                var size = sizeDelta;
                return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
            }
        }
    }
}
