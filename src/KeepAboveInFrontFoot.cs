using UnityEngine;

/// <summary>
/// Follows the player's front foot at a fixed height. It stays put while there is no player or
/// foot.
/// </summary>
public class KeepAboveInFrontFoot : MonoBehaviour 
{

	public float heightAboveFoot;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(BiPed.Instance != null)
		{
			Foot foot = BiPed.Instance.inFrontFoot;
			if(foot != null)
			{
				transform.position = foot.transform.position + Vector3.up * heightAboveFoot;
			}
		}
	}

	void OnEnable()
	{
		// Positions the object on the frame it is enabled instead of one frame late.
		Update();
	}
}
