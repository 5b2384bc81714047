/*
 * Moves the object in local space on the unscaled clock, starting again from movementSpeed on each
 * enable, under constant acceleration.
 */
using UnityEngine;

public class MoveOverTime : MonoBehaviour {


	public Vector3 movementSpeed;
	public Vector3 acceleration;

	Vector3 velocity;

	void OnEnable()
	{
		velocity = movementSpeed;
	}

	void Update()
	{
		transform.localPosition += (0.5f * acceleration * Game.unscaledDeltaTime + velocity) * Game.unscaledDeltaTime;
		velocity += acceleration * Game.unscaledDeltaTime;
	}
}
