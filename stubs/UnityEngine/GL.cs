// Stand-in for UnityEngine.GL: matrix calls that change nothing, since nothing is drawn.
namespace UnityEngine
{
    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }
    }
}
