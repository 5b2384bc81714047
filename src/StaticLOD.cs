/*
 * Holds a serialized mesh array and has no behaviour of its own.
 */
using UnityEngine;

public class StaticLOD : MonoBehaviour
{
    public Mesh[] lods = new Mesh[0];
}
