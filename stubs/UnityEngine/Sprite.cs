// Stand-in for UnityEngine.Sprite: a blank art placeholder.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
