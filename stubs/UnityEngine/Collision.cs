// Stand-in for UnityEngine.Collision: what OnCollisionEnter receives; made by the caller, since nothing collides here.
namespace UnityEngine
{
    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }

        public Rigidbody rigidbody
        {
            get { return collider.GetComponentInParent<Rigidbody>(); }
        }

        public Transform transform
        {
            get { return rigidbody != null ? rigidbody.transform : collider.transform; }
        }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }
}
