// Stand-in for UnityEngine.Rect: a 2D rectangle from a corner (x, y) and a size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

        public float xMax { get { return x + width; } }
        public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }
        public Vector2 size { get { return new Vector2(width, height); } }

        public Vector2 min
        {
            get { return new Vector2(x, y); }
            set { this = MinMaxRect(value.x, value.y, x + width, y + height); }
        }

        public Vector2 max
        {
            get { return new Vector2(x + width, y + height); }
            set { this = MinMaxRect(x, y, value.x, value.y); }
        }
    }
}
