/*
 * Builds box meshes: each AddFace call, whatever face it names, emits five sides of a dx by dy by
 * dz box, the top and four walls with no bottom. Positions are relative to the centre set by Begin
 * and are not scaled. The lists are reused across Begin calls; UpdateMesh writes them into a Unity
 * Mesh, while CreateMeshData copies everything except the UVs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelEngine.Renderers
{
    public class BlockRenderBuffer : IRenderBuffer
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Color32> colors = new List<Color32>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs;
        bool createUvs;

        int faceCount;
        Vector3 center;

        public Vector3 Center { get { return center; } }
        /// <summary>
        /// The UV list exists only when createUvs is true, and every other UV access checks that
        /// flag first.
        /// </summary>
        public BlockRenderBuffer(bool createUvs = false)
        {
            if (createUvs) uvs = new List<Vector2>();
            this.createUvs = createUvs;
        }

        public void Begin(Vector3 center)
        {
            this.center = center;
            vertices.Clear();
            triangles.Clear();
            colors.Clear();
            normals.Clear();
            if (createUvs) uvs.Clear();
            faceCount = 0;
        }

        public void UpdateMesh(Mesh mesh)
        {
            // The mesh is cleared only when it already holds vertices. Vertices are assigned
            // before triangles because Unity checks triangle indices against the current vertex
            // count.
            if(mesh.vertexCount > 0) mesh.Clear();
            mesh.vertices = vertices.ToArray(); // Why? why does Unity work like this.
            mesh.triangles = triangles.ToArray();
            mesh.colors32 = colors.ToArray();
            mesh.normals = normals.ToArray();
            if (createUvs) mesh.uv = uvs.ToArray();
        }

        public MeshData[] CreateMeshData()
        {
            return new MeshData[]
            {
                new MeshData
                {
                    vertices = vertices.ToArray(),
                    triangles = triangles.ToArray(),
                    colors32 = colors.ToArray(),
                    normals = normals.ToArray(),
                }
            };
        }

        /// <summary>
        /// Each call adds 20 vertices, 20 normals, 30 indices and 20 colours, plus 20 UVs when
        /// enabled, and advances faceCount by 5. Example: the first call uses vertex indices 0..19
        /// and the second starts at 20.
        /// </summary>
        public void AddFace(ref Vector3 pos, BlockFace face, ref Color32 color, float dx = 1, float dy = 1, float dz = 1)
        {
            float x = pos.x - center.x;
            float y = pos.y - center.y;
            float z = pos.z - center.z;

            // top
            vertices.Add(new Vector3(x, y + dy, z + dz));
            vertices.Add(new Vector3(x + dx, y + dy, z + dz));
            vertices.Add(new Vector3(x + dx, y + dy, z));
            vertices.Add(new Vector3(x, y + dy, z));

            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);
            normals.Add(Vector3.up);

            // north
            vertices.Add(new Vector3(x + dx, y, z + dz));
            vertices.Add(new Vector3(x + dx, y + dy, z + dz));
            vertices.Add(new Vector3(x, y + dy, z + dz));
            vertices.Add(new Vector3(x, y, z + dz));

            normals.Add(Vector3.forward);
            normals.Add(Vector3.forward);
            normals.Add(Vector3.forward);
            normals.Add(Vector3.forward);

            // west
            vertices.Add(new Vector3(x + dx, y, z));
            vertices.Add(new Vector3(x + dx, y + dy, z));
            vertices.Add(new Vector3(x + dx, y + dy, z + dz));
            vertices.Add(new Vector3(x + dx, y, z + dz));

            normals.Add(Vector3.right);
            normals.Add(Vector3.right);
            normals.Add(Vector3.right);
            normals.Add(Vector3.right);

            // south
            vertices.Add(new Vector3(x, y, z));
            vertices.Add(new Vector3(x, y + dy, z));
            vertices.Add(new Vector3(x + dx, y + dy, z));
            vertices.Add(new Vector3(x + dx, y, z));

            normals.Add(Vector3.back);
            normals.Add(Vector3.back);
            normals.Add(Vector3.back);
            normals.Add(Vector3.back);

            // east
            vertices.Add(new Vector3(x, y, z + dz));
            vertices.Add(new Vector3(x, y + dy, z + dz));
            vertices.Add(new Vector3(x, y + dy, z));
            vertices.Add(new Vector3(x, y, z));

            normals.Add(Vector3.left);
            normals.Add(Vector3.left);
            normals.Add(Vector3.left);
            normals.Add(Vector3.left);

            // The sides were added one after another above, so side i of this call starts at
            // faceCount * 4. Each side gets the same colour and the two triangles (0,1,2) and
            // (0,2,3).
            for (int i = 0; i < 5; ++i)
            {
                triangles.Add(faceCount * 4);
                triangles.Add(faceCount * 4 + 1);
                triangles.Add(faceCount * 4 + 2);

                triangles.Add(faceCount * 4);
                triangles.Add(faceCount * 4 + 2);
                triangles.Add(faceCount * 4 + 3);

                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);

                if (createUvs)
                {
                    // Every side maps the whole 0..1 UV square, whatever the box size.
                    uvs.Add(new Vector2(1, 0));
                    uvs.Add(new Vector2(1, 1));
                    uvs.Add(new Vector2(0, 1));
                    uvs.Add(new Vector2(0, 0));
                }
   
                ++faceCount;
            }
        }
    }
}
