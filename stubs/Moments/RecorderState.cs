// Stand-in for the Moments GIF recorder's states, as the game's variant of it names them.
namespace Moments
{
    public enum RecorderState
    {
        Recording,
        Paused,
        Processing,
        Saving
    }
}
