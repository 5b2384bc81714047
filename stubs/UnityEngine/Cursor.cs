// Stand-in for UnityEngine.Cursor: only remembers whether the cursor is shown.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
