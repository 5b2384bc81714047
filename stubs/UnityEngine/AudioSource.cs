// Stand-in for UnityEngine.AudioSource: keeps its settings and plays silently, counting as playing for the clip's length.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private float playingUntil = -1f, pausedLeft;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get { return Time.unscaledTime < playingUntil; }
        }

        public void Play()
        {
            // Pitch is ignored: a clip always lasts clip.length seconds of unscaled time here,
            // while in Unity a higher pitch ends it sooner.
            playingUntil = clip == null ? -1f : loop ? float.PositiveInfinity : Time.unscaledTime + clip.length;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                playingUntil = Mathf.Max(playingUntil, Time.unscaledTime + clip.length);
            }
        }

        public void Stop()
        {
            playingUntil = -1f;
            pausedLeft = 0f;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                pausedLeft = playingUntil - Time.unscaledTime;
                playingUntil = -1f;
            }
        }

        public void UnPause()
        {
            if (pausedLeft > 0f)
            {
                playingUntil = Time.unscaledTime + pausedLeft;
                pausedLeft = 0f;
            }
        }
    }
}
