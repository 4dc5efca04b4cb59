using System;
using UnityEngine;
using VoxelEngine;

namespace TileEngine
{
    [Serializable]
    public class VoxelResource
    {
        /// <summary>
        ///     Primary bit that defines the indestructible voxels (strong surface)
        /// </summary>
        public const int IndestructibleMask = 1 << 25;

        /// <summary>
        ///     (Primary) bit that defines metalic voxels
        /// </summary>
        public const int MetalicMask = 1 << 26;

        /// <summary>
        ///     Bit 1 of 3 defining the third emission color.
        /// </summary>
        public const int EmissionBit1 = 1 << 27;

        /// <summary>
        ///     Bit 2 of 3 defining the third emission color.
        /// </summary>
        public const int EmissionBit2 = 1 << 28;

        /// <summary>
        ///     Bit 3 of 3 defining the third emission color.
        /// </summary>
        public const int EmissionBit3 = 1 << 29;

        /// <summary>
        ///     Bits defining the third emission color.
        /// </summary>
        public const int EmissionMask = EmissionBit1 | EmissionBit2 | EmissionBit3;

        /// <summary>
        ///     Unique name of the part.
        /// </summary>
        public string name;

        /// <summary>
        ///     Asset to read voxel data from.
        /// </summary>
        public VoxelAsset asset;

        /// <summary>
        ///     Default / parent tile's facing
        /// </summary>
        public TileFacing facing;


        /// <summary>
        ///     Whether the voxel data has changed and needs updating in the GPU.
        /// </summary>
        public bool dirty;

        /// <summary>
        ///     When non zero, generates voxeldata in a rotated way. Is a clockwise 90 degrees multiplier.
        ///     1 =&gt; 90, 2 =&gt; 180, 3 =&gt; 270
        /// </summary>
        [NonSerialized, HideInInspector] public int rotation;

        [NonSerialized, HideInInspector] public TilePart blocks;

        [NonSerialized, HideInInspector] public TilePart hides;


        /// <summary>
        ///     Mesh built from the voxel data.
        /// </summary>
        [NonSerialized, HideInInspector] public Mesh mesh;


        /// <summary>
        ///     Offset to center the tile. Given in asset coordinates and still requiring scaling applied.
        /// </summary>
        [NonSerialized, HideInInspector] public Vector3 centerOffset;

        [NonSerialized, HideInInspector] public VoxelData voxelData;

        [NonSerialized, HideInInspector] public bool updating;
        [NonSerialized, HideInInspector] public MeshData[] meshData;

        /// <summary>
        ///     Scaling to apply to tiles associated to this tile part. Default is 1.0.
        /// </summary>
        public float scale = 1.0f;

        /// <summary>
        /// Copies the settings only. Voxel data, the mesh and meshData are left null for the caller
        /// to fill in.
        /// </summary>
        public VoxelResource CloneBase()
        {
            return new VoxelResource
            {
                name = this.name,
                asset = this.asset,
                blocks = blocks,
                hides = hides,
                facing = facing,
                scale = scale,
                centerOffset = centerOffset,
                rotation = rotation
            };
        }

        internal void Destroy()
        {
            // Everything is released only if a mesh was built; without one, the asset and meshData
            // stay in place.
            if (mesh != null)
            {
                asset = null;
                meshData = null;
                mesh.Clear(false);
                UnityEngine.Object.Destroy(mesh);
                mesh = null;
            }
        }
    }
}
