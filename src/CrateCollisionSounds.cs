/*
 * Plays the next crate collision sound when a non-kinematic crate hits something fast enough.
 */
using UnityEngine;

public class CrateCollisionSounds : MonoBehaviour {

	void OnCollisionEnter(Collision col){
		if (!GetComponent<Rigidbody>().isKinematic) {
			// Speeds 1 to 6.5 map to 0..1, eased by 1-(1-m)², so only relative speeds above about
			// 1.28 pass the 0.1 threshold.
			float multiplier=Mathf.InverseLerp(1,6.5f,col.relativeVelocity.magnitude);
			multiplier=1-Utils.Squared(1-multiplier);
			if(multiplier>0.1f)
				RandomSoundCollectionHelper.PlayNextSound(Game.Instance.mainButtons.deliveryTruck.crateCollisionSounds,AudioMixerType.Foley,1f);

		}
	}
}
