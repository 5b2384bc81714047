// Stand-in for UnityEngine.Animation: plays named clips in game time, sending their events; moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        private readonly ClipPlayback playback = new ClipPlayback();

        public AnimationClip clip { get; set; }

        /// <summary>
        /// Goes false after one pass of the clip's length, because this stub has no wrap mode; in
        /// Unity a looping clip keeps playing.
        /// </summary>
        public bool isPlaying
        {
            get { return playback.playing != null; }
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
            playback.playing = null;
        }

        private bool Begin(AnimationClip c)
        {
            if (c == null)
            {
                return false;
            }
            playback.Begin(c);
            return true;
        }

        private void Update()
        {
            playback.Advance(this);
        }
    }
}
