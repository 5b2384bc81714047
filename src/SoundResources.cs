/*
 * Lists sound collections as a path plus a count and hands out a SoundResource per index, each
 * loading its clip asynchronously from Resources on first use. The settings asset itself is loaded
 * once from Resources under the name SoundResources and cached.
 */
using System;
using UnityEngine;

public class SoundResource
{
    public int index;
    public string path;
    public float chance;
    
    private ResourceRequest _resourceRequest;

    /// <summary>
    /// The request starts on first access and is reused after that; the resource name is the path
    /// followed by the index padded to two digits, so index 3 appends 03.
    /// </summary>
    public ResourceRequest resourceRequest
    {
        get
        {
            if (_resourceRequest == null)
            {
                _resourceRequest = Resources.LoadAsync(path + index.ToString("D2"));
            }
            return _resourceRequest;
        }
    }

    public AudioClip audioClip
    {
        get
        {
            return resourceRequest.asset as AudioClip;
        }
    }
}

[CreateAssetMenu]
public class SoundResources : ScriptableObject
{
    [Serializable]
    public class SoundCollection
    {
        public string path;
        public int count;
        private SoundResource[] _sounds;
        public SoundResource[] sounds
        {
            get
            {
                // The array is rebuilt whenever count no longer matches, which drops the earlier
                // resources and their requests.
                if (_sounds == null || _sounds.Length != count)
                {
                    _sounds = new SoundResource[count];

                    for (int i = 0; i < count; i++)
                    {
                        _sounds[i] = new SoundResource()
                        {
                            path = path,
                            index = i,
                            chance = 1f
                        };
                    }
                }
                return _sounds;
            }
        }

    }
    public SoundCollection[] sounds;

    public SoundCollection GetSoundCollection(int soundCollection)
    {
        return Utils.GetElementOrDefault(sounds, soundCollection);
    }

    static SoundResources _Instance;
    public static SoundResources Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = Resources.Load("SoundResources") as SoundResources;
            }
            return _Instance;
        }
    }
}
