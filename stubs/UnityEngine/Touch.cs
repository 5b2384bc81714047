// Stand-in for UnityEngine.Touch: one finger on the screen (never present here: touch is not supported).
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
    }
}
