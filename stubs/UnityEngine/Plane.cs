// Stand-in for UnityEngine.Plane: the plane Dot(normal, p) + distance = 0, with ray casts against it.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, float d)
        {
            normal = inNormal.normalized;
            distance = d;
        }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { this = new Plane(inNormal, inPoint); }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            if (MathF.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = -(Vector3.Dot(ray.origin, normal) + distance) / along;
            return enter > 0f;
        }
    }
}
