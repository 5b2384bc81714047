/*
 * Plays the sound of the first entry whose name matches the given name, with that entry's mixer
 * and volume.
 */
using UnityEngine;
using System;

public class AnimatedSoundEvents : MonoBehaviour
{
	[Serializable]
	public class Sound
	{
		public string name;
		public AudioClip sound;
		public AudioMixerType mixer;
		public float volume = 1;
	}
	
	public Sound[] sounds = null;
	
	public void PlaySound(string soundName)
	{
		foreach(var s in sounds)
		{
			if(s.name == soundName)
			{
				Utils.Play(s.sound,s.mixer,s.volume);
				break;
			}
		}
	}
}
