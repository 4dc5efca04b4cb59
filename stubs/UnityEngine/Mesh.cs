// Stand-in for Unity's UnityEngine Mesh and CombineInstance: Unity does not run here. The data
// arrays and CombineMeshes are real; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private Color32[] m_colors = new Color32[0];
        private int[] m_indices = new int[0];

        public MeshTopology topology { get; private set; }

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])m_colors.Clone(); } set { m_colors = value == null ? new Color32[0] : (Color32[])value.Clone(); } }
        public int[] triangles
        {
            get { return (int[])m_indices.Clone(); }
            set { SetIndices(value ?? new int[0], MeshTopology.Triangles, 0); }
        }
        public int vertexCount { get { return m_vertices.Length; } }

        /// <summary>
        /// keepVertexLayout is ignored; there is no vertex layout here to keep.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_colors = new Color32[0];
            m_indices = new int[0];
        }

        /// <summary>
        /// submesh is ignored: this mesh's one index list is replaced, where Unity keeps a separate
        /// list for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            foreach (int i in indices)
                if (i < 0 || i >= m_vertices.Length)
                    throw new ArgumentException("Mesh index " + i + " is out of bounds of " + m_vertices.Length + " vertices");
            m_indices = (int[])indices.Clone();
            this.topology = topology;
        }

        /// <summary>Appends every instance's mesh into this one (one submesh), offsetting indices
        /// and applying each instance's transform when useMatrices is set.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // mergeSubMeshes and each instance's subMeshIndex are ignored, so the result is always
            // one submesh; Unity, with mergeSubMeshes false, gives one submesh per instance.
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>();
            var cols = new List<Color32>(); var idx = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                int offset = verts.Count;
                foreach (var v in c.mesh.m_vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
                foreach (var n in c.mesh.m_normals) norms.Add(useMatrices ? c.transform.MultiplyVector(n).normalized : n);
                uvs.AddRange(c.mesh.m_uv);
                cols.AddRange(c.mesh.m_colors);
                foreach (var i in c.mesh.m_indices) idx.Add(i + offset);
            }
            m_vertices = verts.ToArray();
            m_normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            m_uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
            m_colors = cols.Count == verts.Count ? cols.ToArray() : new Color32[0];
            m_indices = idx.ToArray();
            topology = MeshTopology.Triangles;
        }
    }
}
