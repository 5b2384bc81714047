// Stand-in for UnityEngine.AudioListener: marks where sound would be heard; hears nothing.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
