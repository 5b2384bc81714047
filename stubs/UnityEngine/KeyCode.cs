// Stand-in for UnityEngine.KeyCode: the keys src reads.
namespace UnityEngine
{
    /// <summary>
    /// Only a few keys exist here; Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Backslash = 92,
        C = 99,
        L = 108,
        M = 109,
        P = 112,
        R = 114,
        W = 119,
        UpArrow = 273,
        RightArrow = 275,
        Home = 278,
        LeftShift = 304,
    }
}
