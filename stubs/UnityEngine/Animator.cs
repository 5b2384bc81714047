// Stand-in for UnityEngine.Animator: keeps the parameters set; a state or trigger with a clip in stateClips (a host hook) plays it, sending its events; the first state added is the default, played on enable.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public Dictionary<string, AnimationClip> stateClips = new Dictionary<string, AnimationClip>();
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly ClipPlayback playback = new ClipPlayback();
        private string defaultState;

        public bool isInitialized
        {
            get { return true; }
        }

        public void AddStateClip(string name, AnimationClip clip)
        {
            stateClips[name] = clip;
            defaultState = defaultState ?? name;
        }

        private void OnEnable()
        {
            if (defaultState != null)
            {
                Play(defaultState);
            }
        }

        public void Play(string stateName)
        {
            AnimationClip c;
            if (stateClips.TryGetValue(stateName, out c) && c != null)
            {
                playback.Begin(c);
            }
        }

        public void SetTrigger(string name)
        {
            parameters[name] = !stateClips.ContainsKey(name);
            Play(name);
        }

        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetInteger(string name, int value) { parameters[name] = value; }

        private void Update()
        {
            playback.Advance(this);
        }
    }
}
