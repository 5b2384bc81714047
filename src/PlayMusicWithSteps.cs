using System;
using UnityEngine;

/// <summary>
/// The game's music: the intro loops from boot, and the solo is layered on while the player is
/// stepping (BiPed.playMusic) and paused while they stand still, so the music follows the steps.
/// Each section counts its beat from its tempo and wraps it at the end of its clip; bystanders dance
/// to beatInSolo, scaled by totalMusicGrooviness.
/// </summary>
public class PlayMusicWithSteps : MonoBehaviour
{
    [Serializable]
    public class Section
    {
        public AudioClip clip;
        public float beatsPerMinute = 120f;
        public float volume = 1f;
        public float grooviness = 1f;
        public float fadeInSpeed = 4f;
        public float fadeOutSpeed = 1f;

        [NonSerialized] public float beat;
        [NonSerialized] public float fadeAmount;
        AudioSource source;
        bool hasStarted;
        bool isPaused;

        public void UpdateSection(bool shouldPlay, float deltaTime, GameObject owner)
        {
            if (source == null)
            {
                source = owner.AddComponent<AudioSource>();
                source.clip = clip;
                source.loop = true;
                source.outputAudioMixerGroup = GlobalReferences.Instance.musicMixer;
            }

            fadeAmount = Mathf.MoveTowards(fadeAmount, shouldPlay ? 1f : 0f, deltaTime * (shouldPlay ? fadeInSpeed : fadeOutSpeed));
            source.volume = volume * fadeAmount;

            if (fadeAmount > 0f)
            {
                if (!hasStarted)
                {
                    hasStarted = true;
                    source.Play();
                }
                else if (isPaused)
                {
                    isPaused = false;
                    source.UnPause();
                }

                beat += deltaTime * beatsPerMinute / 60f;
                float lengthInBeats = clip != null ? clip.length * beatsPerMinute / 60f : 0f;
                if (lengthInBeats > 0f)
                {
                    beat %= lengthInBeats;
                }
            }
            else if (hasStarted && !isPaused)
            {
                isPaused = true;
                source.Pause();
            }
        }
    }

    public Section intro = new Section { grooviness = 0.25f };
    public Section solo = new Section { grooviness = 0.75f };

    public float beatInSolo
    {
        get { return solo.beat; }
    }

    public float totalMusicGrooviness { get; private set; }

    public void UpdateMusic()
    {
        var biPed = BiPed.Instance;
        bool isStepping = biPed != null && biPed.playMusic;
        float deltaTime = Game.unscaledDeltaTime;

        intro.UpdateSection(true, deltaTime, gameObject);
        solo.UpdateSection(isStepping, deltaTime, gameObject);

        totalMusicGrooviness = intro.fadeAmount * intro.grooviness + solo.fadeAmount * solo.grooviness;
    }
}
