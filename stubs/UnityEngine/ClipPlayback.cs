// Stand-in for the engine's clip playback, shared by Animation and Animator: plays one clip in game time and sends its events when their time comes.
namespace UnityEngine
{
    internal class ClipPlayback
    {
        internal AnimationClip playing;
        private float playStart, playedTo;

        internal void Begin(AnimationClip clip)
        {
            playing = clip;
            playStart = Time.time;
            playedTo = -1f;
        }

        internal void Advance(Component owner)
        {
            var c = playing;
            if (c == null)
            {
                return;
            }
            float t = Time.time - playStart, from = playedTo;
            playedTo = t;
            if (t >= c.length)
            {
                playing = null;
            }
            c.SendEvents(owner, from, t);
        }
    }
}
