/*
 * Each time the object is enabled it gets an impulse of force toward the player's head with
 * gravity off. Gravity comes back on at its first collision.
 */
using UnityEngine;

public class LaunchAtPlayer : MonoBehaviour {

    public float force;

    Rigidbody rb;

    void OnEnable()
    {
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        if (rb != null && BiPed.Instance != null)
        {
            rb.useGravity = false;
            rb.AddForce((BiPed.Instance.headCenter - transform.position).normalized * force, ForceMode.Impulse);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        if (rb != null)
        {
            rb.useGravity = true;
        }
    }
}
