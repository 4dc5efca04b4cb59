/*
 * Collects point particles rather than faces: each Add writes one vertex, colour, UV, normal and
 * index, and UpdateMesh builds a Points-topology mesh from them. AddFace is empty, so face output
 * from a surface extractor adds nothing here.
 */
using UnityEngine;

namespace VoxelEngine.Renderers
{
    public class ParticleRenderBuffer : IRenderBuffer
    {
        FastList<Vector3> vertices = new FastList<Vector3>();
        FastList<Vector2> uvs = new FastList<Vector2>();
        FastList<int> indices = new FastList<int>();
        FastList<Color32> colors = new FastList<Color32>();
        FastList<Vector3> normals = new FastList<Vector3>();
        
        int pointCount;
        Vector3 center;
        float scale = 1.0f;
        public bool renderBottom;

        public Vector3 Center { get { return center; } }
        public void SetScale(float scale)
        {
            this.scale = scale;
        }

        public void Begin(Vector3 center)
        {
            this.center = center;
            uvs.Clear();
            vertices.Clear();
            colors.Clear();
            indices.Clear();
            normals.Clear();

            pointCount = 0;
        }

        public void UpdateMesh(Mesh mesh)
        {
            if (mesh.vertexCount != 0) mesh.Clear(true);
            mesh.vertices = vertices.ToArray();
            mesh.colors32 = colors.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.normals = normals.ToArray();
            mesh.SetIndices(indices.ToArray(), MeshTopology.Points, 0);
        }

        /// <summary>
        /// Only vertices and colours are included; UVs, normals and indices are left out.
        /// </summary>
        public MeshData[] CreateMeshData()
        {
            return new MeshData[] { new MeshData{
                vertices = vertices.ToArrayCopy(),
                colors32 = colors.ToArrayCopy(),
            }};
        }

        public void AddFace(ref Vector3 pos, BlockFace face, ref Color32 color, float idx = 1, float idy = 1, float idz = 1)
        {
            
        }

        /// <summary>
        /// The position is stored as given, without subtracting Center or applying scale. The UV's
        /// x holds size * 1.3, so size 2 gives (2.6, 0), and the normal channel carries speed
        /// rather than a surface direction.
        /// </summary>
        public void Add(ref Vector3 pos, ref Color32 color, ref Vector3 speed, float size)
        {
            vertices.Add(pos);
            colors.Add(color);
            indices.Add(pointCount);
            uvs.Add(new Vector2(size * 1.3f, 0));
            normals.Add(speed);
            pointCount++;
        }
    }
}
