// Stand-in for UnityEngine.Rigidbody: keeps its pose (the transform's), velocities and settings; forces change velocity, and each fixed step a non-kinematic body moves by its velocities (no gravity, collisions or joints).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public bool detectCollisions { get; set; } = true;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // No gravity: without joints the bodies that only joints hold up (head, limbs) would fall forever.
        private void FixedUpdate()
        {
            if (isKinematic)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            float speed = angularVelocity.magnitude;
            if (speed > maxAngularVelocity)
            {
                angularVelocity *= maxAngularVelocity / speed;
                speed = maxAngularVelocity;
            }
            position += velocity * dt;
            if (speed > 0f)
            {
                rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * rotation;
            }
        }

        /// <summary>
        /// MovePosition and MoveRotation take effect at once, while Unity applies them during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { this.position = position; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                velocity += force * Scale(mode);
            }
        }

        /// <summary>
        /// Torque is scaled by mass just as a force is, with no inertia tensor as Unity uses, so
        /// the same torque gives other spin rates than in Unity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                angularVelocity += torque * Scale(mode);
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(rotation * force, mode); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(rotation * torque, mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - this.position, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var offset = position - explosionPosition;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce((offset + Vector3.up * upwardsModifier).normalized * (explosionForce * falloff), mode);
        }

        private float Scale(ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return Time.fixedDeltaTime;
                case ForceMode.Impulse: return 1f / mass;
                default: return 1f;
            }
        }
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }
}
