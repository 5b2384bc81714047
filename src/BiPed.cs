/*
 * Drives one character's legs: it builds feet from the meshes whose names begin with "Foot", steps
 * them, and keeps the torso and head above them with spring forces. FixedUpdate calls UpdateAlive
 * while the character is alive. In UpdateAlive, input lifts the current foot, carries it forward
 * and puts it down, and the next press moves on to the next foot. FallOver switches to death
 * handling, which FixedUpdate then plays out with extra acceleration. Body and camera snapshots
 * taken during the last two steps let StartRevive rewind that death frame by frame. The static
 * ActiveDeadInstance takes priority over the turntable's selected legs in Instance.
 */
using UnityEngine;

public class BiPed : CharacterSlice {

	/// <summary>
	/// Number of fixed frames of post-death acceleration that FallOver starts. FixedUpdate divides
	/// the frames left by this, so t falls from 49/50 to 0.
	/// </summary>
	private const int totalNumberOfFixedFramesToAccelerateFor = 50;
	private const int minumumFramesOfAirTime = 12;
	#region movement properties
	/// <summary>
	/// Tuning values for walking, posture, dancing and death. The movementProperties accessor reads
	/// them from Game.Instance, so every biped reads the same set.
	/// </summary>
	[System.Serializable]
	public class MovementProperties {
		public bool isInvincible;
		public float footSpeed = 1f;
		public float forwardAcceleration = 1f;
		public float upSpeed = 1f;
		public float downSpeed = 1f;
		public float xCorrectSpeed = 5f;
		public float xFriction = 0.9f;
		public float yFrictionWhenLiftingFoot = 0.5f;
		public float zFrictionWhenDroppingFoot = 0.95f;
		public float zFrictionWhenTouchingGround = 0.95f;
		public float groundedFootSpeed = 1f;
		public float groundedForwardAcceleration = 1f;
		public AnimationCurve frontFootDropCurve;

		public float footAngleWhenFullyStretched = 75f;
		public float spreadLengthOfFullAngle = 1.9f;
		public float angleGroundedFootFromStretchepPercentage = 0.5f;
		public float fullySpreadLength= 2.5f;
		public float stretchWarningTime = 0.2f;
		public float maxGroundedDistanceBetweenFeet = 2f;
		public AnimationCurve pelvisBob;

		public float footSpeedVariance = 1f;
		public float footSpeedChangeTimeMin = 1f;
		public float footSpeedChangeTimeMax = 1.5f;
		public bool dieFromSteppingTooFar;
		public float footMassWhenBeingLifted = 0.2f;
		public float footDragWhenBeingLifted = 5f;
		public float pelvicForce = 100f;
		public float pelvicRotationFixForce = 100f;
		public Vector3 pelvisFriction = Vector3.one;

		public float maxForwardStep = 0.4f;
		public float pelvisForwardAmount = 0.5f;
		public float bodyDensity = 0.4f;

		public float stepMinHeight = 0.05f;
		public float stepTopHeight = 0.3f;

		public AnimationCurve danceRotation;
		public AnimationCurve dancePelvisX;
		public AnimationCurve dancePelvisY;
		public AnimationCurve dancePelvisZ;

		public float speedupAmountFromNotStopping = 1.15f;
		public float speedupFromNotStoppingStartTime = 1f;
		public float speedupFromNotStoppingFullTime = 5f;

		public float delayBeforePlayingDeathVO = 0.25f;
	}
	#endregion
	#region other stuff
	/// <summary>
	/// hasFallenOver is true for any value except NotDead. FallOver sets the other values, and the
	/// end of revive playback sets NotDead again.
	/// </summary>
	public enum DeathType {
		NotDead,
		Crack,
		Stretch,
		HitByCar,
	}

	/// <summary>
	/// When set, these override the turntable lookup in desiredBodySlice and desiredHeadSlice.
	/// Destroy clears them, so DestroyActiveDeadInstance must destroy the slices before it destroys
	/// the legs.
	/// </summary>
	public BodySlice forcedBodySlice;
	public HeadSlice forcedHeadSlice;
	#endregion

	/// <summary>
	/// SliceCreated appends one Foot per matching body. The posture code reads feet[0] and feet[1]
	/// directly, so stepping needs at least two feet.
	/// </summary>
	public Foot[] feet = new Foot[0];
	public GameObject crackDeathEffectPrefab;

	public CharacterRigidbody pelvis { get { return baseBody; } }
	/// <summary>
	/// Clears the static dead-instance reference when it points here, so Instance does not go on
	/// returning a destroyed object.
	/// </summary>
	public override void Destroy() {
		if (this == ActiveDeadInstance) {
			ActiveDeadInstance = null;
		}
		forcedHeadSlice = null;
		forcedBodySlice = null;
		base.Destroy();
	}
	public LegsSliceProperties properties {
		get {
			return base.properties as LegsSliceProperties;
		}
	}

	/// <summary>
	/// Queries the turntable on each access unless a forced slice is set. The result can change
	/// between frames, so callers re-read it rather than caching it.
	/// </summary>
	public BodySlice desiredBodySlice {
		get {
			if (forcedBodySlice != null) {
				return forcedBodySlice;
			}
			return CharacterTurnTable.Instance.GetMatchingSlice(this, (int)CharacterSlice.Type.Body) as BodySlice;
		}
	}
	public HeadSlice desiredHeadSlice {
		get {
			if (forcedHeadSlice != null) {
				return forcedHeadSlice;
			}
			return CharacterTurnTable.Instance.GetMatchingSlice(this, (int)CharacterSlice.Type.Head) as HeadSlice;
		}
	}
	/// <summary>
	/// The body slice's connectFromBody, or null when there is no body slice. The posture code
	/// skips the belly spring when this is null.
	/// </summary>
	public CharacterRigidbody belly { get {
			BodySlice c = desiredBodySlice;
			if (c != null) {
				return c.connectFromBody;
			}
			return null;
		}
	}
	public CharacterRigidbody head {
		get {
			HeadSlice c = desiredHeadSlice;
			if (c != null) {
				return c.connectFromBody;
			}
			return null;
		}
	}
	public MovementProperties movementProperties { get { return Game.Instance.movementProperties; } }
	/// <summary>
	/// SliceCreated recomputes both values: the sum of groin-to-ankle distances, and that sum
	/// divided by the foot count. averageLegLength is the unit for the stretch and spacing limits.
	/// </summary>
	public float totalLegLength = 2f;
	public float averageLegLength = 1f;

	public int numberOfRevives;

	public Foot footThatCausedDeath;
	public Crack killedByCrack;

	private float timeOfNextLetGo;

	#region psot update client properties
	private int _currentFootIndex;
	/// <summary>
	/// Every write goes through Utils.Mod with feet.Length, so the increments in UpdateAlive and
	/// the decrements in StartRevive cycle through the feet.
	/// </summary>
	private int currentFootIndex {
		get {
			return _currentFootIndex;
		}
		set {
			_currentFootIndex = Utils.Mod(value, feet.Length);
		}
	}
	#endregion
	#region fixed update client properties
	/// <summary>
	/// The value of differenceBetweenSoles when the current foot was lifted. UpdateAlive subtracts
	/// it to measure how far the foot has travelled for the lift-height curve.
	/// </summary>
	private float backFootDistanceWhenPickedUp;
	private bool hasPressedOnce;
	/// <summary>
	/// Set when the current foot leaves the ground. ResetCurrentStep clears it when the index
	/// advances.
	/// </summary>
	private bool hasLiftedCurrentFoot;
	public bool slidOverCrack;
	/// <summary>
	/// Counts FixedUpdate calls and is compared with startedLiftingCurrentFootAtFixedFrame to time
	/// the arm swing.
	/// </summary>
	private int fixedFrameCount;
	private float speedUpTimer;
    #endregion
    #region death state things
    public DeathType deathType = DeathType.NotDead;

	/// <summary>
	/// -1 means no stretch feedback is running. Revive resets it to -1.
	/// </summary>
	public float startedStretchFeedbackAtUnscaledTime = -1f;
	private ParticleTimeUnscaled stretchFeedbackInstance;
	/// <summary>
	/// -1 when no rewind is running. StartRevive sets it to recordedFrames, and FixedUpdate counts
	/// it down by one each frame. Reaching 0 finishes the revive and sets -1 again.
	/// </summary>
	private int playbackwardsFrame = -1;
	private float m_unscaledTimeOfDeath;

	public Vector3 wasHitByCarAtPoint = Vector3.zero;
	#endregion

	/// <summary>
	/// When non-null this is what Instance returns. The static Update helpers drive it together
	/// with its forced body and head slices.
	/// </summary>
	public static BiPed ActiveDeadInstance = null;
	public AllBodies allBodies { get {
			return AllBodies.ForBiPed(this);
		}
	}

	/// <summary>
	/// RecordFrame fills position, rotation and fieldOfView from the camera mover into the 120-slot
	/// ring storedCameraFrames.
	/// </summary>
	public struct CameraState {
		public Vector3 position;
		public Quaternion rotation;
		public float fieldOfView;
		public bool affectCameraLagger;
	}
	/// <summary>
	/// Starts high so the head begins on the "Normal" mesh. FixedUpdate resets it to 0 when the
	/// feet spread wide, which shows "Pant" for the next 0.25 s.
	/// </summary>
	private float pantingTimer = 100f;
	private float startedSteppingAtUnscaledTime = -1f;
	public float dontPlayImpactSoundUntilAfterUnscaledTime = -1f;
	/// <summary>
	/// Only ever extends the deadline. For example, a deadline at 10 with the clock at 9 and
	/// seconds 0.5 gives 9.5, and Max keeps 10.
	/// </summary>
	public void DontPlayImpactSoundsForUnscaledTime(float seconds) {
		dontPlayImpactSoundUntilAfterUnscaledTime = Mathf.Max(dontPlayImpactSoundUntilAfterUnscaledTime, Game.unscaledTime + seconds);
	}
	/// <summary>
	/// Ring buffer indexed by currentCameraFrame, wrapping at 120.
	/// </summary>
	public CameraState[] storedCameraFrames = new CameraState[120];
	public Crack lastCrackSteppedOver;

	/// <summary>
	/// Becomes true on the first accepted press, or when the character dies without having pressed.
	/// </summary>
	public bool HasStartedStepping { get {
			return hasPressedOnce || hasFallenOver;
		}
	}

	public bool hasFallenOver { get {
			return deathType != DeathType.NotDead;
		}
	}

	/// <summary>
	/// Builds feet from mesh bounds. The toe anchor is at the minimum y and minimum z, the heel at
	/// the maximum y and minimum z, and the length is the y extent, so the local y axis runs along
	/// the foot. Feet are made kinematic and stop colliding because the Foot code positions them.
	/// </summary>
	protected override void SliceCreated() {
		int numberOfLegsOnSides = 0;
		groinOffset = Vector3.zero;
		breathingTimer = Random.value * 100f;
		dancingTimerOffset = Random.value;
		foreach (var item in bodies) {
			if (item.name.StartsWith("Foot")) {
				Foot f = new Foot();
				Mesh mesh = item.sharedMesh;
				f.toeAnchor = new Vector3(0, mesh.bounds.min.y, mesh.bounds.min.z);
				f.heelAnchor = new Vector3(0, mesh.bounds.max.y, mesh.bounds.min.z);
				f.footLength = mesh.bounds.size.y;
				f.bodyContainer = item;
				f.biPed = this;
				item.body.isKinematic = true;
				item.body.detectCollisions = false;
				item.foot = f;
				feet = feet.Append(f);
			}
			// Each thigh's parent anchor counts toward the groin. Thighs at (-0.2,-0.1,0) and
			// (0.2,-0.1,0) average to a groin offset of (0,-0.1,0) in pelvis space.
			if (item.name.StartsWith("Thigh")) {
				numberOfLegsOnSides += 1;
				groinOffset += item.parentAnchorLocalPosition;
			}
		}
		groinOffset *= 1f / numberOfLegsOnSides;
		groinWorldOffset = pelvis.transform.position - groinPos;
		totalLegLength = 0;
		// Runs after groinOffset is final because groinPos, used for the leg lengths, depends on
		// it.
		foreach (var item in feet) {
			totalLegLength += (groinPos - item.anklePos).magnitude;
			item.Initialize();
		}
		if (feet.Length > 0) {
			averageLegLength = totalLegLength / feet.Length;
		}
		// Moves the pelvis to its current position, then gives it a backward (-z) impulse of 10.
		pelvis.body.MovePosition(pelvis.body.position);
		pelvis.body.AddForce(Vector3.back * 10f, ForceMode.Impulse);
	}
	/// <summary>
	/// The body named "Pelvis" becomes connectChildrenWithBody, the body that child slices connect
	/// to.
	/// </summary>
	public override void NewBodyAdded(CharacterRigidbody body) {
		if (body.name == "Pelvis") {
			connectChildrenWithBody = body;
		}
	}

	/// <summary>
	/// Turns the rotation error into a torque, scales it per axis and applies it as relative
	/// acceleration, so the result does not depend on mass. amount acts as the spring gain.
	/// </summary>
	public static void FaceRotation(Rigidbody body, Quaternion rotation, float amount = 1f, Vector3? _axisScale = null) {
		Vector3 torque = Utils.TorqueVectorFromToRotation(body.rotation, rotation);
		Vector3 axisScale = _axisScale.HasValue ? _axisScale.Value : Vector3.one;
		torque = Vector3.Scale(axisScale, torque);
		body.AddRelativeTorque(torque * amount, ForceMode.Acceleration);
	}

	/// <summary>
	/// The target is the slice's base rotation times the body's initial rotation. The optional
	/// offset is multiplied on the left, so it is applied in world space. Does nothing for a null
	/// body.
	/// </summary>
	public static void FaceForward(CharacterRigidbody characterBody, float amount = 1f, Vector3? _axisScale = null, Quaternion? _rotationOffset = null) {
		if (characterBody != null) {
			Quaternion desiredRotation = characterBody.parentSlice.currentBaseRotation * characterBody.initialRotation;
			FaceRotation(characterBody.body, (_rotationOffset.HasValue ? _rotationOffset.Value : Quaternion.identity) * desiredRotation, amount, _axisScale);
		}
	}

	/// <summary>
	/// Rebases the legs together with the current body and head slices so the three pieces stay
	/// aligned.
	/// </summary>
	public void RebaseWholeBody(Vector3 basePos, Quaternion baseRot) {
		Rebase(basePos, baseRot);
		if (desiredBodySlice != null) {
			desiredBodySlice.Rebase(basePos, baseRot);
		}
		if (desiredHeadSlice != null) {
			desiredHeadSlice.Rebase(basePos, baseRot);
		}
	}

	public void MoveWholeBody(Vector3 amount) {
		Move(amount);
		if (desiredBodySlice != null) {
			desiredBodySlice.Move(amount);
		}
		if (desiredHeadSlice != null) {
			desiredHeadSlice.Move(amount);
		}
	}

	/// <summary>
	/// Destroys the forced slices first, because the legs' Destroy clears those references.
	/// </summary>
	public static void DestroyActiveDeadInstance() {
		if (ActiveDeadInstance != null) {
			if (ActiveDeadInstance.forcedBodySlice != null) {
				ActiveDeadInstance.forcedBodySlice.Destroy();
			}
			if (ActiveDeadInstance.forcedHeadSlice != null) {
				ActiveDeadInstance.forcedHeadSlice.Destroy();
			}
			ActiveDeadInstance.Destroy();
			ActiveDeadInstance = null;
		}
	}

	/// <summary>
	/// Updates the body and head slices before the legs.
	/// </summary>
	public static void UpdateActiveDeadInstance() {
		if (ActiveDeadInstance != null) {
			if (ActiveDeadInstance.forcedBodySlice != null) {
				ActiveDeadInstance.forcedBodySlice.Update();
			}
			if (ActiveDeadInstance.forcedHeadSlice != null) {
				ActiveDeadInstance.forcedHeadSlice.Update();
			}
			ActiveDeadInstance.Update();
		}
	}
	public static void UpdateActiveDeadInstanceBodyProperties() {
		if (ActiveDeadInstance != null) {
			if (ActiveDeadInstance.forcedBodySlice != null) {
				ActiveDeadInstance.forcedBodySlice.UpdateBodyProperties();
			}
			if (ActiveDeadInstance.forcedHeadSlice != null) {
				ActiveDeadInstance.forcedHeadSlice.UpdateBodyProperties();
			}
			ActiveDeadInstance.UpdateBodyProperties();
		}
	}

	/// <summary>
	/// Returns the dead instance if there is one, otherwise the turntable's selected legs slice.
	/// That is null when there is no turntable or when the selected slice is not a BiPed.
	/// </summary>
	public static BiPed Instance {
		get {
			if (ActiveDeadInstance != null) {
				return ActiveDeadInstance;
			}
			if (CharacterTurnTable.Instance != null) {
				CharacterSlice c = CharacterTurnTable.Instance.GetSelectedSlice(CharacterSlice.Type.Legs);
				return (c as BiPed);
			}
			return null;
		}
	}

	public Vector3 groinOffset;
	public Vector3 groinWorldOffset;
	private Vector3 groinVel;
	private Vector3 howMuchToDampenPelvis;
	/// <summary>
	/// The groin offset transformed by the pelvis into world space, so it follows the pelvis as it
	/// moves and tilts.
	/// </summary>
	public Vector3 groinPos { get {
			return pelvis.transform.TransformPoint(groinOffset);
		}
	}

	/// <summary>
	/// Returns Vector3.zero when the slice is missing; the belly and pelvis centres below do the
	/// same.
	/// </summary>
	public Vector3 headCenter { get {
			if (head != null) {
				return head.centerOfMassPos;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Vector3 bellyCenter { get {
			if (belly != null) {
				return belly.centerOfMassPos;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Vector3 pelvisCenter { get {
			if (pelvis != null) {
				return pelvis.centerOfMassPos;
			} else {
				return Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Time in unscaled seconds since the first press, or 0 before stepping starts.
	/// </summary>
	public float unscaledTimeSinceStartedStepping { get {
			if (HasStartedStepping) {
				return Game.unscaledTime - startedSteppingAtUnscaledTime;
			}
			return 0f;
		}
	}

	/// <summary>
	/// SliceCreated randomises these so bystanders breathe and dance out of phase with each other.
	/// </summary>
	public float breathingTimer = 0;
	public float dancingTimerOffset = 0;
	public float currentDancingScalar;
	/// <summary>
	/// Kept between 0.5 and 1 by UpdateAlive, and scales the torso spring gains.
	/// </summary>
	public float legStrength = 1f;
	/// <summary>
	/// Counts down the fixed frames of extra velocity damping that FixedUpdate starts after a speed
	/// spike.
	/// </summary>
	private int dampenAllVelocitiesForNextNumberOfFrames;

	private bool hasPlayedDeathVO;

	public float unscaledTimeOfDeath { get {
			return m_unscaledTimeOfDeath;
		}
	}
	/// <summary>
	/// -1 while the character is alive.
	/// </summary>
	public float unscaledTimeSinceDeath { get {
			if (hasFallenOver) {
				return Game.unscaledTime - m_unscaledTimeOfDeath;
			} else {
				return -1f;
			}
		}
	}
	/// <summary>
	/// Only the active Instance handles voice lines. It preloads the head's death clip and plays it
	/// once per death after delayBeforePlayingDeathVO, and it preloads both death-sound sets. Every
	/// biped draws its footstep effects.
	/// </summary>
	public override void Update() {
		if (gameObject == null) {
			return;
		}
		if (this == Instance) {
			if (desiredHeadSlice != null) {
				if (hasFallenOver) {
					if (!hasPlayedDeathVO) {
						RandomSoundCollectionHelper.PreloadNextClip(desiredHeadSlice.deathVO);
						if (unscaledTimeSinceDeath > movementProperties.delayBeforePlayingDeathVO) {
							RandomSoundCollectionHelper.PlayNextSound(desiredHeadSlice.deathVO, AudioMixerType.VO, 1f);
							hasPlayedDeathVO = true;
						}
					}
				}
			}
			RandomSoundCollectionHelper.PreloadNextClip(properties.crackDeathSounds);
			RandomSoundCollectionHelper.PreloadNextClip(properties.overStepDeathSound);
		}
		foreach (var item in feet) {
			item.DrawFootStepEffect();
		}
	}
	/// <summary>
	/// While alive, this is the mean foot position with x set to 0 and y fixed at 0.0625. Feet at z
	/// 1 and 3 give (0,0.0625,2). After a fall only z is set, taken from the pelvis.
	/// </summary>
	public Vector3 averageFootPos { get {
			Vector3 avg = Vector3.zero;
			if (hasFallenOver && pelvis != null && pelvis.transform != null) {
				avg.z = pelvis.transform.position.z;
			} else {
				if (feet != null && feet.Length > 0) {
					foreach (var item in feet) {
						Vector3 pos = item.transform.position;
						pos.y = 0.0625f;
						pos.x = 0f;
						avg += pos;
					}
					avg /= feet.Length;
				}
			}
			return avg;
		}
	}

	public bool HasFeet { get {
			return feet != null && feet.Length > 0;
		}
	}

	/// <summary>
	/// Returns the first foot in array order that is flagged to land on a crack and is still in the
	/// air.
	/// </summary>
	public Foot footThatIsLikelyToStepOnACrack { get {
			foreach (var item in feet) {
				if (item.isLikelyToLandOnCrack) {
					if (!item.isAttachedToGround) {
						return item;
					}
				}
			}
			return null;
		}
	}
	public Foot endangeredFoot { get {
			Foot target = footThatIsLikelyToStepOnACrack;
			if (target == null) {
				target = inFrontFoot;
			}
			return target;
		}
	}
	/// <summary>
	/// Picks the largest toe z. With the strict comparison a tie keeps the earlier foot. Returns
	/// null when there are no feet; backFoot below mirrors this with the smallest z.
	/// </summary>
	public Foot inFrontFoot { get {
			Foot inFront = null;
			foreach (var item in feet) {
				if (inFront == null || item.tippyToePos.z > inFront.tippyToePos.z) {
					inFront = item;
				}
			}
			return inFront;
		}
	}
	public Foot backFoot { get {
			Foot inBack = null;
			foreach (var item in feet) {
				if (inBack == null || item.tippyToePos.z < inBack.tippyToePos.z) {
					inBack = item;
				}
			}
			return inBack;
		}
	}
	public Foot currentFoot { get {
			if (HasFeet) {
				return feet[currentFootIndex];
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// Wraps, so with two feet and index 1 this returns feet[0].
	/// </summary>
	public Foot nextFoot { get {
			if (HasFeet) {
				return feet.GetWrappedElementOrDefault(currentFootIndex + 1);
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// Positive when the current foot is ahead. A current sole at z 3.0 and a next sole at 1.5 give
	/// 1.5.
	/// </summary>
	public float differenceBetweenSoles {
		get {
			if (!HasFeet) {
				return 0f;
			}
			return currentFoot.solePos.z - nextFoot.solePos.z;
		}
	}
	public bool isFootInTheAir { get {
			foreach (var item in feet) {
				if (!item.isAttachedToGround) {
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// -1 until a lift has started in this step.
	/// </summary>
	private int fixedFramesSinceCurrentFootWasLifted {
		get {
			if (startedLiftingCurrentFootAtFixedFrame >= 0) {
				return fixedFrameCount - startedLiftingCurrentFootAtFixedFrame;
			}
			return -1;
		}
	}
	/// <summary>
	/// Each frame runs in this order: velocity clamp, then rewind playback or recording, then alive
	/// control, then panting, then death motion, then the time scale.
	/// </summary>
	public override void FixedUpdate() {
		if (gameObject == null) {
			return;
		}
		// A body faster than 250 is clamped and starts 15 frames of 0.9 damping on all bodies.
		// Fifteen frames leave about 0.21 of the speed.
		foreach (var item in allBodies) {
			Vector3 vel = item.body.velocity;
			if (vel.magnitude > 250f) {
				dampenAllVelocitiesForNextNumberOfFrames = 15;
				item.body.velocity = vel.ClampMagnitude(250f);
			}
		}
		if (dampenAllVelocitiesForNextNumberOfFrames > 0) {
			foreach (CharacterRigidbody item in allBodies) {
				item.body.velocity *= 0.9f;
				item.body.angularVelocity *= 0.9f;
			}
			dampenAllVelocitiesForNextNumberOfFrames--;
		}
		fixedFrameCount += 1;
		// Each rewind frame restores one stored frame and zeroes velocities. Bodies stay kinematic
		// until the last frame, and feet stay kinematic after it.
		if (playbackwardsFrame > 0) {
			playbackwardsFrame--;
			bool hasFinishedPlayingBack = playbackwardsFrame <= 0;
			foreach (var item in allBodies) {
				item.RestoreFrame();
				item.body.velocity = Vector3.zero;
				item.body.angularVelocity = Vector3.zero;
				bool isFoot = item.foot != null;
				item.isKinematic = !hasFinishedPlayingBack || isFoot;
			}
			// Ending the rewind clears all death state, reconnects joints and re-applies body
			// properties. It then resets every crack from the first one past the back heel onward.
			if (hasFinishedPlayingBack) {
				CharacterTurnTable.Instance.UncorpsifyActiveDeadInstance();
				recordedFrames = 0;
				previouslyRecordedFrames = 0;
				deathType = DeathType.NotDead;
				footThatCausedDeath = null;
				m_unscaledTimeOfDeath = 0;
				Game.Instance.Resurect();
				startedStretchFeedbackAtUnscaledTime = -1f;
				playbackwardsFrame = -1;
				foreach (var item in allBodies) {
					item.jointIsConnected = true;
					item.ApplyBodyProperties();
				}
				foreach (var item in feet) {
					item.ResurectFoot();
				}
				Crack resurectToCrack = Ground.Instance.ClosestCrackAfterPosition(backFoot.heelPos.z);
				for (Crack c = resurectToCrack; c != null; c = c.nextCrack) {
					c.ResetCrack();
				}
				// The counter goes 2, 1, 0 and breaks at -1, so the closest crack and the next two
				// are filled in.
				int crackBacktrackIndex = 2;
				for (Crack c = resurectToCrack; c != null; c = c.nextCrack) {
					if (crackBacktrackIndex-- < 0) {
						break;
					}
					c.isFilledIn = true;
				}
				// Marking the step as lifted makes hasStoppedLiftingCurrentFoot true once the foot
				// is grounded, so the next press advances the index that StartRevive moved back.
				ResetCurrentStep();
				hasLiftedCurrentFoot = true;
			}
		} else {
			// Records while a foot is in the air, up to 115 frames. RestartRecording sets the
			// index to 1 after its own snapshot, so the next snapshot comes 4 frames later, and
			// one comes every 4th frame after that.
			if (recordedFrames + 5 < 120 && isFootInTheAir) {
				if (currentStepFrameIndex % 4 == 0) {
					RecordFrame();
				}
				currentStepFrameIndex++;
			}
		}
		if (!hasFallenOver) {
			UpdateAlive();
		}
		// The panting check reads only feet[0].
		if (desiredHeadSlice != null) {
			if (!feet[0].isAttachedToGround) {
				if (differenceBetweenSoles > 0.7f && !hasFallenOver) {
					pantingTimer = 0;
				}
			}
			pantingTimer += Time.deltaTime;
			desiredHeadSlice.SetHeadMesh(pantingTimer > 0.25f ? "Normal" : "Pant");
		}
		// Blends the killing foot from its death rotation toward its rest pose over the first 0.8
		// unscaled seconds. For a stretch death the target is tipped -85° and rolled 20° toward
		// the foot's side, and the foot drifts with velocity damped by 0.92 and gravity of 50.
		if (hasFallenOver) {
			if (footThatCausedDeath.footBody.isKinematic) {
				Quaternion desiredFootRotation = footThatCausedDeath.defaultRotation;
				if (deathType == DeathType.Stretch) {
					desiredFootRotation *= Quaternion.AngleAxis(-85f, Vector3.right);
					desiredFootRotation *= Quaternion.AngleAxis(20f * Mathf.Sign(footThatCausedDeath.currentBasePosition.x), Vector3.forward);
					footThatCausedDeath.currentBasePosition += footThatCausedDeath.currentVelocity * Time.deltaTime;
					footThatCausedDeath.currentVelocity *= 0.92f;
					footThatCausedDeath.currentVelocity.y -= 50f * Time.deltaTime;
				}
				Quaternion rot = Quaternion.Slerp(footThatCausedDeath.rotationAtDeath, desiredFootRotation, Mathf.InverseLerp(0, 0.8f, unscaledTimeSinceDeath));
				footThatCausedDeath.ChangeRotationButKeepAnchoredToGround(rot);
				// With acceleration starting at 50 frames, this releases the foot 16 frames after
				// death.
				if (accelerateForNextNumberOfFrames < 35) {
					footThatCausedDeath.bodyContainer.isKinematic = false;
				}
			}
			// Once the death slowdown ends the foot is freed at normal mass. An explosive crack
			// also ends the acceleration at once.
			if (!Game.Instance.isDoingDeathSlowdown) {
				footThatCausedDeath.bodyContainer.isKinematic = false;
				footThatCausedDeath.bodyContainer.massScale = 1;
				if (killedByCrack != null && killedByCrack.isCrackExplosive) {
					accelerateForNextNumberOfFrames = 0;
				}
			}
			if (accelerateForNextNumberOfFrames > 0) {
				accelerateForNextNumberOfFrames--;
				// Multipliers of 1.1^t add up to 10% speed per frame at first and fade to none.
				// Forward-z and downward-y speeds use the 0.4 power, about 1.039 at t=1, and
				// upward speed above a height of 1.5 is damped by 0.95.
				float t = accelerateForNextNumberOfFrames / (float)totalNumberOfFixedFramesToAccelerateFor;
				float xzFriction = Mathf.Pow(1.1f, t);
				float yFriction = Mathf.Pow(1.1f, t);
				float yFriction2 = Mathf.Pow(yFriction, 0.4f);
				// A heavy killing foot (FootTouchedCrack sets 30, a stretch death sets 5) is
				// damped by 0.8 instead.
				if (footThatCausedDeath != null && footThatCausedDeath.bodyContainer.massScale > 2f) {
					footThatCausedDeath.footBody.velocity *= 0.8f;
					footThatCausedDeath.footBody.angularVelocity *= 0.8f;
				}
				foreach (var item in allBodies) {
					// These directions come from FallOver and push the forearms and the other foot
					// at the hand point, fading with t.
					if (item.afterDeathAccelerationDirection.magnitude > 0) {
						item.body.AddForceAtPosition(item.afterDeathAccelerationDirection * t,
							GetHandPosForForearm(item), ForceMode.Acceleration);
					}
					if (item.CanAccelerateAfterDeath) {
						Vector3 vel = item.body.velocity;
						Vector3 accelerated = vel * xzFriction;
						if (accelerated.z > 0) {
							accelerated.z = vel.z * yFriction2;
						}
						if (accelerated.y < 0) {
							accelerated.y = vel.y * yFriction2;
						} else if (item.centerOfMassPos.y > 1.5f) {
							accelerated.y = vel.y * 0.95f;
						}
						item.body.velocity = accelerated;

						item.body.angularVelocity *= yFriction;
						item.body.AddForce(Random.onUnitSphere * 60f);
					}
				}
			}
		}
		// Applies Game's desired time scale after every fixed step.
		Time.timeScale = Game.Instance.desiredTimeScale;
	}

	/// <summary>
	/// Set when input is held within 0.2 s of a reset and cleared once it is released. IsInputHeld
	/// reads false in between.
	/// </summary>
	private bool needsToLetGoBeforeAllowingInput;
	public bool IsInputHeld { get {
			Game g = Game.Instance;
			return !needsToLetGoBeforeAllowingInput && g.IsInputHeld && g.IsInGameplay && this == Instance;
		}
	}
	/// <summary>
	/// Only counts during an active lift. With averageLegLength 1 and fullySpreadLength 2.5 the
	/// limit is 2.499.
	/// </summary>
	public bool hasStretchedToFar { get {
			if (movementProperties.dieFromSteppingTooFar && hasLiftedCurrentFoot && !hasGivenUpLiftingCurrentFoot) {
				float maxDistanceBetweenSoles = averageLegLength * (movementProperties.fullySpreadLength - 0.001f);
				if (differenceBetweenSoles >= maxDistanceBetweenSoles) {
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// The predicted landing must be at least 1.5 foot lengths past where the foot last touched the
	/// ground, unless it has already stretched too far.
	/// </summary>
	private bool canDropFoot { get {
			if (Foot.CalculateLanding(currentFoot).solePos.z >= currentFoot.solePosWhenLastTouchingGround.z + currentFoot.footLength * 1.5f || hasStretchedToFar) {
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Flags a raised foot to come down, which hasStoppedLiftingCurrentFoot treats as stopped, and
	/// re-applies Game's desired time scale.
	/// </summary>
	private void GiveUpLiftingCurrentFoot() {
		if (!currentFoot.isAttachedToGround) {
			currentFoot.needsToTouchGround = true;
		}
		Time.timeScale = Game.Instance.desiredTimeScale;
	}
	private int startedLiftingCurrentFootAtFixedFrame = -1;
	public bool hasGivenUpLiftingCurrentFoot { get; private set; }
	private bool hasStoppedLiftingCurrentFoot { get {
			return hasLiftedCurrentFoot && (currentFoot.isAttachedToGround || currentFoot.needsToTouchGround);
		}
	}
	private void ResetCurrentStep() {
        slidOverCrack = false;
		hasLiftedCurrentFoot = false;
		hasGivenUpLiftingCurrentFoot = false;
		startedLiftingCurrentFootAtFixedFrame = -1;
	}
	public bool isReversingDeath { get {
			return playbackwardsFrame >= 0;
		}
	}
	/// <summary>
	/// Goes from 0 at the start of the rewind to 1 at the end. With 20 recorded frames and 5 left
	/// it gives 0.75.
	/// </summary>
	public float amountThroughResurection { get {
			return 1f - ((float)playbackwardsFrame / (float)recordedFrames);
		}
	}

	/// <summary>
	/// minTime stays at MaxValue before stepping or after death. When stepping, it becomes 0 while
	/// any foot is in the air, or the shortest time any foot has been grounded. Music plays below
	/// 0.25 s.
	/// </summary>
	public bool playMusic { get {
			if (DebugOptions.AllowMusic) {
				float minTime = float.MaxValue;
				if (!hasFallenOver && HasStartedStepping) {
					foreach (var item in feet) {

						if (item.isAttachedToGround) {
							minTime = Mathf.Min(minTime, item.attachedToGroundForTime);
						} else {
							minTime = 0;
						}
					}
				}
				return minTime < 0.25f;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// Returns false if the character is alive or a rewind is already running. If the current foot
	/// caused the death, only this step's frames are kept and the index goes back one foot;
	/// otherwise all frames are kept and the index goes back two.
	/// </summary>
	public bool StartRevive() {
		if (!isReversingDeath && hasFallenOver) {
			numberOfRevives++;
			Game.Instance.DoTimeSlowdown();
			if (footThatCausedDeath == currentFoot) {
				recordedFrames -= previouslyRecordedFrames;
				previouslyRecordedFrames = 0;
				currentFootIndex--;
			} else {
				currentFootIndex -= 2;
			}
			Car.RemoveAllCars();
			playbackwardsFrame = recordedFrames;
			Inventory.Instance.TimeOfLastRevive.SetToNow();
			Inventory.Instance.RevivesUsed.Value++;
			Utils.PlayUI(GlobalReferences.Instance.rewindSound, 1f);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Keeps the previous step's frames and starts the current step. With 10 frames from step one
	/// and 10 from step two, recordedFrames is 20. Subtracting step one's 10 leaves 10, those
	/// become "previous", and the new snapshot makes 11.
	/// </summary>
	private void RestartRecording() {
		recordedFrames -= previouslyRecordedFrames;
		previouslyRecordedFrames = recordedFrames;
		currentStepFrameIndex = 1;
		RecordFrame();
	}
	/// <summary>
	/// The mesh's bounds centre moved to its minimum local z, then transformed to world space.
	/// </summary>
	private static Vector3 GetHandPosForForearm(CharacterRigidbody forearmContainer) {
		Vector3 c = forearmContainer.sharedMesh.bounds.center;
		c.z = forearmContainer.sharedMesh.bounds.min.z;
		return forearmContainer.transform.TransformPoint(c);
	}
	public CameraState GetPlaybackCameraState() {
		// Steps back from the newest camera slot by the number of frames played back plus one,
		// wrapping at 120. With a current slot of 10, 30 recorded frames and 25 left, the index is
		// 10-6=4.
		int offsetIndex = currentCameraFrame - (recordedFrames - playbackwardsFrame + 1);
		offsetIndex = Utils.Mod(offsetIndex, 120);
		return storedCameraFrames[offsetIndex];
	}
	private void RecordFrame() {
		foreach (var item in allBodies) {
			item.StoreFrame();
		}
		var cameraState = new CameraState();
		LagToTransform cam = Game.Instance.cameraMover;
		cameraState.position = cam.transform.position;
		cameraState.rotation = cam.transform.rotation;
		cameraState.fieldOfView = cam.fieldOfViewSetter.desiredXFieldOfView;
		storedCameraFrames[currentCameraFrame] = cameraState;
		currentCameraFrame = Utils.Mod(currentCameraFrame + 1, 120);
		recordedFrames += 1;
	}

	/// <summary>
	/// Handles input, step progression, lift height, foot updates, leg strength, stretch deaths and
	/// the posture forces, in that order.
	/// </summary>
	private void UpdateAlive() {
		speedUpTimer += Time.deltaTime;
		bool stepInput = false;
		if (!Game.Instance.IsInputHeld) {
			needsToLetGoBeforeAllowingInput = false;
		}
		if (IsInputHeld) {
			if (Game.Instance.unscaledTimeSinceReset < 0.2f) {
				needsToLetGoBeforeAllowingInput = true;
			} else {
				// The first accepted press resets the score, unfreezes every non-foot body, starts
				// the step clock and brings the next foot down.
				if (!hasPressedOnce) {
					Score.Instance.ResetScore();
					foreach (CharacterRigidbody item in allBodies) {
						if (!item.IsFoot) {
							item.isKinematic = false;
						}
					}
					startedSteppingAtUnscaledTime = Game.unscaledTime;
					if (!nextFoot.isAttachedToGround) {
						nextFoot.needsToTouchGround = true;
					}
				}
				hasPressedOnce = true;
			}
		}
		// With inverted controls, releasing the input is what steps.
		if (DebugOptions.InvertControls) {
			if (!IsInputHeld) {
				stepInput = true;
			}
		} else {
			if (IsInputHeld) {
				stepInput = true;
			}
		}
		if (this != Instance) {
			stepInput = false;
		}
		// While a lift is active, new step input is ignored. Letting go (pressing, when inverted)
		// gives up the lift, subject to the slidOverCrack check.
		if (hasLiftedCurrentFoot && !hasGivenUpLiftingCurrentFoot) {
			stepInput = false;
			if (!biPed.slidOverCrack || DebugOptions.Invincible) {
				if (DebugOptions.InvertControls) {
					if (IsInputHeld) {
						hasGivenUpLiftingCurrentFoot = true;
					}
				} else {
					if (!IsInputHeld) {
						hasGivenUpLiftingCurrentFoot = true;
					}
				}
			}
			// A given-up foot drops only once canDropFoot allows it. A foot still being lifted is
			// forced down if its predicted landing passes the next foot by more than
			// maxGroundedDistanceBetweenFeet leg lengths, for example z beyond next+2 with both
			// values at 1 and 2.
			if (hasGivenUpLiftingCurrentFoot) {
				if (canDropFoot) {
					GiveUpLiftingCurrentFoot();
				}
			} else {
				if (!currentFoot.needsToTouchGround) {
					Foot.FootTransform landingPos = Foot.CalculateLanding(currentFoot);
					if (landingPos.solePos.z > nextFoot.solePos.z + averageLegLength * movementProperties.maxGroundedDistanceBetweenFeet) {
						GiveUpLiftingCurrentFoot();
					}
				}
			}
		}
		// A new lift starts only while every foot is grounded. The index advances first if the
		// previous step has finished.
		if (hasPressedOnce && stepInput && !isFootInTheAir) {
			if (hasStoppedLiftingCurrentFoot) {
				currentFootIndex += 1;
				ResetCurrentStep();
			}
			if (!hasLiftedCurrentFoot) {
				hasLiftedCurrentFoot = true;
				currentFoot.isAttachedToGround = false;
				currentFoot.needsToTouchGround = false;
				backFootDistanceWhenPickedUp = differenceBetweenSoles;
				startedLiftingCurrentFootAtFixedFrame = fixedFrameCount;
				if (lastCrackSteppedOver != null) {
					lastCrackSteppedOver.StartedLiftingNextFoot();
				}
				RestartRecording();

			}
		}
		// If the crack was stepped on once and the next foot was not lifted in time, using scaled
		// time, the combo is lost.
		if (lastCrackSteppedOver != null && lastCrackSteppedOver.stepCount == 1 && lastCrackSteppedOver.firstStartedLiftedNextFootAtTime <= 0) {
			float timeSinceLastStep = Time.time - lastCrackSteppedOver.firstSteppedOnAtTime;
			if (timeSinceLastStep > lastCrackSteppedOver.timeNeededToLiftFootBeforeLosingCombo) {
				LoseCombo();
			}
		}
		if (hasLiftedCurrentFoot && !hasStoppedLiftingCurrentFoot) {
			if (hasGivenUpLiftingCurrentFoot) {
				if (canDropFoot) {
					GiveUpLiftingCurrentFoot();
				}
			}
		}
		

		// Before the first press, inverted controls make the next foot hover. It chases
		// stepTopHeight, which wobbles by ±10%, with a gain that oscillates between 0.6 and 2.4
		// through 0.5^sin. Otherwise the next foot is kept down.
		if (!hasPressedOnce) {
			if (DebugOptions.InvertControls && Game.Instance.IsInGameplay) {
				if (nextFoot.isAttachedToGround) {
					nextFoot.isAttachedToGround = false;
					nextFoot.currentVelocity = Vector3.zero;
				}
				nextFoot.currentVelocity *= 0.9f;
				nextFoot.currentVelocity += Vector3.up * (movementProperties.stepTopHeight * (1f + 0.1f * Mathf.Sin(Game.unscaledTime * 2f)) - nextFoot.lowestFootHeight) * 1.2f * Mathf.Pow(0.5f, Mathf.Sin(Game.unscaledTime * 2.5f));

			} else {
				if (!nextFoot.isAttachedToGround) {
					nextFoot.needsToTouchGround = true;
				}
			}
		}
		if (hasPressedOnce && !currentFoot.isAttachedToGround && !currentFoot.needsToTouchGround) {
			float distanceAppart = differenceBetweenSoles;
			// The lift height follows the distance travelled since pickup over the first 0.5
			// units. A pickup at -1.0 and a current -0.75 give an input of 0.5 to the curve,
			// scaled by stepTopHeight.
			float percentageGround = Game.Instance.backFootPickupCurve.Evaluate(Mathf.InverseLerp(0f, 0.5f, (distanceAppart - backFootDistanceWhenPickedUp)));
			float ground = Mathf.Lerp(0f, movementProperties.stepTopHeight, percentageGround);
			currentFoot.MoveForwards(movementProperties.footSpeed, movementProperties.forwardAcceleration);
			currentFoot.MoveToHeight(ground);
		}
		if (hasPressedOnce && !hasGivenUpLiftingCurrentFoot && currentFoot.isAttachedToGround) {
			currentFoot.MoveForwards(movementProperties.groundedFootSpeed, movementProperties.groundedForwardAcceleration);
		}
		if (!hasFallenOver) {
			// Updates start from index 1 and wrap, and every PreUpdateFoot runs before any
			// UpdateFoot.
			for (int i = 0; i < feet.Length; i++) {
				Foot f = feet.GetWrappedElementOrDefault(i + 1);
				f.PreUpdateFoot();
			}
			for (int i = 0; i < feet.Length; i++) {
				Foot f = feet.GetWrappedElementOrDefault(i + 1);
				f.UpdateFoot();
			}
		}

		if (isFootInTheAir) {
			// Rises at 4 per second to 1 while a foot is up. On the ground it falls at 1 per
			// second to a floor of 0.5+0.5·InverseLerp(1.5,0.5,|gap|). A gap of 1.0 gives a floor
			// of 0.75.
			legStrength = Mathf.Min(legStrength + (Time.deltaTime * 4f), 1f);
		} else {
			legStrength = Mathf.Max(legStrength - (Time.deltaTime), 0.5f + Mathf.InverseLerp(1.5f, 0.5f, differenceBetweenSoles.Abs()) * 0.5f);
		}

		// A stretch death is blamed on the front foot.
		if (!hasFallenOver && hasStretchedToFar) {
			FallOver(DeathType.Stretch, inFrontFoot);
		}

		if (!hasFallenOver) {
			BodySliceProperties localForwardProperties = null;
			float zSwayAmount = 30;
			if (desiredBodySlice != null) {
				localForwardProperties = desiredBodySlice.properties as BodySliceProperties;
			}
			if (localForwardProperties != null) {
				zSwayAmount = localForwardProperties.torsoZSway;
			}
			Vector3 ourForward = currentBaseRotation * Vector3.forward;
			Vector3 backFootAnkle = backFoot.anklePos;
			Vector3 inFrontFootAnkle = inFrontFoot.anklePos;
			breathingTimer += Game.unscaledDeltaTime;
			// Each gain oscillates between base and 1/base through base^sin, for example 0.8 to
			// 1.25. amount2 is also converted to radians, and all three are scaled by legStrength.
			float amount1 = Mathf.Pow(0.8f, Mathf.Sin(breathingTimer * 1.5f));
			float amount2 = Mathf.Deg2Rad * Mathf.Pow(0.75f, Mathf.Sin(breathingTimer * 1.8f + 0.5f));
			float amount3 = Mathf.Pow(0.66f, Mathf.Sin(breathingTimer * 3.2f + 0.6f));

			amount1 *= legStrength;
			amount2 *= legStrength;
			amount3 *= legStrength;
			float shoulderAmount1 = 0;
			float footFrictionFactor = 1;
			if (localForwardProperties != null) {
				shoulderAmount1 = amount1 * localForwardProperties.shoulderPositionFixScale;
				amount1 *= localForwardProperties.pelvisPositionFixScale;
				amount2 *= localForwardProperties.pelvisRotationFixScale;
				footFrictionFactor = localForwardProperties.torsoFriction;
			}
			// Treats half the forward spread of the ankles as one leg of a right triangle with
			// averageLegLength as the hypotenuse. An average of 1 and ankles 1.2 apart give a hip
			// height of sqrt(1-0.36)=0.8 above the base.
			float legHeight = (Vector3.Dot(inFrontFootAnkle, ourForward) - Vector3.Dot(backFootAnkle, ourForward)).Abs() * 0.5f;
			float sqRt = (averageLegLength).Squared() - (legHeight).Squared();
			float oppositeLength = sqRt > 0 ? Mathf.Sqrt(sqRt) : 0f;
			Vector3 bentKneePos = Vector3.Lerp(backFootAnkle, inFrontFootAnkle, 0.5f);
			bentKneePos.y = oppositeLength + currentBasePosition.y;
			bentKneePos.x = (feet[0].transform.position.x + feet[1].transform.position.x) * 0.5f;

			Vector3 restBodyPos = Vector3.zero;
			float beat = 0f;
			// Bystanders follow the music beat. Their dance scalar eases to 0 for 2 s after the
			// player dies, otherwise toward the music's grooviness.
			if (isBystander) {
				PlayMusicWithSteps m = Game.Instance.music;
				beat = m.beatInSolo + dancingTimerOffset;
				if (Instance != null) {
					if (Game.Instance.HasPlayerDied && Game.Instance.timeSincePlayerLastDied < 2f) {
						currentDancingScalar = Mathf.MoveTowards(currentDancingScalar, 0f, Game.unscaledDeltaTime * 2f);
					} else {
						currentDancingScalar = Mathf.MoveTowards(currentDancingScalar, m.totalMusicGrooviness, Game.unscaledDeltaTime * 0.5f);
					}
				}
			}
			float danceScalar = currentDancingScalar;

			if (pelvis != null) {
				restBodyPos = pelvis.initialPosition + pelvis.initialRotation * groinOffset;
				// Before stepping, the target height is the pelvis's rest height.
				if (!HasStartedStepping) {
					bentKneePos.y = restBodyPos.y + currentBasePosition.y;
				}
				if (isBystander) {
					bentKneePos += currentBaseRotation * Vector3.right * movementProperties.dancePelvisX.Evaluate(beat) * danceScalar;
					bentKneePos += currentBaseRotation * Vector3.up * movementProperties.dancePelvisY.Evaluate(beat) * danceScalar;
					bentKneePos += currentBaseRotation * Vector3.forward * movementProperties.dancePelvisZ.Evaluate(beat) * danceScalar;
				}
				Vector3 groinPos = this.groinPos;
				// A spring acceleration pulling the groin toward the bent-knee target.
				pelvis.body.AddForceAtPosition((bentKneePos - groinPos) * movementProperties.pelvicForce * amount1,
				groinPos, ForceMode.Acceleration);
				Vector3 angVelDebug = (pelvis.body.angularVelocity);
				pelvis.body.angularVelocity = angVelDebug;
				pelvis.body.velocity *= footFrictionFactor;
				Debug.DrawRay(bentKneePos, ourForward);
			}

			float danceRotateAmount = 0f;
			if (isBystander) {
				danceRotateAmount += movementProperties.danceRotation.Evaluate(beat) * danceScalar;
			}
			Quaternion localForwardOffset = Quaternion.identity;
			if (isBystander) {
				localForwardOffset *= Quaternion.Euler(0f, 0f, movementProperties.danceRotation.Evaluate(beat) * danceScalar);
			}
			// Rolls the torso by the forward gap between the two feet times zSwayAmount, which is
			// 30 without body properties. A gap of 0.5 gives 15°.
			localForwardOffset *= Quaternion.Euler(0f, 0f, (Vector3.Dot(feet[1].currentBasePosition, ourForward) - Vector3.Dot(feet[0].currentBasePosition, ourForward)) * zSwayAmount);
			if (localForwardProperties != null) {
				localForwardOffset = Quaternion.Euler(localForwardProperties.defaultTorsoXRotation, 0f, 0f) * localForwardOffset;
			}
			// The belly target is its rest offset from the groin, rotated by the base rotation and
			// the sway, added to the bent-knee point.
			if (belly != null && pelvis != null) {
				Vector3 restBellyCenterOfMass = belly.initialCenterOfMass;
				Vector3 fromRestToDefaultPose = restBellyCenterOfMass - restBodyPos;
				Vector3 desiredBellyPos = bentKneePos + currentBaseRotation * localForwardOffset * fromRestToDefaultPose;
				Vector3 dest = belly.centerOfMassPos;
				Debug.DrawRay(desiredBellyPos, ourForward);
				belly.body.AddForceAtPosition((desiredBellyPos - dest) * movementProperties.pelvicForce * amount1,
				dest, ForceMode.Acceleration);
				belly.body.velocity *= footFrictionFactor;
			}
			if (desiredBodySlice != null) {
				if (belly != null) {
					CharacterRigidbody shlder = desiredBodySlice.Shoulders;
					// Shoulders get a spring only when shoulderPositionFixScale is positive.
					if (shlder != null && localForwardProperties.shoulderPositionFixScale > 0) {
						Vector3 restShoulderCenterOfMass = shlder.initialCenterOfMass;
						Vector3 fromRestToDefaultPos = restShoulderCenterOfMass - restBodyPos;
						Vector3 desiredSholdPos = bentKneePos + currentBaseRotation * localForwardOffset * fromRestToDefaultPos;
						Vector3 src = shlder.centerOfMassPos;
						Debug.DrawRay(desiredSholdPos, ourForward);
						shlder.body.AddForceAtPosition((desiredSholdPos - src) * movementProperties.pelvicForce * shoulderAmount1,
						src, ForceMode.Acceleration);
						shlder.body.velocity *= footFrictionFactor;
					}
				}
			}
			FaceForward(pelvis, movementProperties.pelvicRotationFixForce * amount2, null, localForwardOffset);
			FaceForward(belly, movementProperties.pelvicRotationFixForce * amount2, null, localForwardOffset);

			if (HasStartedStepping && hasLiftedCurrentFoot && !hasStoppedLiftingCurrentFoot && desiredBodySlice != null && localForwardProperties != null) {
				// The arm swing ramps from 0 at 5 frames after the lift to full at 20. The left
				// forearm gets the backward push and the right the forward push, swapped when
				// currentFootIndex is 0. The outward push follows each arm's rest side.
				float swingAmount = Mathf.InverseLerp(5f, 20f, fixedFramesSinceCurrentFootWasLifted);
				if (swingAmount > 0) {
					//swing hands
					CharacterRigidbody swingForward = desiredBodySlice.ForearmL;
					CharacterRigidbody swingBack = desiredBodySlice.ForearmR;
					if (currentFootIndex == 0) {
						Utils.Swap(ref swingForward, ref swingBack);
					}
					if (swingForward != null) {
						Vector3 swingForce = Vector3.forward * -localForwardProperties.handSwayBackwardPush + Vector3.right * localForwardProperties.handSwayOutwardPush * Mathf.Sign(swingForward.initialPosition.x);
						swingForce += Vector3.up * localForwardProperties.handSwayUpwardPush;
						swingForward.body.AddForceAtPosition(swingForce * swingAmount, GetHandPosForForearm(swingForward), ForceMode.Acceleration);
					}
					if (swingBack != null) {
						Vector3 swingForce = Vector3.forward * localForwardProperties.handSwayForwardPush + Vector3.right * localForwardProperties.handSwayOutwardPush * Mathf.Sign(swingBack.initialPosition.x);
						swingForce += Vector3.up * localForwardProperties.handSwayUpwardPush;
						swingBack.body.AddForceAtPosition(swingForce * swingAmount, GetHandPosForForearm(swingBack), ForceMode.Acceleration);
					}
				}
			}
			if (desiredHeadSlice != null) {
				Quaternion target = Quaternion.identity;
				// Bystanders turn their head toward the player's head, or toward the camera,
				// within 15 units, with the vertical part halved. The turn is capped at 50°: full
				// when the angle is 70° or less and the distance 7 or less, none beyond 90° or 15
				// units. Each frame keeps 98% of the previous offset.
				if (isBystander && Instance != null && desiredHeadSlice != null) {
					Vector3 dirToLookPlayerIsh = Instance.headCenter - headCenter;
					if (desiredHeadSlice.lookAtCamera) {
						dirToLookPlayerIsh = MainCamera.InstancePos - headCenter;
					}
					if (dirToLookPlayerIsh.magnitude < 15f) {
						dirToLookPlayerIsh.y *= 0.5f;
						target = Quaternion.FromToRotation(currentBaseRotation * Vector3.forward, dirToLookPlayerIsh);
						float angle = Quaternion.Angle(Quaternion.identity, target);
						target = Quaternion.RotateTowards(Quaternion.identity, target, 50f * Mathf.InverseLerp(90f, 70f, angle) * Mathf.InverseLerp(15f, 7f, dirToLookPlayerIsh.magnitude));
					}
					currentHeadForwardsOffset = Quaternion.Slerp(target, currentHeadForwardsOffset, 0.98f);
				}
				HeadSliceProperties headProperties = desiredHeadSlice.properties;
				FaceForward(head, 10f * amount3 * headProperties.headRotationFixScale, null, currentHeadForwardsOffset);
			}
		}
	}
	/// <summary>
	/// Walks back through prevCrack while the combo index matches, keeping the earliest loss time
	/// for each crack. The delays shrink by 0.75, so cracks lose at t, t+0.1, t+0.175, t+0.23125
	/// and so on.
	/// </summary>
	public void LoseCombo() {
		Crack crack = lastCrackSteppedOver;
		float loseComboAtTime = Time.time;
		if (crack != null) {
			int comboIndex = crack.comboIndexOnStep;
			float delayBetweenCracks = 0.1f;
			int cracksVisited = 0;
			while (true) {
				if (crack.loseComboAtTime <= 0f) {
					crack.loseComboAtTime = loseComboAtTime;
				} else {
					crack.loseComboAtTime = Mathf.Min(crack.loseComboAtTime, loseComboAtTime);
				}
				if (crack.prevCrack == null || crack.prevCrack.comboIndexOnStep != comboIndex) {
					break;
				}
				crack = crack.prevCrack;
				if (cracksVisited > 0) {
					delayBetweenCracks *= 0.75f;
				}
				loseComboAtTime += delayBetweenCracks;
				cracksVisited++;
			}
		}
	}
	public Quaternion currentHeadForwardsOffset = Quaternion.identity;
	//revdiving
	public int currentCameraFrame = 0;
	/// <summary>
	/// recordedFrames counts the snapshots a rewind can replay. previouslyRecordedFrames counts
	/// those belonging to the previous step.
	/// </summary>
	private int recordedFrames = 0;
	private int currentStepFrameIndex = 0;
	private int previouslyRecordedFrames = 0;
	public int accelerateForNextNumberOfFrames = 0;

	/// <summary>
	/// Acts only when FallOver accepts the death. It spawns the effects, marks the crack, and pins
	/// the foot kinematic at mass scale 30.
	/// </summary>
	public void FootTouchedCrack(Foot foot, Crack crack) {
		if (FallOver(DeathType.Crack, foot)) {
			if (crackDeathEffectPrefab != null) {
				UnityEngine.Object.Instantiate(crackDeathEffectPrefab, crack.centerOfCrackHole, Quaternion.identity);
			}
			if (deathType == DeathType.Crack) {
				GameObject g = GameObject.Instantiate<GameObject>(GlobalReferences.Instance.crackStepRingEffect);
				g.transform.position = foot.solePos;
			}
			killedByCrack = crack;
			crack.stepCount = -1;
			foot.bodyContainer.isKinematic = true;
			foot.bodyContainer.massScale = 30;
		}
	}
	public bool IsTransformPartMe(Transform transform) {
		return CharacterSlice.IsTransformPartOfSlice(transform, this) || CharacterSlice.IsTransformPartOfSlice(transform, desiredBodySlice) || CharacterSlice.IsTransformPartOfSlice(transform, desiredHeadSlice);
	}
	/// <summary>
	/// Only colliders of the legs slice count as car hits.
	/// </summary>
	public bool ShouldCharacterDieIfColliderIsHitByCar(Collider collider) {
		return CharacterSlice.IsTransformPartOfSlice(collider.transform, this);
	}
	public static Vector3 InstancePos { get {
			if (Instance != null) {
				return Instance.averageFootPos;
			} else {
				return Vector3.zero;
			}
		}
	}
	/// <summary>
	/// True when the front toe is past min and the back heel is at or before max.
	/// </summary>
	public bool AreFeetWithinRegion(float min, float max) {
		return inFrontFoot != null && inFrontFoot.tippyToePos.z > min && backFoot != null && backFoot.heelPos.z <= max;
	}
	/// <summary>
	/// Does nothing and returns false if the character is already dead or invincible. For the main
	/// character it makes a corpse and loses the combo. becauseOfFoot defaults to the current foot.
	/// </summary>
	public bool FallOver(DeathType withDeathType, Foot becauseOfFoot = null) {
		if (!hasFallenOver && !movementProperties.isInvincible && !DebugOptions.Invincible) {
			bool isMainCharacter = this == Instance;
			if (isMainCharacter) {
				CharacterTurnTable.Instance.MakeCorpse(this);
			}
			if (becauseOfFoot == null) {
				becauseOfFoot = currentFoot;
			}
			if (isMainCharacter) {
				LoseCombo();
			}
			hasPlayedDeathVO = false;
			accelerateForNextNumberOfFrames = totalNumberOfFixedFramesToAccelerateFor;
			footThatCausedDeath = becauseOfFoot;
			deathType = withDeathType;
			m_unscaledTimeOfDeath = Game.unscaledTime;
			if (deathType == DeathType.Crack) {
				RandomSoundCollectionHelper.PlayNextSound(properties.crackDeathSounds, AudioMixerType.Foley, 1f);
			} else if (deathType == DeathType.Stretch) {
				RandomSoundCollectionHelper.PlayNextSound(properties.overStepDeathSound, AudioMixerType.Foley, 1f);
			}
			// The counter key is built from the enum name, for example "DeathCount_Crack".
			Inventory.Instance.GetItem("DeathCount_" + deathType.ToString()).Value += 1;
			Vector3 velocityDirForKinematic = (Vector3.forward + Vector3.up).normalized;
			foreach (var item in allBodies) {
				Rigidbody body = item.body;
				// Each body may lose its joint by its own detach chance. Kinematic bodies and the
				// pelvis are freed, and bodies with "arm" in their name get half mass scale.
				if (item.properties != null && Utils.RandomBool(item.properties.chanceOfDetatchingOnDeath) && item.joint != null) {
					UnityEngine.Object.Destroy(item.joint);
					item.joint = null;
				}
				bool wasKinematic = body.isKinematic;
				if (item.isKinematic || item == pelvis) {
					item.isKinematic = false;
				}
				if (item.name.ToLower().Contains("arm")) {
					item.massScale = 0.5f;
				}
			}
			if (desiredBodySlice != null) {
				Vector3 da = UnityEngine.Random.onUnitSphere;
				Vector3 la = Vector3.Slerp(-da, UnityEngine.Random.onUnitSphere, 0.5f);

				if (desiredBodySlice.ForearmL != null) {
					desiredBodySlice.ForearmL.afterDeathAccelerationDirection = da * Random.Range(5f, 20f);
				}
				if (desiredBodySlice.ForearmR != null) {
					desiredBodySlice.ForearmR.afterDeathAccelerationDirection = la * Random.Range(4f, 50f);
				}
				// The other foot gets a random push with its vertical part forced upward.
				CharacterRigidbody r = footThatCausedDeath.otherFoot.bodyContainer;
				r.afterDeathAccelerationDirection = Random.onUnitSphere * Random.Range(4f, 50f);
				r.afterDeathAccelerationDirection.y = r.afterDeathAccelerationDirection.y.Abs();
			}
			if (deathType == DeathType.Stretch) {
				footThatCausedDeath.bodyContainer.massScale = 5f;
			}
			// Every foot leaves the ground and stores rotationAtDeath for the rotation blend in
			// FixedUpdate.
			foreach (var item in feet) {
				item.isAttachedToGround = false;
				item.rotationAtDeath = item.currentRotation;
			}
			if (isMainCharacter) {
				Game.Instance.PlayerDied();
			}
			return true;
		}
		return false;
	}
	public bool shouldBeShocked {
		get {
			return false;
		}
	}
}
