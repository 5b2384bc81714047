using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Struct enumerator for foreach without allocation; walks the root slice, then body slice, then
/// head slice.
/// </summary>
public struct AllBodiesEnumerator
{
	private BiPed biPed;
	private int currentTypeIndex;
	private int currentBodyIndex;
	
	public AllBodiesEnumerator(BiPed _biPed)
	{
		biPed = _biPed;
		currentTypeIndex = 0;
		// Starts at -1 because MoveNext increments before the first read.
		currentBodyIndex = -1;
	}
	
	public CharacterSlice currentSlice
	{
		get
		{
			if(biPed != null)
			{
				if(currentTypeIndex == 0) return biPed;
				if(currentTypeIndex == 1) return biPed.desiredBodySlice;
				if(currentTypeIndex == 2) return biPed.desiredHeadSlice;
			}
			return null;
		}
	}
	
	public CharacterRigidbody Current
	{
		get
		{
			CharacterSlice slice = currentSlice;
			if(slice != null && currentBodyIndex >= 0 && currentBodyIndex < slice.bodies.Count)
			{
				return slice.bodies[currentBodyIndex];
			}
			return null;
		}
	}
	
	public void Reset()
	{
		currentTypeIndex = 0;
		currentBodyIndex = -1;
	}
	
	public bool MoveNext()
	{
		while(currentTypeIndex < CharacterSlice.NumSliceTypes)
		{
			++currentBodyIndex;
			CharacterSlice slice = currentSlice;
			// A missing slice counts as zero bodies, so iteration moves on instead of stopping.
			int bodyCount = slice != null ? slice.bodies.Count : 0;
			if(currentBodyIndex < bodyCount) return true;
			
			// Reset to -1 so the next slice starts at index 0 after the increment.
			currentBodyIndex = -1;
			++currentTypeIndex;
		}
		return false;
	}
}

public struct AllBodies
{
	public BiPed biPed;
	
	public AllBodiesEnumerator GetEnumerator()
	{
		//This func is added so this struct can be used to iterate all the bodies of a biped with a foreach loop.
		return new AllBodiesEnumerator(biPed);
	}
	
	public static AllBodies ForBiPed(BiPed biPed)
	{
		return new AllBodies{biPed = biPed};
	}

	public static implicit operator CharacterRigidbody[](AllBodies allBodies)
	{
		var list = new System.Collections.Generic.List<CharacterRigidbody>();
		foreach (var body in allBodies)
		{
			list.Add(body);
		}
		return list.ToArray();
	}
}

/// <summary>
/// One body part of a character slice: its Rigidbody, box collider and joint to its parent body,
/// its rest pose, the frames stored for the revive's rewind, and the rules for ignored collisions.
/// </summary>
public class CharacterRigidbody : MonoBehaviour
{
    /// <summary>
    /// The two bodies that join two slices; valid only when both are set.
    /// </summary>
    public struct ConnectionPair
    {
        public CharacterRigidbody bodyToAddJointTo;
        public CharacterRigidbody parentToConnectTo;

        public bool isValid
        {
            get { return bodyToAddJointTo != null && parentToConnectTo != null; }
        }
    }

    /// <summary>
    /// A joint from a "Joint_" transform of the model to another body of the slice.
    /// </summary>
    public class ExtraJoint
    {
        public ConfigurableJoint joint;
        public Transform jointTransform;
        public Character.BodyProperties.ExtraJointProperties properties;
    }

    /// <summary>
    /// Same length as BiPed's camera ring, whose recording never passes it.
    /// </summary>
    private const int NumStoredFrames = 120;

    public Rigidbody body;
    public ConfigurableJoint joint;
    public Character.BodyProperties properties;
    public Mesh sharedMesh;
    public Foot foot;
    public CharacterSlice parentSlice;
    public CharacterRigidbody parentConnection;
    public Vector3 parentAnchorLocalPosition;
    public Transform jointSocketTransform;
    public Transform localJointTransform;
    public List<ExtraJoint> extraJoints = new List<ExtraJoint>();
    public Vector3 initialPosition;
    public Quaternion initialRotation;
    public Vector3 afterDeathAccelerationDirection;

    private BoxCollider shape;
    private float currentMassScale = 1f;
    private Vector3[] storedPositions = new Vector3[NumStoredFrames];
    private Quaternion[] storedRotations = new Quaternion[NumStoredFrames];
    private int nextStoredFrame;

    public bool IsPelvis { get; set; }
    public bool IsFoot { get; set; }
    public bool IsHead { get; set; }
    public bool IsBelly { get; set; }

    public bool CanAccelerateAfterDeath
    {
        get { return properties != null && properties.canBeAcceleratedAfterDeath; }
    }

    /// <summary>
    /// The centre of the mesh bounds, where the box collider puts the centre of mass.
    /// </summary>
    private Vector3 localCenterOfMass
    {
        get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; }
    }

    public Vector3 centerOfMassPos
    {
        get { return transform.TransformPoint(localCenterOfMass); }
    }

    /// <summary>
    /// The centre of mass in the rest pose, in the same space as initialPosition.
    /// </summary>
    public Vector3 initialCenterOfMass
    {
        get { return initialPosition + initialRotation * Vector3.Scale(localCenterOfMass, transform.lossyScale); }
    }

    public bool isKinematic
    {
        get { return body.isKinematic; }
        set { body.isKinematic = value; }
    }

    /// <summary>
    /// Extra mass factor that death gives some bodies; ApplyBodyProperties resets it while alive.
    /// </summary>
    public float massScale
    {
        get { return currentMassScale; }
        set
        {
            currentMassScale = value;
            ApplyMass();
        }
    }

    /// <summary>
    /// True while the joint exists and holds this body to its current parent connection. Setting
    /// true builds the joint again (to a new parent, or after death tore it off); false removes it.
    /// </summary>
    public bool jointIsConnected
    {
        get { return joint != null && parentConnection != null && joint.connectedBody == parentConnection.body; }
        set
        {
            if (value == jointIsConnected)
            {
                return;
            }
            if (joint != null)
            {
                Destroy(joint);
                joint = null;
            }
            if (value)
            {
                CreateJoint();
            }
        }
    }

    /// <summary>
    /// A box from the mesh bounds, unless the body has no collider or no mesh.
    /// </summary>
    public void CreateCollision()
    {
        if (properties.noCollider || sharedMesh == null)
        {
            return;
        }
        shape = gameObject.AddComponent<BoxCollider>();
        shape.center = sharedMesh.bounds.center;
        shape.size = sharedMesh.bounds.size;
    }

    /// <summary>
    /// Joins this body's joint point to the anchor on its parent connection, with positions locked
    /// and rotations limited by the body's joint properties. No parent, no joint.
    /// </summary>
    public void CreateJoint()
    {
        if (parentConnection == null)
        {
            return;
        }
        joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.connectedBody = parentConnection.body;
        joint.autoConfigureConnectedAnchor = false;
        joint.configuredInWorldSpace = false;
        joint.anchor = transform.InverseTransformPoint(localJointTransform.position);
        joint.connectedAnchor = parentAnchorLocalPosition;
        Quaternion offset = Quaternion.Euler(properties.rotationOffset);
        joint.axis = offset * Vector3.right;
        joint.secondaryAxis = offset * Vector3.up;
        joint.xMotion = ConfigurableJointMotion.Locked;
        joint.yMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;
        ApplyJointProperties(joint, properties.joint);
    }

    /// <summary>
    /// x turns between xMid - xRange and xMid + xRange degrees, y and z within their ranges; a
    /// range of 0 locks that axis.
    /// </summary>
    public static void ApplyJointProperties(ConfigurableJoint joint, Character.JointProperties props)
    {
        joint.angularXMotion = props.xRange > 0f ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Locked;
        joint.angularYMotion = props.yRange > 0f ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Locked;
        joint.angularZMotion = props.zRange > 0f ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Locked;
        joint.lowAngularXLimit = new SoftJointLimit { limit = props.xMid - props.xRange };
        joint.highAngularXLimit = new SoftJointLimit { limit = props.xMid + props.xRange };
        joint.angularYLimit = new SoftJointLimit { limit = props.yRange };
        joint.angularZLimit = new SoftJointLimit { limit = props.zRange };
    }

    public void ApplyBodyProperties()
    {
        ApplyBodyProperties(false, false);
    }

    /// <summary>
    /// Sets mass and joint limits from the properties. Alive, the death mass scale and push are
    /// cleared; after death the joint can take the jointAfterDeath overrides.
    /// </summary>
    public void ApplyBodyProperties(bool useJointAfterDeath, bool isDead)
    {
        if (!isDead)
        {
            currentMassScale = 1f;
            afterDeathAccelerationDirection = Vector3.zero;
        }
        ApplyMass();
        if (joint != null)
        {
            Character.JointProperties props = properties.joint;
            if (useJointAfterDeath)
            {
                props = Character.JointProperties.Merge(props, properties.jointAfterDeath);
            }
            ApplyJointProperties(joint, props);
        }
    }

    /// <summary>
    /// Mass is the scaled mesh bounds' volume times the body density, then the body's and the
    /// death mass scales; a body with no mesh weighs 1 before scaling.
    /// </summary>
    private void ApplyMass()
    {
        float baseMass = 1f;
        if (sharedMesh != null)
        {
            Vector3 size = Vector3.Scale(sharedMesh.bounds.size, transform.lossyScale);
            baseMass = Mathf.Abs(size.x * size.y * size.z) * Game.Instance.movementProperties.bodyDensity;
        }
        body.mass = baseMass * properties.massScale * currentMassScale;
    }

    public void Move(Vector3 offset)
    {
        transform.position += offset;
        body.position = transform.position;
        if (foot != null)
        {
            foot.__currentBasePosition += offset;
        }
        for (int i = 0; i < NumStoredFrames; i++)
        {
            storedPositions[i] += offset;
        }
    }

    /// <summary>
    /// Writes the pose into a ring of frames; RestoreFrame reads them back newest first.
    /// </summary>
    public void StoreFrame()
    {
        storedPositions[nextStoredFrame] = transform.position;
        storedRotations[nextStoredFrame] = transform.rotation;
        nextStoredFrame = Utils.Mod(nextStoredFrame + 1, NumStoredFrames);
    }

    public void RestoreFrame()
    {
        nextStoredFrame = Utils.Mod(nextStoredFrame - 1, NumStoredFrames);
        Vector3 position = storedPositions[nextStoredFrame];
        Quaternion rotation = storedRotations[nextStoredFrame];
        transform.position = position;
        transform.rotation = rotation;
        body.position = position;
        body.rotation = rotation;
        if (foot != null)
        {
            foot.__currentBasePosition = position;
            foot.__currentRotation = rotation;
        }
    }

    /// <summary>
    /// Bodies ignore each other when they are joined or when either lists the other's name (by
    /// prefix) in disableCollisionWith.
    /// </summary>
    public static bool ShouldIgnoreCollision(CharacterRigidbody a, CharacterRigidbody b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }
        if (a.parentConnection == b || b.parentConnection == a)
        {
            return true;
        }
        return ListsName(a, b) || ListsName(b, a);
    }

    private static bool ListsName(CharacterRigidbody a, CharacterRigidbody b)
    {
        return a.properties != null && a.properties.disableCollisionWith != null && a.properties.ShouldIgnoreBoyWithName(b.name);
    }

    public static void IgnoreCollision(CharacterRigidbody a, CharacterRigidbody b)
    {
        if (a != null && b != null && a.shape != null && b.shape != null)
        {
            Physics.IgnoreCollision(a.shape, b.shape, true);
        }
    }
}
