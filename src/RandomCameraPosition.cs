/*
 * Holds inspector-set position bounds, a default and chosen position and a gameplay rotation
 * offset; Start and LateUpdate contain no code, and GetCurrentCrackNumber returns 0.
 */
using UnityEngine;

public class RandomCameraPosition : MonoBehaviour
{
    public Vector3 min;
    public Vector3 max;
    public Vector3 defaultPosition = Vector3.zero;
    public Vector3 chosenPosition = Vector3.zero;
    int moveCameraAgainWhenBipedReachesCrack = 0;
    public Quaternion gameplayRotationOffset = Quaternion.identity;

    LagToTransform camTarget;

    void Start()
    {
    }

    int GetCurrentCrackNumber()
    {
        return 0;
    }

    void LateUpdate()
    {
    }
}
