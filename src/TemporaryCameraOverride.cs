/*
 * While enabled, drives the main camera by writing a camera state built from this object's
 * transform into MainCamera.overrideCameraState every frame. Update adds an optional shake offset
 * and field of view, then writes the state; LateUpdate writes it again from cameraState after the
 * frame's movement. When snapOn is set, the first frame after enabling uses zero drag, so the
 * camera jumps rather than easing in.
 */
using UnityEngine;

public class TemporaryCameraOverride : MonoBehaviour {
	public float drag = -1;
	public float acceleration = 20;
	public float fov;
	public float shakeMagnitude;
	public float shakeChangeSpeed;
	public bool snapOn;

	float currentCameraShakeTime = 0;
	Vector2 currentCameraShakeOffset = Vector2.zero;
	bool makeNextFrameInstant;

	void OnEnable()
	{
		currentCameraShakeOffset = Vector2.zero;
		// Starting the timer at 1 makes the first Update with shake pick a new offset at once.
		currentCameraShakeTime = 1;

		if(snapOn)
			makeNextFrameInstant = true;
	}
	
	// Update is called once per frame
	public void Update () {
		
		if(MainCamera.s_Instance != null)
		{
			CameraState desiredState = new CameraState();
			desiredState.pos = transform.position;
			desiredState.rot = transform.rotation;
			desiredState.drag = drag;
			desiredState.acceleration = acceleration;
			
			if(makeNextFrameInstant)
			{
				// Force a single "move" instant so that if desired - there is no move from last camera state.
				if(desiredState.drag > 0)
					desiredState.drag = 0;
			}
			
			if(shakeMagnitude > 0)
			{
				// A new offset is picked each time the timer passes 1; a shakeChangeSpeed of 10
				// gives a new one about every tenth of a second.
				currentCameraShakeTime += Time.deltaTime * shakeChangeSpeed;
				if(currentCameraShakeTime > 1)
				{
					currentCameraShakeTime = currentCameraShakeTime % 1;
					currentCameraShakeOffset = Random.insideUnitCircle * shakeMagnitude;
				}
			}
			else
			{
				currentCameraShakeOffset = Vector2.zero;
				currentCameraShakeTime = 0;
			}
			
			// The offset moves along the transform's own up and right axes.
			desiredState.pos += (desiredState.rot * Vector3.up) * currentCameraShakeOffset.y + 
					(desiredState.rot * Vector3.right) * currentCameraShakeOffset.x;

			if(fov > 0)
			{
				desiredState.fov = fov;
			}
			else
			{
				// A nonpositive fov keeps the field of view the camera is already aiming for.
				desiredState.fov = MainCamera.s_Instance.fovSetter.desiredXFieldOfView;
			}
				
			if(BiPed.Instance != null && BiPed.Instance.HasStartedStepping)
				BiPed.Instance.legStrength = 0;
				
			MainCamera.overrideCameraState = desiredState;
		} // MainCamera not null
	}
	
	public CameraState cameraState
	{
		get
		{
			CameraState desiredState = new CameraState();
			desiredState.pos = transform.position;
			desiredState.rot = transform.rotation;
			desiredState.drag = drag;
			desiredState.acceleration = acceleration;
			
			desiredState.pos += (desiredState.rot * Vector3.up) * currentCameraShakeOffset.y + 
					(desiredState.rot * Vector3.right) * currentCameraShakeOffset.x;

			if(fov > 0)
			{
				desiredState.fov = fov;
			}
			else
			{
				desiredState.fov = MainCamera.s_Instance.fovSetter.desiredXFieldOfView;
			}
				
			return desiredState;
		}
	}
	
	public void LateUpdate () {
		if(MainCamera.s_Instance != null)
		{
			// Written again after Update so the override reflects transform changes made during
			// the frame, keeping the snap that Update chose.
			MainCamera.overrideCameraState = cameraState;
			if(makeNextFrameInstant && MainCamera.overrideCameraState.drag > 0)
				MainCamera.overrideCameraState.drag = 0;
			makeNextFrameInstant = false;
		} // MainCamera not null
	}
}
