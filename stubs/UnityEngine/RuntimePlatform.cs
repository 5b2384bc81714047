// Stand-in for UnityEngine.RuntimePlatform: the platforms src compares against, plus the Linux player this runs as.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        LinuxPlayer = 13,
    }
}
