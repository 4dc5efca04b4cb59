/*
 * Turns each surface face into one flat quad instead of a box side. AddFace places four vertices
 * from the face position along the up, right and diagonal directions prepared by SetTransform, and
 * SetScale sets the sizes. Begin clears the lists and sets the centre, and UpdateMesh or
 * CreateMeshData then pass on the collected geometry.
 */
using UnityEngine;

namespace VoxelEngine.Renderers
{
    public class BillboardRenderBuffer : IRenderBuffer
    {
        FastList<Vector3> vertices = new FastList<Vector3>();
        FastList<int> triangles = new FastList<int>();
        FastList<Color32> colors = new FastList<Color32>();
        FastList<Vector3> normals = new FastList<Vector3>();
        
        int faceCount;
        Vector3 center;
        public bool renderBottom;
        public byte flag;

        Quaternion rotation;
        Vector3 back, right, up, diagonal;
        float scale = 1.0f;
        /// <summary>
        /// The quad edge is 1.8 times the position scale, and SetScale keeps the two in step.
        /// </summary>
        float quadScale = 1.8f;

        public Vector3 Center { get { return center; } }
        public void SetScale(float scale)
        {
            this.scale = scale;
            this.quadScale = scale * 1.8f;
        }
        /// <summary>
        /// Must run before AddFace, because the direction fields start as zero vectors and would
        /// collapse every quad to a point. back is not rotated, so normals stay world -Z whatever
        /// the orientation.
        /// </summary>
        public void SetTransform(Vector3 forward, Vector3 up)
        {
            rotation = Quaternion.LookRotation(forward, up);
            back = Vector3.back;
            this.up = rotation * Vector3.up;
            diagonal = rotation * new Vector3(1, 1, 0);
            right = rotation * Vector3.right;
        }

        public void Begin(Vector3 center)
        {
            this.center = center;
            vertices.Clear();
            triangles.Clear();
            colors.Clear();
            normals.Clear();

            faceCount = 0;
        }

        public void UpdateMesh(Mesh mesh)
        {
            if (mesh.vertexCount > 0) mesh.Clear(true);
            mesh.vertices = vertices.ToArray(); // Why? why does Unity work like this.
            mesh.triangles = triangles.ToArray();
            mesh.colors32 = colors.ToArray();
            mesh.normals = normals.ToArray();
        }

        public MeshData[] CreateMeshData()
        {
            return new MeshData[] { new MeshData{
                vertices = vertices.ToArrayCopy(),
                triangles = triangles.ToArrayCopy(),
                colors32 = colors.ToArrayCopy(),
                normals = normals.ToArrayCopy(),
            }};
        }

        public void AddFace(ref Vector3 pos, BlockFace face, ref Color32 color, float idx = 1, float idy = 1, float idz = 1)
        {
            float x = pos.x - center.x;
            float y = pos.y - center.y;
            float z = pos.z - center.z;
            x *= scale;
            y *= scale;
            z *= scale;
            // Each axis of a direction is multiplied by the matching face size. Example: with
            // identity rotation, scale 1, sizes 1 and a position (2,3,4) from the centre, the
            // vertices are (2,3,4), (2,4.8,4), (3.8,4.8,4) and (3.8,3,4). The face argument is not
            // read.
            float dx = idx*quadScale;
            float dy = idy*quadScale;
            float dz = idz*quadScale;
            
            vertices.Add(new Vector3(x, y, z));
            vertices.Add(new Vector3(x + up.x * dx, y + up.y * dy, z + up.z * dz));
            vertices.Add(new Vector3(x + diagonal.x * dx, y + diagonal.y * dy, z + diagonal.z * dz));
            vertices.Add(new Vector3(x + right.x * dx, y + right.y * dy, z + right.z * dz));

            normals.Add(back);
            normals.Add(back);
            normals.Add(back);
            normals.Add(back);

            // Two triangles, (0,1,2) and (0,2,3), cover this face's four vertices, offset by
            // faceCount * 4.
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

            
            ++faceCount;
        }
    }
}
