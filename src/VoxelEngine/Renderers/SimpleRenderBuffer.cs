/*
 * Gathers one quad per voxel face between Begin and UpdateMesh or CreateMeshData. AddFace measures
 * the face position from Center, applies scale and then the unscaled offset, and emits four
 * vertices with normals, six indices, colours and optional UVs; bottom faces are skipped unless
 * renderBottom is set. Colour alpha is rewritten on the way in, either to 0 or 1 or, when flag is
 * 1, to a height code measured from bottomY. Begin must run first for each mesh, since it resets
 * the lists, the counter and the centre.
 */
using UnityEngine;

namespace VoxelEngine.Renderers
{
    public class SimpleRenderBuffer : IRenderBuffer
    {
        FastList<Vector3> vertices = new FastList<Vector3>();
        FastList<int> triangles = new FastList<int>();
        FastList<Color32> colors = new FastList<Color32>();
        FastList<Vector3> normals = new FastList<Vector3>();
        FastList<Vector2> uvs;
        bool createUvs;
        
        int faceCount;
        Vector3 center;
        /// <summary>
        /// Added after scaling, in mesh units; set through SetOffset.
        /// </summary>
        Vector3 offset;
        public bool renderBottom;
        /// <summary>
        /// Chooses the alpha coding in AddFace: 1 means the height gradient, and any other value
        /// means plain 0 or 1 alpha.
        /// </summary>
        public byte flag;
        public float bottomY;

        public int FaceCount { get { return faceCount; } }
        public Vector3 Center { get { return center; } }
        float scale = 1.0f;
        /// <summary>
        /// The UV list is created only when createUvs is true, and every use of it checks that
        /// flag.
        /// </summary>
        public SimpleRenderBuffer(bool createUvs = false, bool renderBottom = false)
        {
            if (createUvs) uvs = new FastList<Vector2>();
            this.renderBottom = renderBottom;
            this.createUvs = createUvs;
        }
        public void SetScale(float scale)
        {
            this.scale = scale;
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
            // Clear(true) keeps the vertex layout. Vertices are assigned first because Unity
            // checks triangle indices against the vertex count.
            if (mesh.vertexCount > 0) mesh.Clear(true);
            mesh.vertices = vertices.ToArray(); // Why? why does Unity work like this.
            mesh.triangles = triangles.ToArray();
            mesh.colors32 = colors.ToArray();
            mesh.normals = normals.ToArray();
            if (createUvs) mesh.uv = uvs.ToArray();
        }

        /// <summary>
        /// Returns one MeshData without UVs, even when createUvs is set.
        /// </summary>
        public MeshData[] CreateMeshData()
        {
            return new MeshData[] { new MeshData{
                vertices = vertices.ToArrayCopy(),
                triangles = triangles.ToArrayCopy(),
                colors32 = colors.ToArrayCopy(),
                normals = normals.ToArrayCopy(),
            }};
        }

        internal void SetOffset(Vector3 offset)
        {
            this.offset = offset;
        }

        public virtual void AddFace(ref Vector3 pos, BlockFace face, ref Color32 color, float idx = 1, float idy = 1, float idz = 1)
        {
            // Returns before anything is added, so a skipped bottom face leaves faceCount and
            // every list unchanged.
            if (!renderBottom && face == BlockFace.Bottom) return;

            float x = pos.x - center.x;
            float y = pos.y - center.y;
            float z = pos.z - center.z;
            x *= scale;
            y *= scale;
            z *= scale;
            // Face sizes are scaled, but the UV sizes set below use the raw voxel counts.
            float dx = idx*scale;
            float dy = idy*scale;
            float dz = idz*scale;
            var uvwidth = 1.0f;
            var uvheight = 1.0f;
            // The offset is applied after scaling, so a scale of 0.5 does not halve it.
            x += offset.x;
            y += offset.y;
            z += offset.z;

            switch (face)
            {
                case BlockFace.Top:
                    vertices.Add(new Vector3(x, y + dy, z + dz));
                    vertices.Add(new Vector3(x + dx, y + dy, z + dz));
                    vertices.Add(new Vector3(x + dx, y + dy, z));
                    vertices.Add(new Vector3(x, y + dy, z));

                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    // UVs span 0..size in voxels along the face's two axes. Example: a North face
                    // with idx 3 and idy 2 gets UVs (3,0), (3,2), (0,2) and (0,0).
                    uvwidth = idz;
                    uvheight = idx;
                    break;
                case BlockFace.North:
                    vertices.Add(new Vector3(x + dx, y, z + dz));
                    vertices.Add(new Vector3(x + dx, y + dy, z + dz));
                    vertices.Add(new Vector3(x, y + dy, z + dz));
                    vertices.Add(new Vector3(x, y, z + dz));

                    normals.Add(Vector3.forward);
                    normals.Add(Vector3.forward);
                    normals.Add(Vector3.forward);
                    normals.Add(Vector3.forward);

                    uvwidth = idx;
                    uvheight = idy;
                    break;
                case BlockFace.West:
                    vertices.Add(new Vector3(x + dx, y, z));
                    vertices.Add(new Vector3(x + dx, y + dy, z));
                    vertices.Add(new Vector3(x + dx, y + dy, z + dz));
                    vertices.Add(new Vector3(x + dx, y, z + dz));

                    normals.Add(Vector3.right);
                    normals.Add(Vector3.right);
                    normals.Add(Vector3.right);
                    normals.Add(Vector3.right);

                    uvwidth = idz;
                    uvheight = idy;
                    break;
                case BlockFace.South:
                    vertices.Add(new Vector3(x, y, z));
                    vertices.Add(new Vector3(x, y + dy, z));
                    vertices.Add(new Vector3(x + dx, y + dy, z));
                    vertices.Add(new Vector3(x + dx, y, z));

                    normals.Add(Vector3.back);
                    normals.Add(Vector3.back);
                    normals.Add(Vector3.back);
                    normals.Add(Vector3.back);

                    uvwidth = idx;
                    uvheight = idy;
                    break;
                case BlockFace.East:
                    vertices.Add(new Vector3(x, y, z + dz));
                    vertices.Add(new Vector3(x, y + dy, z + dz));
                    vertices.Add(new Vector3(x, y + dy, z));
                    vertices.Add(new Vector3(x, y, z));

                    normals.Add(Vector3.left);
                    normals.Add(Vector3.left);
                    normals.Add(Vector3.left);
                    normals.Add(Vector3.left);

                    uvwidth = idz;
                    uvheight = idy;
                    break;
                case BlockFace.Bottom:
                    vertices.Add(new Vector3(x, y, z));
                    vertices.Add(new Vector3(x + dx, y, z));
                    vertices.Add(new Vector3(x + dx, y, z + dz));
                    vertices.Add(new Vector3(x, y, z + dz));

                    normals.Add(Vector3.down);
                    normals.Add(Vector3.down);
                    normals.Add(Vector3.down);
                    normals.Add(Vector3.down);
                    uvwidth = idz;
                    uvheight = idx;
                    break;
            }

            // The indices refer to the four vertices just added at faceCount * 4, and the winding
            // (0,1,2), (0,2,3) matches every case above.
            triangles.Add(faceCount * 4);
            triangles.Add(faceCount * 4 + 1);
            triangles.Add(faceCount * 4 + 2);

            triangles.Add(faceCount * 4);
            triangles.Add(faceCount * 4 + 2);
            triangles.Add(faceCount * 4 + 3);

            if (createUvs)
            {
                uvs.Add(new Vector2(uvwidth, 0));
                uvs.Add(new Vector2(uvwidth, uvheight));
                uvs.Add(new Vector2(0, uvheight));
                uvs.Add(new Vector2(0, 0));
            }
            if (flag == 1)
            {
                // Height code: s runs from 0 to 1 over the 20 units above bottomY, giving even
                // values from 2 to 242. Example: 10 units up gives s = 0.5 and 1 + 60 = 61, so a =
                // 122; the low bit is then set when the incoming alpha is at least 8, giving 123.
                var s = Mathf.Clamp((pos.y - bottomY) / 20.0f, 0, 1);
                
                var a = (byte)((int)(1 + s * (255 - 135)) * 2);
                
                if (color.a >= 8) a |= 0x1;
                // color is passed by ref, so this and the later alpha writes also change the
                // caller's variable.
                color.a = a;
                switch (face)
                {
                    case BlockFace.Bottom:
                    case BlockFace.Top:
                        colors.Add(color);
                        colors.Add(color);
                        colors.Add(color);
                        colors.Add(color);
                        break;
                    default:
                        // On side faces, the two upper vertices are coloured on the same scale using
                        // the height of the face's top, pos.y + idy, so alpha blends up the face.
                        // Their low bit is not set.
                        colors.Add(color);

                        s = Mathf.Clamp((pos.y - bottomY + idy) / 20.0f, 0, 1);
                        color.a = (byte)((int)(1 + s * (255 - 135)) * 2);
                        colors.Add(color);
                        colors.Add(color);
                        // Restores the base alpha for the fourth vertex, which, like the first,
                        // sits at the bottom of every side face.
                        color.a = a;
                        colors.Add(color);
                        break;
                }
            }
            else
            {
                // Without the flag, alpha becomes 1 for any visible colour and stays 0 for a fully
                // transparent one.
                if (color.a > 0) color.a = 1;
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
            }
            ++faceCount;
        }
    }
}
