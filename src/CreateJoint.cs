/*
 * On start, joins the parent rigidbody to the grandparent's child named by the rest of this
 * object's name after the "joint_" prefix, using a ConfigurableJoint anchored at this object's
 * position. Translation and two rotation axes are locked; rotation about world left, as oriented
 * at start, is limited to ±50 degrees.
 */
using UnityEngine;

public class CreateJoint : MonoBehaviour {
	private ConfigurableJoint m_joint;
	// Use this for initialization
	void Start ()
	{
		// Parse body name from our game object name
		string bodyName = gameObject.name.Substring("joint_".Length);
		
		// Get connected Rigidbody
		Rigidbody rbd = transform.parent.GetComponent<Rigidbody>();
		// The name must be at least as long as "joint_", or Substring throws; only direct children
		// of the grandparent are searched.
		Transform bodyTransform = transform.parent.parent.FindChild(bodyName);
		// Without a match no joint is added.
		if(bodyTransform!=null){
			Rigidbody rb = bodyTransform.GetComponent<Rigidbody>();
			m_joint = rbd.gameObject.AddComponent<ConfigurableJoint>();

			m_joint.connectedBody = rb;
			m_joint.autoConfigureConnectedAnchor = false;
			// Both anchors are the same world point in each body's local space, so the joint
			// starts with no separation.
			m_joint.anchor = rbd.transform.InverseTransformPoint(transform.position);
			m_joint.connectedAnchor = rb.transform.InverseTransformPoint(transform.position);
			m_joint.axis = rbd.transform.InverseTransformDirection(Vector3.left);
			m_joint.secondaryAxis = rbd.transform.InverseTransformDirection(Vector3.forward);
			m_joint.xMotion = ConfigurableJointMotion.Locked;
			m_joint.yMotion = ConfigurableJointMotion.Locked;
			m_joint.zMotion = ConfigurableJointMotion.Locked;
			m_joint.angularXMotion = ConfigurableJointMotion.Limited;
			m_joint.angularYMotion = ConfigurableJointMotion.Locked;
			m_joint.angularZMotion = ConfigurableJointMotion.Locked;
			SoftJointLimit highLim=new SoftJointLimit();
			SoftJointLimit lowLim=new SoftJointLimit();
			highLim.limit=50;
			lowLim.limit=-50;
			m_joint.lowAngularXLimit=lowLim;
			m_joint.highAngularXLimit=highLim;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
