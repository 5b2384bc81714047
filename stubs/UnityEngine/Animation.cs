// Stand-in for UnityEngine.Animation: plays named clips in game time, sending their events; moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        private AnimationClip playing;
        private float playStart, playedTo;

        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get { return playing != null; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clips[newName] = clip;
        }

        public bool Play()
        {
            return Begin(clip);
        }

        public bool Play(string animation)
        {
            AnimationClip c;
            return clips.TryGetValue(animation, out c) && Begin(c);
        }

        public void Stop()
        {
            playing = null;
        }

        private bool Begin(AnimationClip c)
        {
            if (c == null)
            {
                return false;
            }
            playing = c;
            playStart = Time.time;
            playedTo = -1f;
            return true;
        }

        private void Update()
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
            c.SendEvents(this, from, t);
        }
    }
}
