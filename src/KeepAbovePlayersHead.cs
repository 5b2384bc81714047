using UnityEngine;

/// <summary>
/// Follows the player's head centre, offset upward by heightAboveHead each frame.
/// </summary>
public class KeepAbovePlayersHead : MonoBehaviour 
{

	public float heightAboveHead;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(BiPed.Instance != null)
		{
			transform.position = BiPed.Instance.headCenter + Vector3.up * heightAboveHead;
		}
	}
}
