/*
 * Extension methods that accept a RandomSoundCollection reference that may be null; each forwards
 * to the matching internal method only when the collection exists, and NextSound returns null
 * otherwise.
 */
using UnityEngine;

public static class RandomSoundCollectionHelper
{
    public static void PreloadNextClip(this RandomSoundCollection collection)
    {
        if(collection != null)
        {
            collection.__PreloadNextClipInternal();
        }
    }

    public static void PlayNextSound(this RandomSoundCollection collection, AudioMixerType mixerGroup, float volumeScale = 1)
    {
        if (collection != null)
        { 
            collection.__PlayNextSoundInternal(mixerGroup, volumeScale);
        }
    }

    public static AudioClip NextSound(this RandomSoundCollection collection)
    {
        if (collection != null)
        {
            return collection.__GetNextSoundToPlayInternal();
        }

        return null;
    }
}
