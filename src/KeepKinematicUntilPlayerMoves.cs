/*
 * Holds a rigidbody kinematic and raised by moveDownAmount until the game reports that the player
 * has started stepping. It then lowers the body over moveDownOverTime seconds of fixed steps and
 * hands it to physics.
 */
using UnityEngine;

public class KeepKinematicUntilPlayerMoves : MonoBehaviour
{
    Rigidbody body;
    public float moveDownAmount;
    public float moveDownOverTime;

    Vector3 startingPosition;
    float timeSinceStartedMoving = -1;

    // Use this for initialization
    void Start()
    {
        body = GetComponent<Rigidbody>();
        body.isKinematic = true;

        startingPosition = transform.position;
        transform.position = startingPosition + Vector3.up * moveDownAmount;
    }

    void FixedUpdate()
    {
        if (timeSinceStartedMoving < 0 && Game.Instance.HasPlayerStartedStepping)
        {
            timeSinceStartedMoving = 0;
        }
        if (timeSinceStartedMoving >= 0)
        {
            timeSinceStartedMoving += Time.deltaTime;
        }

        body.isKinematic = timeSinceStartedMoving < (moveDownOverTime);

        if (body.isKinematic)
        {
            // The InverseLerp input is 1 at the start, and clamps to 1 while the timer is still
            // -1. It falls to 0 once moveDownOverTime has passed.
            body.MovePosition(startingPosition + Vector3.up * Game.GetDistanceForTimeHalf(Mathf.InverseLerp(moveDownOverTime, 0, timeSinceStartedMoving)) * moveDownAmount);
        }
    }
}
