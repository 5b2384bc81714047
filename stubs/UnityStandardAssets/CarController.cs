// Stand-in for the Standard Assets car controller (game's variant): drives the car's body along its heading (the body's velocity moves it).
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarController : MonoBehaviour
    {
        public float topSpeed = 20f;
        public float acceleration = 8f;
        public float brakeDeceleration = 12f;
        public float handbrakeDeceleration = 20f;
        public float maxSteerAngle = 25f;
        public float wheelBase = 2.6f;
        public Vector3 frontAxleOffset = new Vector3(0f, 0f, 1.3f);

        public Vector3 FrontAxisCenter
        {
            get { return transform.TransformPoint(frontAxleOffset); }
        }

        public void ResetCar()
        {
            var body = GetComponent<Rigidbody>();
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        // accel in 0..1 speeds up, a negative footbrake brakes (the two share one input), handbrake in 0..1.
        public void Move(float steering, float accel, float footbrake, float handbrake)
        {
            var body = GetComponent<Rigidbody>();
            float dt = Time.fixedDeltaTime;
            var forward = transform.forward;
            forward.y = 0f;
            forward.Normalize();

            float speed = Vector3.Dot(body.velocity, forward);
            speed = Mathf.Min(speed + Mathf.Clamp01(accel) * acceleration * dt, Mathf.Max(speed, topSpeed));
            float brake = -Mathf.Clamp(footbrake, -1f, 0f) * brakeDeceleration + Mathf.Clamp01(handbrake) * handbrakeDeceleration;
            speed = Mathf.MoveTowards(speed, 0f, brake * dt);

            float yaw = Mathf.Clamp(steering, -1f, 1f) * maxSteerAngle * speed / wheelBase * dt;
            transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up) * transform.rotation;
            forward = Quaternion.AngleAxis(yaw, Vector3.up) * forward;

            body.velocity = forward * speed;
            body.angularVelocity = Vector3.zero; // the wheels keep it flat on the road; steering turns it above
        }
    }
}
