using UnityEngine;

/// <summary>
/// Marks a particle effect that runs on unscaled time.
/// </summary>
public class ParticleTimeUnscaled : MonoBehaviour
{
}
