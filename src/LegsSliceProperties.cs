/*
 * Sound sets the legs slice plays on crack and overstep deaths.
 */
using UnityEngine;
using System;

[Serializable]
public partial class LegsSliceProperties : CharacterSliceProperties {
	public RandomSoundCollection crackDeathSounds;
	public RandomSoundCollection overStepDeathSound;
}
