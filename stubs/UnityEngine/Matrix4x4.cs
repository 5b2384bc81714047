// Stand-in for UnityEngine.Matrix4x4: a real 4x4 transform matrix (fields mRowColumn, stored column by column).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Only these members exist here; Unity's struct also has others, such as transpose, zero,
    /// GetColumn, SetColumn and the == operator.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get { return MemoryMarshal.CreateSpan(ref m00, 16)[row + column * 4]; }
            set { MemoryMarshal.CreateSpan(ref m00, 16)[row + column * 4] = value; }
        }

        public static Matrix4x4 identity { get { return Scale(Vector3.one); } }

        public static Matrix4x4 Scale(Vector3 s)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = s.x;
            m.m11 = s.y;
            m.m22 = s.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * Vector3.right * s.x, c1 = q * Vector3.up * s.y, c2 = q * Vector3.forward * s.z;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = c0.x; m.m10 = c0.y; m.m20 = c0.z;
            m.m01 = c1.x; m.m11 = c1.y; m.m21 = c1.z;
            m.m02 = c2.x; m.m12 = c2.y; m.m22 = c2.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 m = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return m;
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector3 v = MultiplyPoint3x4(p);
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            // A zero w leaves the point undivided here; Unity divides regardless, so such a point
            // comes out infinite or NaN.
            return w != 0f ? v / w : v;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) { return MultiplyVector(p) + new Vector3(m03, m13, m23); }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public float determinant
        {
            get
            {
                float[,] a = ToArray();
                float det = 1f;
                for (int c = 0; c < 4; c++)
                {
                    int p = Pivot(a, c);
                    if (a[p, c] == 0f)
                    {
                        return 0f;
                    }
                    if (p != c)
                    {
                        Swap(a, p, c);
                        det = -det;
                    }
                    det *= a[c, c];
                    for (int r = c + 1; r < 4; r++)
                    {
                        float f = a[r, c] / a[c, c];
                        for (int k = c; k < 4; k++)
                        {
                            a[r, k] -= f * a[c, k];
                        }
                    }
                }
                return det;
            }
        }

        public Matrix4x4 inverse
        {
            get
            {
                // Gauss-Jordan elimination; a singular matrix gives the zero matrix.
                float[,] a = ToArray();
                Matrix4x4 inv = identity;
                float[,] b = inv.ToArray();
                for (int c = 0; c < 4; c++)
                {
                    int p = Pivot(a, c);
                    if (a[p, c] == 0f)
                    {
                        return new Matrix4x4();
                    }
                    Swap(a, p, c);
                    Swap(b, p, c);
                    float d = a[c, c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[c, k] /= d;
                        b[c, k] /= d;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        float f = a[r, c];
                        if (r == c || f == 0f)
                        {
                            continue;
                        }
                        for (int k = 0; k < 4; k++)
                        {
                            a[r, k] -= f * a[c, k];
                            b[r, k] -= f * b[c, k];
                        }
                    }
                }
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        inv[r, c] = b[r, c];
                    }
                }
                return inv;
            }
        }

        float[,] ToArray()
        {
            float[,] a = new float[4, 4];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r, c] = this[r, c];
                }
            }
            return a;
        }

        static int Pivot(float[,] a, int c)
        {
            int p = c;
            for (int r = c + 1; r < 4; r++)
            {
                if (MathF.Abs(a[r, c]) > MathF.Abs(a[p, c]))
                {
                    p = r;
                }
            }
            return p;
        }

        static void Swap(float[,] a, int r1, int r2)
        {
            for (int k = 0; k < 4; k++)
            {
                (a[r1, k], a[r2, k]) = (a[r2, k], a[r1, k]);
            }
        }
    }
}
