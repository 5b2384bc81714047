/*
 * Describes how each ragdoll body part is jointed and set up. JointProperties holds angular limits
 * and spring settings for one joint, and it can be layered with Merge or blended with Lerp.
 * BodyProperties gives a body's default joint and its after-death joint, plus mass, drag, collider
 * and sound options. It also lists extra named joints and name prefixes to exclude from collision.
 * NamedBodyProperties pairs one of these settings blocks with a name.
 */
using System;
using UnityEngine;

public class Character
{
	[Serializable]
	public struct JointProperties
	{
		public float xRange;

		public float xMid;

		public float yRange;

		public float zRange;

		public float springiness;

		public float stiffness;

		/// <summary>
		/// Sets every field except stiffness to the one value. Passing -1000, as jointAfterDeath
		/// does, gives an override that Merge treats as changing nothing.
		/// </summary>
		public JointProperties(float singleValue)
		{
			this.xRange = singleValue;
			this.xMid = singleValue;
			this.yRange = singleValue;
			this.zRange = singleValue;
			this.springiness = singleValue;
			this.stiffness = 0f;
		}

		public JointProperties(float _xRange, float _xMid, float _yRange, float _zRange)
		{
			this.xRange = _xRange;
			this.xMid = _xMid;
			this.yRange = _yRange;
			this.zRange = _zRange;
			this.springiness = 0f;
			this.stiffness = 0f;
		}

		/// <summary>
		/// Copies baseProps, then replaces each field whose override is above -500, so -500 or
		/// below means "keep base". For example, an override with xRange -1000 and yRange 20 keeps
		/// the base xRange and takes yRange 20. Stiffness instead replaces only when nonzero, and a
		/// negative value is clamped to 0.
		/// </summary>
		public static Character.JointProperties Merge(Character.JointProperties baseProps, Character.JointProperties overrideProps)
		{
			Character.JointProperties result = baseProps;
			if (overrideProps.xMid > -500f)
			{
				result.xMid = overrideProps.xMid;
			}
			if (overrideProps.xRange > -500f)
			{
				result.xRange = overrideProps.xRange;
			}
			if (overrideProps.yRange > -500f)
			{
				result.yRange = overrideProps.yRange;
			}
			if (overrideProps.zRange > -500f)
			{
				result.zRange = overrideProps.zRange;
			}
			if (overrideProps.springiness > -500f)
			{
				result.springiness = overrideProps.springiness;
			}
			if (overrideProps.stiffness != 0f)
			{
				result.stiffness = Mathf.Max(overrideProps.stiffness, 0f);
			}
			return result;
		}

		/// <summary>
		/// Mathf.Lerp clamps t to 0..1, so t outside that range gives from or to exactly.
		/// </summary>
		public static Character.JointProperties Lerp(Character.JointProperties from, Character.JointProperties to, float t)
		{
			return new Character.JointProperties
			{
				xRange = Mathf.Lerp(from.xRange, to.xRange, t),
				xMid = Mathf.Lerp(from.xMid, to.xMid, t),
				yRange = Mathf.Lerp(from.yRange, to.yRange, t),
				zRange = Mathf.Lerp(from.zRange, to.zRange, t),
				springiness = Mathf.Lerp(from.springiness, to.springiness, t),
				stiffness = Mathf.Lerp(from.stiffness, to.stiffness, t)
			};
		}
	}

	[Serializable]
	public class BodyProperties
	{
		[Serializable]
		public class ExtraJointProperties
		{
			public string name;

			public Character.JointProperties jointProps;
		}

		public bool rotateWithParentOffset;

		public float chanceOfDetatchingOnDeath;

		public Character.JointProperties joint = new Character.JointProperties(50f, 0f, 10f, 0f);

		/// <summary>
		/// Every field except stiffness is below -500, so merging this default onto joint leaves
		/// joint unchanged.
		/// </summary>
		public Character.JointProperties jointAfterDeath = new Character.JointProperties(-1000f);

		public Vector3 rotationOffset = Vector3.zero;

		public float massScale = 1f;

		public float dragOverride;

		public float angularDragOverride;

		public bool noCollider;

		public bool forceCapsuleCollider;

		public bool makeConvexHull;

		public bool canBeExploded = true;

		public bool canBeAcceleratedAfterDeath;

		public RandomSoundCollection impactSounds;

		public Character.BodyProperties.ExtraJointProperties[] extraJoints;

		public string[] disableCollisionWith;

		/// <summary>
		/// Matches by prefix, so an entry "Arm" matches both "ArmL" and "ArmR".
		/// </summary>
		public bool ShouldIgnoreBoyWithName(string name)
		{
			for (int i = 0; i < this.disableCollisionWith.Length; i++)
			{
				if (name.StartsWith(this.disableCollisionWith[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Needs an exact name match and returns the first one, or null when none matches.
		/// </summary>
		public Character.BodyProperties.ExtraJointProperties GetExtraJointProperties(string forName)
		{
			for (int i = 0; i < this.extraJoints.Length; i++)
			{
				if (this.extraJoints[i].name == forName)
				{
					return this.extraJoints[i];
				}
			}
			return null;
		}
	}

	[Serializable]
	public class NamedBodyProperties
	{
		public string name;

		public Character.BodyProperties properties = new Character.BodyProperties();
	}
}
