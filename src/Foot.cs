/*
 * Simulates one foot of a two-footed walker as a kinematic rigid body. While lifted, the foot
 * moves each frame by a velocity and a requested height; while attached, its sole is pinned to
 * ground height 0.0625. After Initialize, position and rotation live in private fields, and
 * UpdateFoot pushes them to the body with MovePosition and MoveRotation at its end. When a lifted
 * foot is first told to touch ground, CalculateLanding replays the drop frame by frame on a
 * FootTransform copy to predict where it lands and after how many frames. Grounded feet report
 * cracks, claim a step score, play heel and toe sounds and draw a coloured footprint, and
 * PreUpdateFoot must run before UpdateFoot so the stretch angle uses this frame's gap to the other
 * foot.
 */
using UnityEngine;
using System.Collections.Generic;

public class Foot
{
	public Quaternion rotationAtDeath;

	public CharacterRigidbody bodyContainer;
	public BiPed biPed;

	/// <summary>
	/// Length along world z, used to put the sole half a length from the toe or heel, to size the
	/// footprint and as the width for crack-overlap checks.
	/// </summary>
	public float footLength = 0.25f;

	/// <summary>
	/// Local-space toe and heel points mapped to world by TransformPoint; whichever is lower in
	/// world y decides where solePos sits.
	/// </summary>
	public Vector3 toeAnchor = new Vector3(0, -0.19569f, -0.05f);
	public Vector3 heelAnchor = new Vector3(0, 0.06896f, -0.05f);

	/// <summary>
	/// Time.time of the last real change of isAttachedToGround, or -1 before any change.
	/// </summary>
	public float attachedToGroundChangedAtTime = -1;
	/// <summary>
	/// While true, the pose properties read and write the transform directly; Initialize clears it
	/// so they use the cached fields and move the body instead.
	/// </summary>
	private bool __useBaseTransform = true;
	public Vector3 __currentBasePosition = Vector3.zero;
	public Quaternion __currentRotation = Quaternion.identity;
	public bool needsToTouchGround;
	/// <summary>
	/// -1 means no landing has been predicted for the current drop; UpdateFoot sets it on the first
	/// falling frame, so CalculateLanding runs once per drop, and the other foot's footprint fades
	/// against it.
	/// </summary>
	float firstNeededToTouchGroundAtTime = -1;
	bool __isAttachedToGround = true;

	public bool hasPlayedHeelSound = true;
	public bool hasPlayedToeSound = true;
	/// <summary>
	/// Cleared on each landing and set once UpdateFoot has scored that landing, so each step scores
	/// at most once.
	/// </summary>
	bool hasClaimedScoreForLastStep = true;

	private ConfigurableJoint __jointToShin;
	public Vector3 currentVelocity;
	public bool isLikelyToLandOnCrack;
	public bool shouldLandAtSamePositionAsOtherFoot;

	public float speedVariance;
	public float desiredSpeedVariance;

	/// <summary>
	/// Negative means no pending height request; MoveToHeight sets it and the next lifted
	/// UpdateFoot consumes it and resets it to -1.
	/// </summary>
	public float desiredYPos = -1;

	public Vector3 solePosWhenLastTouchingGround;

	float currentMaxSpeed;
	float currentAcceleration;

	List<Vector3> points = new List<Vector3>();
	List<Vector3> heelPoints = new List<Vector3>();
	float distanceToOtherFoot;
	bool lerpToExpectedGroundedPosition = false;
	Vector3 solePosWhenLetGoOfFoot;
	Vector3 expectedLandingSolePosition;
	Quaternion expectedLandingRotation;
	/// <summary>
	/// Absolute frameCount at which the predicted landing happens.
	/// </summary>
	int expectedLandingFrame = 0;

	/// <summary>
	/// World z where the footprint starts; negative means no footprint has been made yet.
	/// </summary>
	float footStepEffectPosition = -1;
	Color footStepEffectColor;
	MaterialPropertyBlock footStepEffectColourProperties;

	bool hasSpawnedFootFeedback = false;

	List<Vector3> letGoPoints = new List<Vector3>();

	/// <summary>
	/// Counts UpdateFoot calls made after the biped has started stepping; compared against
	/// expectedLandingFrame.
	/// </summary>
	public int frameCount = 0;

	public float defaultX
	{
		get
		{
			return bodyContainer.initialPosition.x;
		}
	}

	public float defaultY
	{
		get
		{
			return bodyContainer.initialPosition.y;
		}
	}

	public Quaternion defaultRotation
	{
		get
		{
			return bodyContainer.initialRotation;
		}
	}


	public float footCollision
	{
		get
		{
			return footLength;
		}
	}

	public Rigidbody footBody
	{
		get
		{
			return bodyContainer.body;
		}
	}

	public Transform transform
	{
		get
		{
			return bodyContainer.transform;
		}
	}

	public string name
	{
		get
		{
			return transform.name;
		}
	}

	public ConfigurableJoint jointToShin
	{
		get
		{
			return bodyContainer.joint;
		}
	}

	/// <summary>
	/// Copies the transform pose into the cached fields before leaving base-transform mode, so the
	/// pose getters keep returning the same values once they stop reading the transform.
	/// </summary>
	public void Initialize()
	{
		isAttachedToGround = true;
		bodyContainer.isKinematic = true;
		__currentBasePosition = transform.position;
		__currentRotation = transform.rotation;
		__useBaseTransform = false;
		solePosWhenLastTouchingGround = solePos;
	}

	public bool hasFallenOver
	{
		get
		{
			return biPed != null && biPed.hasFallenOver;
		}
	}

	/// <summary>
	/// Seconds since landing, or -1 while lifted; DrawFootStepEffect fades the footprint in over
	/// the first 0.15 s of this.
	/// </summary>
	public float attachedToGroundForTime
	{
		get
		{
			if (isAttachedToGround)
				return Time.time - attachedToGroundChangedAtTime;
			else
				return -1;
		}
	}

	public Vector3 currentBasePosition
	{
		get
		{
			return __useBaseTransform ? transform.position : __currentBasePosition;
		}

		// In cached mode this moves the body at once; UpdateFoot instead writes the private field
		// and calls MovePosition only at its end.
		set
		{
			__currentBasePosition = value;
			if (__useBaseTransform)
				transform.position = __currentBasePosition;
			else if (footBody != null)
				footBody.MovePosition(__currentBasePosition);
		}
	}

	public Quaternion currentRotation
	{
		get
		{
			return __useBaseTransform ? transform.rotation : __currentRotation;
		}

		set
		{
			__currentRotation = value;
			if (__useBaseTransform)
				transform.rotation = __currentRotation;
			else if (footBody != null)
				footBody.MoveRotation(__currentRotation);
		}
	}

	public Vector3 currentScale
	{
		get
		{
			return transform.localScale;
		}
	}

	/// <summary>
	/// Scales, rotates, then offsets by the cached pose, so it reflects pose changes made earlier
	/// in the same update before the body has moved.
	/// </summary>
	public Vector3 TransformPoint(Vector3 point)
	{
		return currentBasePosition + (currentRotation * Vector3.Scale(point, currentScale));
	}

	public Vector3 tippyToePos
	{
		get
		{
			return TransformPoint(toeAnchor);
		}
	}

	public Vector3 anklePos
	{
		get
		{
			return TransformPoint(jointToShin.anchor);
		}
	}

	public Vector3 heelPos
	{
		get
		{
			return TransformPoint(heelAnchor);
		}
	}

	public Vector3 center
	{
		get
		{
			return transform.TransformPoint(bodyContainer.sharedMesh.bounds.center);
		}
	}

	/// <summary>
	/// The offset is along world z, not rotated with the foot. With footLength 0.25 the offset is
	/// 0.125: if the toe is at or below the heel, sole = toe minus (0,0,0.125); otherwise sole =
	/// heel plus (0,0,0.125).
	/// </summary>
	public Vector3 solePos
	{
		get
		{
			Vector3 tippyPos = tippyToePos;
			Vector3 heelPos = this.heelPos;

			Vector3 extraPosOffset = Vector3.forward * footLength * 0.5f;

			Vector3 solePos = Vector3.zero;

			if (tippyPos.y <= heelPos.y)
			{
				solePos = tippyPos - extraPosOffset;
			}
			else
			{
				solePos = heelPos + extraPosOffset;
			}

			return solePos;
		}
	}

	public bool heelIsLower
	{
		get
		{
			return heelPos.y < tippyToePos.y;
		}
	}

	public float lowestFootHeight
	{
		get
		{
			return Mathf.Min(tippyToePos.y, heelPos.y);
		}
	}

	/// <summary>
	/// Puts the foot back into a grounded, still state and pushes it forward by whatever distance
	/// the ground reports is needed to clear cracks across footLength + 0.1 at the sole. Setting
	/// firstNeededToTouchGroundAtTime to 0.5 s ago comes after the grounding, which does not touch
	/// that field. If this is the biped's current foot, that value makes the other foot's
	/// DrawFootStepEffect scale its strength by InverseLerp(0.15, 0, 0.5) = 0.
	/// </summary>
	public void ResurectFoot()
	{
		isLikelyToLandOnCrack = false;
		isAttachedToGround = true;
		needsToTouchGround = false;

		rotationAtDeath = Quaternion.identity;
		currentVelocity = Vector3.zero;

		currentBasePosition += Vector3.forward * Game.Instance.ground.MovementNeededToAvoidAnyCracks(solePos.z, footLength + 0.1f);

		firstNeededToTouchGroundAtTime = Time.time - 0.5f;
	}

	public bool isAttachedToGround
	{
		get
		{
			return __isAttachedToGround;
		}

		// Acts only on a real change. Lift-off clears landing, crack and sound flags, so both step
		// sounds can play on the next landing; touchdown arms the score claim. Both directions
		// record the time and the sole position.
		set
		{
			if (value != __isAttachedToGround)
			{
				this.lerpToExpectedGroundedPosition = false;

				attachedToGroundChangedAtTime = Time.time;
				solePosWhenLastTouchingGround = solePos;
				if (!value)
				{
					shouldLandAtSamePositionAsOtherFoot = false;
					isLikelyToLandOnCrack = false;
					firstNeededToTouchGroundAtTime = -1;
					hasPlayedHeelSound = false;
					hasPlayedToeSound = false;
				}
				else
				{
					hasClaimedScoreForLastStep = false;
				}
				__isAttachedToGround = value;
			}
		}
	}

	/// <summary>
	/// Stored only for the next UpdateFoot, which zeroes the acceleration after using it, so this
	/// must be called every frame to keep accelerating.
	/// </summary>
	public void MoveForwards(float maxSpeed, float acceleration)
	{
		currentMaxSpeed = maxSpeed;
		currentAcceleration = acceleration;
	}

	/// <summary>
	/// Clamps to zero or above, then adds the 0.0625 ground height; e.g. 0.1 becomes 0.1625 and
	/// -0.2 becomes 0.0625.
	/// </summary>
	public void MoveToHeight(float yPos)
	{
		desiredYPos = Mathf.Max(0, yPos);
		desiredYPos += 0.0625f;
	}

	bool doDebugPoints
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// The first foot in biPed.feet that is not this one, or null if there is none.
	/// </summary>
	public Foot otherFoot
	{
		get
		{
			foreach (var foot in biPed.feet)
			{
				if (foot != this)
					return foot;
			}
			return null;
		}
	}

	public void PreUpdateFoot()
	{
		distanceToOtherFoot = solePos.z - otherFoot.solePos.z;
	}


	/// <summary>
	/// Returns 0 when grounded, 1000 when not falling, and otherwise the frames left until the
	/// predicted landing, which go negative if the foot falls longer than predicted.
	/// </summary>
	public int expectedToHitGroundInFrames
	{
		get
		{
			if (isAttachedToGround)
				return 0;

			if (!needsToTouchGround)
				return 1000;

			return expectedLandingFrame - frameCount;
		}
	}

	/// <summary>
	/// Draws the footprint mesh stretched along z from start to end, 0.25 wide, at the foot's
	/// default x and a fixed height. Nothing is drawn when a crack clip leaves end at or before
	/// start.
	/// </summary>
	public void DrawEffect(float start, float end)
	{
		if (end <= start)
			return;
		Vector3 position = new Vector3(defaultX, 0.06298828f, start);
		Matrix4x4 matrix = Matrix4x4.TRS(position, Quaternion.identity, new Vector3(0.25f, 1f, end - start));
		Graphics.DrawMesh(GlobalReferences.Instance.FootStepEffectMesh, matrix, PCFFont.Instance.sharedMaterial, (int)Layers.Player, null, 0, footStepEffectColourProperties, false, true);
	}

	/// <summary>
	/// Strength ramps from 0 to 1 over 0.15 s after landing; e.g. at 0.075 s it is 0.5. It then
	/// fades over 0.15 s once the other, current foot starts wanting ground, follows the
	/// crack-death timer for the foot that caused it, and is scaled down by the player fade.
	/// </summary>
	public void DrawFootStepEffect()
	{
		if (footStepEffectPosition >= 0)
		{
			float strength = Mathf.InverseLerp(0, 0.15f, attachedToGroundForTime);

			if (biPed.currentFoot != this && biPed.currentFoot.firstNeededToTouchGroundAtTime >= 0)
			{
				float timeSinceOtherFootWantedToTouchGround = Time.time - biPed.currentFoot.firstNeededToTouchGroundAtTime;
				strength *= Mathf.InverseLerp(0.15f, 0, timeSinceOtherFootWantedToTouchGround);
			}

			if (biPed.deathType == BiPed.DeathType.Crack && biPed.footThatCausedDeath == this)
				strength = Mathf.InverseLerp(1, 0.8f, biPed.unscaledTimeSinceDeath);

			if (Game.Instance.playerFadeAmount > 0)
				strength *= Utils.LinearInverse(Game.Instance.playerFadeAmount);

			if (strength <= 0)
				return;

			if (footStepEffectColourProperties == null)
				footStepEffectColourProperties = new MaterialPropertyBlock();

			var crackAfterFoot = Ground.Instance.ClosestCrackAfterPosition(footStepEffectPosition);
			Color color = footStepEffectColor;

			float dontDrawPastHere = float.MaxValue;
			float dontDrawBeforeHere = float.MaxValue;

			Color preShadowColor = Color.white;
			Color postShadowColor = Color.white;

			// The footprint is split at the next crack. The part before it is clipped just past
			// the crack's min and shaded with the previous crack's colour; the part after it
			// starts just before the crack's max and uses this crack's colour. With no crack both
			// limits stay at float.MaxValue, so the first part draws whole and the second is
			// skipped.
			if (crackAfterFoot != null)
			{
				var prevCrack = crackAfterFoot.prevCrack;

				if (prevCrack != null)
					preShadowColor = prevCrack.currentColor;

				postShadowColor = crackAfterFoot.currentColor;

				dontDrawPastHere = crackAfterFoot.minPos + 1 / 1024f;
				dontDrawBeforeHere = crackAfterFoot.maxPos - 1 / 1024f;

				// Red when the footprint's span [pos, pos + footLength] touches the crack's
				// [minPos, maxPos], or while this is the current foot still being lifted.
				if (!(footStepEffectPosition > crackAfterFoot.maxPos) && !(footStepEffectPosition + footLength < crackAfterFoot.minPos))
					color = Color.red;
				else if (!biPed.hasGivenUpLiftingCurrentFoot && biPed.currentFoot == this)
					color = Color.red;
				else if (prevCrack != null && prevCrack.loseComboAtTime > 0)
					color = Color.Lerp(color, Game.Instance.GetColorForCombo(0), Mathf.InverseLerp(prevCrack.loseComboAtTime, prevCrack.loseComboAtTime + 0.2f, Time.time));
			}

			var globalReferences = GlobalReferences.Instance;

			footStepEffectColourProperties.SetColor("_Color", preShadowColor);
			footStepEffectColourProperties.SetColor("_OutlineColor", Color.Lerp(preShadowColor, color, strength * 0.7f));
			DrawEffect(footStepEffectPosition, Mathf.Min(footStepEffectPosition + footLength, dontDrawPastHere));

			footStepEffectColourProperties.SetColor("_Color", postShadowColor);
			footStepEffectColourProperties.SetColor("_OutlineColor", Color.Lerp(postShadowColor, color, strength * 0.7f));
			DrawEffect(dontDrawBeforeHere, footStepEffectPosition + footLength);
		}
	}

	/// <summary>
	/// Value copy of a foot's pose and anchors, so CalculateLanding can step a simulated foot with
	/// the same point math without moving the real one.
	/// </summary>
	public struct FootTransform
	{
		public Quaternion rotation;
		public Vector3 position;
		public Vector3 scale;

		public Vector3 heelAnchor;
		public Vector3 toeAnchor;

		public float footLength;
		public int frameCount;

		public Vector3 toePos
		{
			get
			{
				return TransformPoint(toeAnchor);
			}
		}

		public Vector3 heelPos
		{
			get
			{
				return TransformPoint(heelAnchor);
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + (rotation * Vector3.Scale(point, scale));
		}

		public Vector3 solePos
		{
			get
			{
				Vector3 heelPos = this.heelPos;
				Vector3 toePos = this.toePos;
				if (toePos.y <= heelPos.y)
					return toePos - (Vector3.forward * footLength * 0.5f);
				else
					return heelPos + (Vector3.forward * footLength * 0.5f);
			}
		}

		public float lowestFootHeight
		{
			get
			{
				return Mathf.Min(toePos.y, heelPos.y);
			}
		}
	}

	/// <summary>
	/// The 0.15 base is raised to the power fixedDeltaTime * 120, i.e. 1 at a 1/120 s step and 2 at
	/// 1/60 s, with Utils.LinearInverse applied before and after.
	/// </summary>
	public static float rotationChangeRate
	{
		get
		{
			return Utils.LinearInverse(Mathf.Pow(Utils.LinearInverse(0.15f), Time.fixedDeltaTime * 120));
		}
	}

	/// <summary>
	/// Each loop pass applies z friction and gravity, eases the rotation toward the stretch angle,
	/// moves by velocity and clamps the forward spread, until the lowest point reaches 0.0625. It
	/// then shifts that point down to y 0. frameCount holds the number of passes.
	/// </summary>
	public static FootTransform CalculateLanding(Foot foot)
	{
		var transform = new FootTransform();

		transform.position = foot.currentBasePosition;
		transform.rotation = foot.currentRotation;
		transform.scale = foot.currentScale;
		transform.toeAnchor = foot.toeAnchor;
		transform.heelAnchor = foot.heelAnchor;
		transform.footLength = foot.footLength;

		var velocity = foot.currentVelocity;
		var deltaTime = Time.fixedDeltaTime;

		var otherFootSolePosZ = foot.otherFoot.solePos.z;

		var biPed = foot.biPed;
		var averageLegLength = foot.biPed.averageLegLength;
		var defaultRotation = foot.defaultRotation;

		bool finishedLanding = false;
		while (!finishedLanding)
		{
			var distanceToOtherFoot = transform.solePos.z - otherFootSolePosZ;

			velocity.z *= biPed.movementProperties.zFrictionWhenDroppingFoot;
			velocity.y -= biPed.movementProperties.downSpeed * deltaTime;

			Quaternion newRotation = defaultRotation;
			// E.g. a 0.3 gap with averageLegLength 1 and spreadLengthOfFullAngle 0.6 gives 0.5, so
			// the foot tilts by half of footAngleWhenFullyStretched about x; the result is clamped
			// to ±1.
			float angleAmount = Mathf.Clamp(distanceToOtherFoot / (averageLegLength * biPed.movementProperties.spreadLengthOfFullAngle), -1, 1);

			newRotation *= Quaternion.AngleAxis(-biPed.movementProperties.footAngleWhenFullyStretched * angleAmount, Vector3.right);

			transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, rotationChangeRate); ;
			transform.position += velocity * deltaTime;


			float distanceToOtherFootWhenMoved = transform.solePos.z - otherFootSolePosZ;

			if (distanceToOtherFootWhenMoved >= (averageLegLength * biPed.movementProperties.fullySpreadLength))
			{
				// If the sole is more than the fully spread length ahead of the other sole, this
				// pulls it back to exactly that length.
				transform.position.z += otherFootSolePosZ + (averageLegLength * biPed.movementProperties.fullySpreadLength) - transform.solePos.z;
			}

			// Land on ground.
			if (transform.lowestFootHeight <= 0.0625f)
			{
				transform.position.y -= transform.lowestFootHeight;
				finishedLanding = true;
			}

			transform.frameCount += 1;
		}

		return transform;
	}

	public void UpdateFoot()
	{
		DrawDebug();

		// A grounded foot that has not started stepping skips all movement, but still scores,
		// plays sounds and pushes its pose to the body below.
		if (biPed.HasStartedStepping || !isAttachedToGround)
		{
			if (doDebugPoints)
			{
				Utils.AddNew(points, tippyToePos);
				Utils.AddNew(heelPoints, heelPos);
			}

			float maxFromAll = biPed.movementProperties.maxGroundedDistanceBetweenFeet;
			float lowestFootHeight = this.lowestFootHeight;

			// Move base.
			Vector3 workingBasePosition = __currentBasePosition;
			Vector3 workingToePos = tippyToePos;
			Vector3 workingHeelPos = heelPos;
			Vector3 workingSolePos = solePos;

			Vector3 originalWorkingBasePosition = workingBasePosition;

			// Eases 3% per call toward the desired value; footSpeedVariance^speedVariance then
			// scales both acceleration and top speed, and an exponent of 0 leaves both unchanged.
			speedVariance = Mathf.Lerp(speedVariance, desiredSpeedVariance, 0.03f);

			if (currentAcceleration > 0)
			{
				float variance = Mathf.Pow(biPed.movementProperties.footSpeedVariance, speedVariance);
				currentVelocity.z = Mathf.Min(currentVelocity.z + Time.deltaTime * currentAcceleration * variance, currentMaxSpeed * variance);
				currentAcceleration = 0;
			}


			if (!isAttachedToGround)
			{
				if (needsToTouchGround)
				{
					// On the first falling frame, records the let-go sole and predicts the
					// landing.
					if (firstNeededToTouchGroundAtTime < 0)
					{
						solePosWhenLetGoOfFoot = workingSolePos;
						firstNeededToTouchGroundAtTime = Time.time;


						FootTransform landingTransform = CalculateLanding(this);

						expectedLandingSolePosition = landingTransform.solePos;
						expectedLandingRotation = landingTransform.rotation;

						// To land level with the other foot, z velocity is scaled by required over
						// predicted base travel, then the landing is predicted again. E.g. base at
						// z 0, other base at 0.3, predicted 0.6: the velocity halves.
						if (shouldLandAtSamePositionAsOtherFoot && landingTransform.position.z != originalWorkingBasePosition.z)
						{
							currentVelocity.z *= (otherFoot.currentBasePosition.z - originalWorkingBasePosition.z) / (landingTransform.position.z - originalWorkingBasePosition.z);
							landingTransform = CalculateLanding(this);
						}

						// Turns the predicted pass count into an absolute frameCount.
						expectedLandingFrame = landingTransform.frameCount + frameCount;

						Crack crackUnderSolePos = Ground.Instance.CrackOverlapping(landingTransform.solePos.z, footCollision);
						if (crackUnderSolePos != null)
							isLikelyToLandOnCrack = true;


						if (doDebugPoints)
						{
							letGoPoints.Add(tippyToePos);
							letGoPoints.Add(heelPos);
							letGoPoints.Add(landingTransform.toePos);
							letGoPoints.Add(landingTransform.heelPos);
						}
					}

					currentVelocity.y -= biPed.movementProperties.downSpeed * Time.deltaTime;

					currentAcceleration = 0;
				}

				currentVelocity.z *= biPed.movementProperties.zFrictionWhenDroppingFoot;

				// Past the grounded spread limit the foot is damped; e.g. at maxFromAll + 0.05, y
				// velocity is multiplied by 0.65 and z by 0.5^(1/3) each frame.
				if (distanceToOtherFoot > maxFromAll)
				{
					currentVelocity.y *= Mathf.Pow(0.65f, Mathf.InverseLerp(maxFromAll, maxFromAll + 0.05f, distanceToOtherFoot));
					currentVelocity.z *= Mathf.Pow(0.5f, Mathf.InverseLerp(maxFromAll, maxFromAll + 0.15f, distanceToOtherFoot));
				}
			}
			else
			{
				// This feels a bit sticky...
				currentVelocity *= biPed.movementProperties.zFrictionWhenTouchingGround;
			}

			// Stretch

			Quaternion newRotation = defaultRotation;
			// A grounded front foot does not tilt until past the threshold, then the rest is
			// rescaled to 0..1. A grounded back foot tilts only if the other foot is grounded and
			// past -0.5, scaled by InverseLerp(-0.5, -1); e.g. -0.75 becomes -0.375.
			float angleAmount = Mathf.Clamp(distanceToOtherFoot / (biPed.averageLegLength * biPed.movementProperties.spreadLengthOfFullAngle), -1, 1);
			if (isAttachedToGround)
			{
				if (angleAmount > biPed.movementProperties.angleGroundedFootFromStretchepPercentage)
				{
					angleAmount = Mathf.InverseLerp(biPed.movementProperties.angleGroundedFootFromStretchepPercentage, 1, angleAmount);
				}
				else if (angleAmount > 0)
				{
					angleAmount = 0;
				}
				else if (otherFoot.isAttachedToGround)
				{
					if (angleAmount > -0.5f)
					{
						angleAmount = 0;
					}
					else
					{
						angleAmount *= Mathf.InverseLerp(-0.5f, -1, angleAmount);
					}
				}
			}
			else if (lerpToExpectedGroundedPosition)
				angleAmount = 0;

			newRotation *= Quaternion.AngleAxis(-biPed.movementProperties.footAngleWhenFullyStretched * angleAmount, Vector3.right);

			__currentRotation = Quaternion.Slerp(__currentRotation, newRotation, rotationChangeRate);

			// We have stepped on ground.
			if (isAttachedToGround)
			{
				Vector3 extraPosOffset = Vector3.forward * footLength * 0.5f;

				// The working points were taken before the rotation was eased, while tippyToePos
				// and heelPos now use the new rotation, so this detects the lower end flipping.
				bool tippyToeWasLower = workingToePos.y < workingHeelPos.y;
				bool tippyToeIsLower = tippyToePos.y < heelPos.y;

				// Lock into ground.
				currentVelocity.y = 0;
				// Moves the base so the sole, measured under the new rotation, advances by the
				// velocity at y 0.0625; this also cancels any drift caused by rotating about the
				// base.
				var workingMovement = workingSolePos + currentVelocity * Time.deltaTime;
				workingMovement.y = 0.0625f;
				workingBasePosition += (workingMovement - solePos);

				__currentBasePosition = workingBasePosition;

				// First checks a zero-width point at the lower end. Only if the lower end flipped
				// or the foot is within 10° of flat does it check the whole footLength at the
				// sole.
				var crack = Ground.Instance.CrackOverlapping(tippyToeIsLower ? tippyToePos.z : heelPos.z, 0);

				if (crack == null)
				{
					if (tippyToeIsLower != tippyToeWasLower || Quaternion.Angle(__currentRotation, defaultRotation) < 10)
						crack = Ground.Instance.CrackOverlapping(solePos.z, footCollision);
				}

				if (crack != null)
				{
					// While the biped is still lifting this current foot, a crack marks the biped
					// as slid over rather than counting as a step on it.
					if (!biPed.hasGivenUpLiftingCurrentFoot && biPed.currentFoot == this)
						biPed.slidOverCrack = true;
					else
						crack.SteppedOn(this);
				}
			}
			// Use velocity.
			else
			{
				workingBasePosition += currentVelocity * Time.deltaTime;

				__currentBasePosition = workingBasePosition;

				ClampFrontFoot();

				if (needsToTouchGround)
				{
					if (lerpToExpectedGroundedPosition)
					{
						float percentageBetweenGroundedAndWherePlayerLetOfFoot = Mathf.InverseLerp(solePosWhenLetGoOfFoot.y, 0.0625f, solePos.y);
						float expectedSolePos = Mathf.Lerp(solePosWhenLetGoOfFoot.z, expectedLandingSolePosition.z, percentageBetweenGroundedAndWherePlayerLetOfFoot);

						workingBasePosition.z += expectedSolePos - solePos.z;
						__currentBasePosition = workingBasePosition;
					}

					// Touchdown: stops falling, attaches unless the biped has fallen, and starts
					// the footprint half a foot behind the sole. needsToTouchGround clears even
					// when fallen.
					if (lowestFootHeight <= 0.0625f)
					{
						desiredYPos = 0.0625f;

						currentVelocity.y = 0;
						if (biPed.hasGivenUpLiftingCurrentFoot)
							currentVelocity.z = 0;
						else
							currentVelocity *= biPed.movementProperties.zFrictionWhenTouchingGround;

						if (!hasFallenOver)
						{
							isAttachedToGround = true;

							if (shouldLandAtSamePositionAsOtherFoot)
							{
								workingBasePosition.z += otherFoot.solePos.z - solePos.z;
								__currentBasePosition = workingBasePosition;
							}

							float stepPoint = heelIsLower ? heelPos.z : tippyToePos.z;

							var cracksJustBehind = Ground.Instance.FurthestCrackBeforePosition(stepPoint);

							footStepEffectPosition = solePos.z - footLength * 0.5f;
							footStepEffectColor = Game.Instance.GetColorForCombo(0);
						}

						needsToTouchGround = false;
					}
				}

				// Moves the base so the lowest point sits at the requested height. A downward move
				// becomes negative y velocity and an upward move gives 0; e.g. 0.3 to 0.2 over
				// 0.02 s gives -5.
				if (desiredYPos >= 0)
				{
					workingBasePosition.y += desiredYPos - lowestFootHeight;
					desiredYPos = -1;
					currentVelocity.y = Mathf.Min(0, (workingBasePosition.y - originalWorkingBasePosition.y) / Time.deltaTime);
				}
			}

			__currentBasePosition = workingBasePosition;

			ClampFrontFoot();
		}

		// Keeps an existing footprint under a grounded foot as it slides.
		if (isAttachedToGround)
		{
			if (footStepEffectPosition >= 0)
				footStepEffectPosition = solePos.z - footLength * 0.5f;
		}

		if (!hasClaimedScoreForLastStep)
		{
			// Scores only once the biped is no longer lifting this foot, against the crack
			// furthest behind the lower end, and recolours the footprint with that crack's combo
			// colour.
			if (isAttachedToGround && (biPed.hasGivenUpLiftingCurrentFoot || biPed.currentFoot != this))
			{
				hasClaimedScoreForLastStep = true;

				float stepPoint = tippyToePos.y < heelPos.y ? tippyToePos.z : heelPos.z;

				var lastCrack = Ground.Instance.FurthestCrackBeforePosition(stepPoint);

				if (lastCrack != null)
				{
					lastCrack.SteppedInBetween(this);
					footStepEffectColor = lastCrack.currentComboColor;
				}
			}
		}

		if (isAttachedToGround)
		{
			// A foot within 5° of flat counts as both heel-down and toe-down, so both sounds can
			// play in the same frame. Feet with positive default x use the right-side sets when
			// those exist.
			bool isFlat = Quaternion.Angle(__currentRotation, defaultRotation) < 5;
			var properties = biPed.properties;
			if (properties != null)
			{
				if (biPed.isBystander == false)
				{
					RandomSoundCollectionHelper.PreloadNextClip(properties.heelStepSounds);
					RandomSoundCollectionHelper.PreloadNextClip(properties.toeStepSounds);
					RandomSoundCollectionHelper.PreloadNextClip(properties.specificRightHeelStepSounds);
					RandomSoundCollectionHelper.PreloadNextClip(properties.specificRightToeStepSounds);
				}

				if (hasPlayedHeelSound == false)
				{
					if (heelIsLower || isFlat)
					{
						if (bodyContainer.initialPosition.x > 0 && properties.specificRightHeelStepSounds != null)
							RandomSoundCollectionHelper.PlayNextSound(properties.specificRightHeelStepSounds, AudioMixerType.Foley, 1f);
						else
							RandomSoundCollectionHelper.PlayNextSound(properties.heelStepSounds, AudioMixerType.Foley, 1f);

						hasPlayedHeelSound = true;
					}
				}

				if (hasPlayedToeSound == false)
				{
					if (heelIsLower == false || isFlat)
					{
						if (bodyContainer.initialPosition.x > 0 && properties.specificRightToeStepSounds != null)
							RandomSoundCollectionHelper.PlayNextSound(properties.specificRightToeStepSounds, AudioMixerType.Foley, 1f);
						else
							RandomSoundCollectionHelper.PlayNextSound(properties.toeStepSounds, AudioMixerType.Foley, 1f);

						hasPlayedToeSound = true;
					}
				}
			}
		}

		// Runs on every call, including idle grounded frames, so the body always matches the
		// cached pose.
		footBody.MoveRotation(currentRotation);
		footBody.MovePosition(currentBasePosition);

		// frameCount only advances once stepping has started, matching the base used for
		// expectedLandingFrame.
		if (biPed.HasStartedStepping)
			frameCount++;
	}

	/// <summary>
	/// Limits only how far ahead of the other sole this sole may be, and writes only the cached
	/// field; the body moves at the end of UpdateFoot.
	/// </summary>
	private void ClampFrontFoot()
	{
		float solePosDistance = solePos.z - otherFoot.solePos.z;

		float max = biPed.averageLegLength * biPed.movementProperties.fullySpreadLength;

		if (solePosDistance >= max)
			__currentBasePosition.z += otherFoot.solePos.z + max - solePos.z;
	}

	/// <summary>
	/// Draws the toe path in white, the heel path in blue and the let-go markers at odd indices
	/// (heel and predicted heel) in blue, all gated by doDebugPoints.
	/// </summary>
	public void DrawDebug()
	{
		if (doDebugPoints)
		{
			for (int i = 0; i < points.Count - 1; i++)
				Debug.DrawLine(points[i], points[i + 1]);

			for (int i = 0; i < heelPoints.Count - 1; i++)
				Debug.DrawLine(heelPoints[i], heelPoints[i + 1], Color.blue);

			for (int i = 0; i < letGoPoints.Count; i++)
				Debug.DrawRay(letGoPoints[i], Vector3.up * 0.5f, (i & 1) == 1 ? Color.blue : Color.white);
		}
	}

	/// <summary>
	/// Takes the sole from the pose before rotating and clamps it to y 0 or above. After rotating,
	/// it rebuilds the base so the end that is now lower sits half a foot from that sole. If the
	/// same end stays lower, that end keeps its old position apart from the y clamp.
	/// </summary>
	public void ChangeRotationButKeepAnchoredToGround(Quaternion newRotation)
	{
		Vector3 tippyToePos = this.tippyToePos;
		Vector3 heelPos = this.heelPos;

		this.currentRotation = newRotation;

		Vector3 solePos;

		Vector3 extraPosOffset = Vector3.forward * footLength * 0.5f;
		if (tippyToePos.y <= heelPos.y)
		{
			solePos = tippyToePos - extraPosOffset;
		}
		else
		{
			solePos = heelPos + extraPosOffset;
		}

		if (solePos.y < 0)
			solePos.y = 0;

		if (this.tippyToePos.y < this.heelPos.y)
		{
			Vector3 tippyToeWorldPos = solePos + extraPosOffset;

			currentBasePosition = tippyToeWorldPos - Vector3.Scale(__currentRotation * toeAnchor, currentScale);
		}
		else
		{
			Vector3 heelWorldPos = solePos - extraPosOffset;

			currentBasePosition = heelWorldPos - Vector3.Scale(__currentRotation * heelAnchor, currentScale);
		}
	}

}
