/*
 * Drives the main game camera. Awake registers the instance and builds one AudioSource per
 * AudioMixerType. Static accessors expose the camera, its pose and sound playback, and fall back
 * to Camera.main or defaults when no instance exists. Each frame OnPreCull records the pose into
 * cameraStateWas, may apply overrideCameraState, refreshes the field of view, sets a temporary
 * shadow distance and adds random shake from the queued shakers. OnPostRender puts back the shadow
 * distance saved in OnPreCull, so the two run as a pair around each render.
 */
using System.Collections.Generic;
using UnityEngine;
using Moments;

public struct CameraState
{
	public Vector3 pos;
	public Quaternion rot;
	public float fov;
	public float drag;
	public float acceleration;
	/// <summary>
	/// A default struct has fov 0 and so counts as invalid, which means an override only takes
	/// effect once a positive fov is set.
	/// </summary>
	public bool IsValid {
		get {
			return fov > 0;
		}
	}
}

public class MainCamera : MonoBehaviour {
	public static List<CameraShaker> cameraShakers = new List<CameraShaker>();

	public struct CameraShaker
	{
		public float startTime;
		public float endTime;
		public float startRadius;
		public float endRadius;
	}

	public FieldOfViewSetter fovSetter;
	[System.NonSerialized]
	public AudioSource[] audioSources;
	public static CameraState overrideCameraState;
	public AudioSource GetSourceForType(AudioMixerType mixerGroup)
	{
		// Indexes by the enum's integer value, so it lines up with the array built in Awake only
		// while the enum values run 0, 1, 2 … without gaps.
		return audioSources.GetClampedElementOrDefault((int)mixerGroup);
	}
	public static void PlaySound(AudioClip clip, AudioMixerType mixerGroup, float volumeControl = 1f)
	{
		if (s_Instance != null) {
			AudioSource audioSource = s_Instance.GetSourceForType (mixerGroup);
			if (audioSource != null)
				audioSource.PlayOneShot (clip, volumeControl);
		}
	}

	public static RenderTexture _mainRenderTarget;
	public static RenderTexture mainRenderTarget
	{
		get {
			return null;
		}
	}

	public AudioListener listener;
	public static MainCamera s_Instance;
	private Camera cam;
	public static Camera Instance
	{
		get
		{
			if (s_Instance != null)
				return s_Instance.cam;

			return Camera.main;
		}
	}

	public static Transform InstanceTransform
	{
		get
		{
			return (Instance != null) ? Instance.transform : null;
		}
	}
	public static Vector3 InstancePos
	{
		get
		{
			return (InstanceTransform != null) ? InstanceTransform.position : Vector3.zero;
		}
		set
		{
			if(InstanceTransform != null)
				InstanceTransform.position = value;
		}
	}
	public static Quaternion InstanceRot
	{
		get
		{
			return (InstanceTransform != null) ? InstanceTransform.rotation : Quaternion.identity;
		}
		set
		{
			if(InstanceTransform != null)
				InstanceTransform.rotation = value;
		}
	}

	public static Vector3 ListenerPos
	{
		get
		{
			if(s_Instance != null && s_Instance.listener != null)
				return s_Instance.listener.transform.position;
			return InstancePos;
		}
	}
	public static void AddCameraShake(float startRadius, float endRadius, float length, float timeOffset = 0)
	{
		// A positive timeOffset queues the shake for later, and OnPreCull keeps it but skips it
		// until startTime. Example: length 2 and offset 0.5 at time 10 give a shake active from
		// 10.5 to 12.5.
		float startTime = Game.unscaledTime + timeOffset;
		cameraShakers.Add(
			new CameraShaker() {
				startTime = startTime,
				endTime = startTime + length,
				startRadius = startRadius,
				endRadius = endRadius,
			});
	}

	public Camera sharingOverlayOrthoCamera;


	public Moments.Recorder recorder;

	void Awake()
	{
		s_Instance = this;
		cam = GetComponent<Camera>();
		fovSetter = GetComponent<FieldOfViewSetter>();
		
		var mixerGroupNames = System.Enum.GetNames(typeof(AudioMixerType));
		audioSources = new AudioSource[mixerGroupNames.Length];
		// Requires an AudioListener on this object or a child, because every added source goes
		// onto the listener's GameObject.
		listener = GetComponentInChildren<AudioListener>();
		var audioSourceObject = listener.gameObject;
		
		for(int i = 0; i < mixerGroupNames.Length; i++)
		{
			audioSources[i] = audioSourceObject.AddComponent<AudioSource>();
			audioSources[i].outputAudioMixerGroup = GlobalReferences.Instance.masterMixer.FindMatchingGroups(mixerGroupNames[i]).GetElementOrDefault(0);
		}

		recorder = GetComponentInChildren<Recorder>();
	}

	public void UpdateAndCaptureSharingFrame()
	{
		if (recorder == null)
			return;

		RenderTexture byTime = recorder.UpdateAndCaptureFrame (Time.unscaledDeltaTime, mainRenderTarget);
		if (byTime != null) {
			sharingOverlayOrthoCamera.clearFlags = CameraClearFlags.Depth;
			sharingOverlayOrthoCamera.targetTexture = byTime;
			var lightTrans = LightingSettings.mainLight.transform;
			// The main light is pointed along the startup lighting direction only for the overlay
			// render and then restored, so the main render keeps its own light direction.
			var prevRot = lightTrans.rotation;
			lightTrans.rotation = Quaternion.LookRotation (LightingSettings.Instance.startupSettings.settings.direction, Vector3.up);
			sharingOverlayOrthoCamera.Render ();
			lightTrans.rotation = prevRot;
			sharingOverlayOrthoCamera.targetTexture = null;
		}
	}

	public static CameraState cameraStateWas;

	private void OnPreCull()
	{
		cameraStateWas.pos = transform.position;
		cameraStateWas.rot = transform.rotation;
		cameraStateWas.fov = fovSetter.desiredXFieldOfView;

		// Only a non-positive drag applies here. With drag 0 the override pose is also recorded as
		// cameraStateWas. With a negative drag the override is applied but the pre-override pose
		// stays recorded.
		if (overrideCameraState.IsValid && overrideCameraState.drag <= 0) {
			transform.position = overrideCameraState.pos;
			transform.rotation = overrideCameraState.rot;
			fovSetter.desiredXFieldOfView = overrideCameraState.fov;

			if (overrideCameraState.drag == 0) {
				cameraStateWas.pos = transform.position;
				cameraStateWas.rot = transform.rotation;
				cameraStateWas.fov = fovSetter.desiredXFieldOfView;
			}
		}

		fovSetter.UpdateFeildOfView ();

		prevShadowDistance = QualitySettings.shadowDistance;

		float shadowDistance = prevShadowDistance;
		{
			// Each step blends from the previous result. The settings-menu factor pulls the value
			// toward 15, and a startup transition amount of 0 forces 6.5 while 1 leaves it
			// unchanged.
			shadowDistance = Mathf.Lerp (shadowDistance, 15f, Utils.LinearInverse(Mathf.Abs(1f - Game.Instance.settingsMenuAmount)));
			shadowDistance = Mathf.Lerp (6.5f, shadowDistance, Game.Instance.startupCameraTransitionOutAmount);

			float finalCameraY = Game.Instance.launcherMachine.finalCameraPosition.position.y;
			// Pulls toward 5.5 as the launcher animation completes and the camera nears the final
			// height. Example: 1.5 units below finalCameraY gives InverseLerp 0.5, so at full
			// animation the weight is 0.5.
			shadowDistance = Mathf.Lerp (shadowDistance, 5.5f, Game.Instance.launcherMachine.animatedAmountToFinalCamera 
				* Mathf.InverseLerp (finalCameraY - 3, finalCameraY, transform.position.y));

			var deliveryTruck = Game.Instance.mainButtons.deliveryTruck;
			if (deliveryTruck != null)
				shadowDistance = Mathf.Lerp (shadowDistance, deliveryTruck.shadowDistanceWhenZoomedIn, deliveryTruck.zoomedInAmount);

			QualitySettings.shadowDistance = shadowDistance;
		}

		{ 
			Vector2 shakeOffset = Vector2.zero;
			// Iterates backwards so RemoveAt does not skip the entry that follows a removed one.
			for (int i = cameraShakers.Count - 1; i >= 0; --i) {
				var cameraShake = cameraShakers [i];

				if (Game.unscaledTime > cameraShake.endTime) {
					cameraShakers.RemoveAt (i);
					continue;
				}
				if (Game.unscaledTime < cameraShake.startTime)
					continue;

				// Example: radii 1 to 0 over 2 seconds give a radius of 0.5 at the midpoint. The
				// offsets from all active shakers are summed.
				float radius = Mathf.Lerp (cameraShake.startRadius, cameraShake.endRadius, Mathf.InverseLerp (cameraShake.startTime, cameraShake.endTime, Game.unscaledTime));
				shakeOffset += Random.insideUnitCircle * radius;
			}
			transform.position += (transform.up * shakeOffset.y + transform.right * shakeOffset.x);
		}
	}
	private float prevShadowDistance;
	private void OnPreRender()
	{
		cam.clearFlags = CameraClearFlags.Depth;
		cam.targetTexture = mainRenderTarget;
	}
	private void OnPostRender()
	{
		QualitySettings.shadowDistance = prevShadowDistance;
		cam.targetTexture = null;
	}
}
