// Stand-in for UnityEngine.AudioClip: a silent clip with a length (set by the host, 1 s by default) and a load state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public AudioDataLoadState loadState { get; private set; }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }
}
