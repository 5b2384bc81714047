/*
 * Holds one serialized moveAmount value and has no behavior of its own.
 */
using UnityEngine;

public class MovableMeshVerts : MonoBehaviour {


	public float moveAmount;
}
