/*
 * Picks clips from a list at random while making recently chosen clips unlikely to repeat, then
 * plays or returns them. Picks pass through a short queue of 1-based clip indices (0 meaning
 * none), sized to chanceRegrowth. Each pick appends a new weighted choice and hands back the
 * oldest one, so the next clip to be returned is known early and __PreloadNextClipInternal can
 * load its audio data ahead. OnAfterDeserialize rebuilds the queue and counters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

[CreateAssetMenu]
public class RandomSoundCollection : ScriptableObject, ISerializationCallbackReceiver
{
    public List<AudioClip> clips = new List<AudioClip>();
    /// <summary>
    /// 1-based index of the clip forced as the very first pick; 0 or an out-of-range value means
    /// none.
    /// </summary>
    public int forceFirstAsIndex = 0;

    float lastPlayedAtTime = -100f;
    public float minTimeBetweenPlays = 0f;

    int[] queuedSounds;
    /// <summary>
    /// Weight multipliers by recency: index 0 applies to the newest queued slot, and the last index
    /// applies to the oldest.
    /// </summary>
    public float[] chanceRegrowth = new float[] { .01f, .1f, .5f };
    int totalClipsQueued = 0;
    public float volume = 1f;

    public float GetChance(int sound)
    {
        float chance = 1;

        // A clip queued in several slots multiplies each factor. With the queue [2, 5, 2] listed
        // oldest first, clip 2 gets 0.5 * 0.01 = 0.005 and clip 5 gets 0.1, while unqueued clips
        // keep 1.
        for (int i = 0, j = queuedSounds.Length; i < j; i++)
        {
            if(queuedSounds.GetElementOrDefault(i) == sound)
            {
                chance *= chanceRegrowth[j - i - 1];                
            }
        }

        return chance;
    }

    public int GetNextSoundToPlay()
    {
        // Counted before the empty checks, so the fill loop in __PreloadNextClipInternal ends even
        // when there are no clips.
        totalClipsQueued++;

        if (clips == null)
        {
            return 0;
        }

        int lengthOfSoundPool = clips.Count;

        if (lengthOfSoundPool <= 0)
        {
            return 0;
        }
        
        float totalChance = 0;
        for (int i = 1; i <= lengthOfSoundPool; i++)
        {
            totalChance += GetChance(i);
        }

        // Weighted draw over indices 1..n: the first index whose running total exceeds the random
        // point wins.
        float currentChanceCheck = UnityEngine.Random.value * totalChance;
        totalChance = 0;
        int indexOfSoundToPlay = 0;

        if (totalClipsQueued == 1 && forceFirstAsIndex > 0 && forceFirstAsIndex <= lengthOfSoundPool)
        {
            indexOfSoundToPlay = forceFirstAsIndex;
        }
        else
        {
            for (int i = 1; i <= lengthOfSoundPool; i++)
            {
                totalChance += GetChance(i);

                if (currentChanceCheck < totalChance)
                {
                    indexOfSoundToPlay = i;
                    break;
                }
            }            
        }

        // Returns the head of the queue, which is the pick made queue-length calls earlier, not
        // the one just drawn.
        int oldindexOfSoundToPlay = queuedSounds[0];

        for (int i = 1; i < queuedSounds.Length; i++)
        {
            queuedSounds[i-1] = queuedSounds[i];
        }

        queuedSounds[queuedSounds.Length-1] = indexOfSoundToPlay;

        return oldindexOfSoundToPlay;
    }

    public AudioClip __GetNextSoundToPlayInternal()
    {
        // The first fill ensures the queue is full before taking from it; the second requests
        // loading of the new head.
        __PreloadNextClipInternal();

        int oldindexOfSoundToPlay = GetNextSoundToPlay();

        __PreloadNextClipInternal();
        
        if (oldindexOfSoundToPlay > 0 && oldindexOfSoundToPlay <= clips.Count)
        {
            return clips[oldindexOfSoundToPlay - 1];
        }

        return null;
    }

    public void __PlayNextSoundInternal(AudioMixerType mixerGroup, float volumeScale)
    {
        __PreloadNextClipInternal();

        // lastPlayedAtTime starts at -100, so the first play passes unless minTimeBetweenPlays is
        // 100 or more; a throttled call draws no clip.
        if (Game.unscaledTime - lastPlayedAtTime < minTimeBetweenPlays)
        {
            return;
        }

        lastPlayedAtTime = Game.unscaledTime;

        var clip = __GetNextSoundToPlayInternal();
        if (clip != null)
        {
            Utils.Play(clip, mixerGroup, volumeScale*volume);
        }
    }

    public bool __PreloadNextClipInternal()
    {
        // Fills the queue on first use; with the default three slots, three picks put the forced
        // first clip at the head.
        while (totalClipsQueued < chanceRegrowth.Length)
        {
            GetNextSoundToPlay();
        }

        int oldindexOfSoundToPlay = queuedSounds[0];
        bool isLoaded = false;

        if (oldindexOfSoundToPlay > 0 && oldindexOfSoundToPlay <= clips.Count)
        {
            var c = clips[oldindexOfSoundToPlay - 1];

            if (c != null && c.loadState == AudioDataLoadState.Unloaded)
            {
                c.LoadAudioData();
            }

            if (c != null)
            {
                // LoadAudioData may leave the clip still loading, so this can return false right
                // after the request.
                isLoaded = c.loadState == AudioDataLoadState.Loaded;
            }
        }

        return isLoaded;
    }

    public void OnBeforeSerialize()
    {
    }

    public bool RemoveMissingFiles()
    {
        bool changed = false;

        // Walks backwards so that RemoveAt does not shift entries not yet visited.
        for (int i = clips.Count - 1; i >= 0; i--)
        {
            if (clips[i] == null)
            {
                clips.RemoveAt(i);
                changed = true;
            }
        }

        return changed;
    }

    public void OnAfterDeserialize()
    {
        RemoveMissingFiles();

        totalClipsQueued = 0;
        lastPlayedAtTime = -100f;
        // Queue length follows chanceRegrowth; the counters reset, so the forced first pick and
        // the throttle apply afresh.
        queuedSounds = new int[chanceRegrowth.Length];
    }
}
