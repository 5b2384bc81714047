using UnityEngine;

public class FaceTowardsTheLight : MonoBehaviour {
	Light m_light;

	// Use this for initialization
	void Start () {
		// Looked up once at start. The rotation is copied from whichever Light FindObjectOfType
		// returns.
		m_light = FindObjectOfType<Light>();
	}
	
	// Update is called once per frame
	void Update () {
		transform.rotation = m_light.transform.rotation;
	}
}
