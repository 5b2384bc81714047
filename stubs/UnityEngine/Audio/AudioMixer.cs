// Stand-in for UnityEngine.Audio.AudioMixer: keeps named float parameters and one group per name asked for.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> parameters = new Dictionary<string, float>();
        private Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        /// <summary>
        /// Always returns exactly one group, made the first time a path is asked for; Unity returns
        /// only existing matching groups, which may be none or several.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup group;
            if (!groups.TryGetValue(subPath, out group))
            {
                group = new AudioMixerGroup { name = subPath };
                groups[subPath] = group;
            }
            return new[] { group };
        }
    }
}
