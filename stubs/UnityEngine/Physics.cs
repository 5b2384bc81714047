// Stand-in for UnityEngine.Physics: gravity and the ignore tables are kept; no colliders are simulated, so queries find nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        private static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        private static readonly HashSet<(Collider, Collider)> ignoredColliders = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            return false;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // Layer numbers outside 0 to 31 are accepted here, whereas Unity rejects them with an
            // error.
            var key = layer1 < layer2 ? (layer1, layer2) : (layer2, layer1);
            if (ignore)
            {
                ignoredLayers.Add(key);
            }
            else
            {
                ignoredLayers.Remove(key);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayers.Contains(layer1 < layer2 ? (layer1, layer2) : (layer2, layer1));
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredColliders.Add((collider1, collider2));
                ignoredColliders.Add((collider2, collider1));
            }
            else
            {
                ignoredColliders.Remove((collider1, collider2));
                ignoredColliders.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredColliders.Contains((collider1, collider2));
        }
    }
}
