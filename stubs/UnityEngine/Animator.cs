// Stand-in for UnityEngine.Animator: keeps the parameters set; a state or trigger with a clip in stateClips (a host hook) plays it, sending its events; the first state added is the default, played on enable.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public Dictionary<string, AnimationClip> stateClips = new Dictionary<string, AnimationClip>();
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private AnimationClip playing;
        private string defaultState;
        private float playStart, playedTo;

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
                playing = c;
                playStart = Time.time;
                playedTo = -1f;
            }
        }

        public void SetTrigger(string name)
        {
            parameters[name] = !stateClips.ContainsKey(name);
            Play(name);
        }

        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public int GetInteger(string name) { return Get<int>(name); }
        public float GetFloat(string name) { return Get<float>(name); }

        private T Get<T>(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is T t ? t : default(T);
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
