// Stand-in for UnityEngine.AnimationCurve: keys evaluated as cubic Hermite segments, clamped outside the key range.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// There are no wrap modes here, so past either end the end key's value always holds; Unity
        /// can loop or ping-pong there when those modes are set.
        /// </summary>
        public float Evaluate(float t)
        {
            Keyframe[] k = m_Keys;
            if (k == null || k.Length == 0)
            {
                return 0f;
            }
            if (t <= k[0].time)
            {
                return k[0].value;
            }
            int i = 1;
            while (i < k.Length && t >= k[i].time)
            {
                i++;
            }
            if (i == k.Length)
            {
                return k[k.Length - 1].value;
            }
            Keyframe a = k[i - 1], b = k[i];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float dt = b.time - a.time;
            float s = (t - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
