/*
 * Turns the object toward the main camera, or toward the UI camera for objects on the screen-space
 * 3D UI layer, blending by amount; this also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FaceCamera : MonoBehaviour
{
	public float amount = 1f;
	public Quaternion rotationOffset = Quaternion.identity;

	// Use this for initialization
	void Start()
	{
	}

	void LateUpdate()
	{
		var cameraTransform = MainCamera.InstanceTransform;
		if( gameObject.layer == Layers.UI_ScreenSpace3D )
			cameraTransform = UICamera.InstanceTransform;
		if( cameraTransform != null )
		{
			// Resetting the local rotation first makes each frame's blend start from the parent's
			// orientation, so amount 0.5 stays halfway instead of creeping further every frame.
			transform.localRotation = Quaternion.identity;
			Quaternion startingRotation = transform.rotation;
			Quaternion idealRotation = rotationOffset * Quaternion.LookRotation( transform.position - cameraTransform.position, transform.up );
			transform.rotation = Quaternion.Slerp( startingRotation, idealRotation, amount );
		}
	}
}
