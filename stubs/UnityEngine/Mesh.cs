// Stand-in for UnityEngine.Mesh: keeps its arrays and bounds; CombineMeshes really joins meshes; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[][] subMeshes = { new int[0] };

        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            // Returns the stored array itself, so changes to it alter the mesh; Unity's getter
            // returns a copy.
            get { return _vertices; }
            set
            {
                _vertices = value;
                // Bounds are recomputed on each vertex assignment here, while the triangles setter
                // leaves them alone; Unity recomputes them when triangles are assigned.
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in subMeshes)
                {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set { subMeshes = new[] { value }; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Length; }
            set
            {
                var old = subMeshes;
                subMeshes = new int[value][];
                for (int i = 0; i < value; i++)
                {
                    subMeshes[i] = i < old.Length ? old[i] : new int[0];
                }
            }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<List<int>>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null)
                {
                    continue;
                }
                var mtx = useMatrices ? ci.transform : Matrix4x4.identity;
                int offset = verts.Count, n = m._vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(mtx.MultiplyPoint(m._vertices[i]));
                    norms.Add(i < m.normals.Length ? mtx.MultiplyVector(m.normals[i]).normalized : Vector3.zero);
                    uvs.Add(i < m.uv.Length ? m.uv[i] : Vector2.zero);
                    cols.Add(i < m.colors.Length ? m.colors[i] : Color.white);
                }
                if (!mergeSubMeshes || subs.Count == 0)
                {
                    subs.Add(new List<int>());
                }
                if (ci.subMeshIndex >= 0 && ci.subMeshIndex < m.subMeshes.Length)
                {
                    foreach (var t in m.subMeshes[ci.subMeshIndex])
                    {
                        subs[subs.Count - 1].Add(t + offset);
                    }
                }
            }
            vertices = verts.ToArray();
            normals = norms.ToArray();
            uv = uvs.ToArray();
            colors = cols.ToArray();
            subMeshes = subs.Count == 0 ? new[] { new int[0] } : subs.ConvertAll(s => s.ToArray()).ToArray();
        }

        /// <summary>
        /// Does nothing here; Unity uploads the data to the GPU and, when markNoLongerReadable is
        /// true, frees the CPU-side copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }
    }
}
