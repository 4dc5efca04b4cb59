using UnityEngine;

namespace VoxelEngine.TileEngine.TileMap
{
    /// <summary>
    /// Segment from x1, y1, z1 (start) to x2, y2, z2 (end).
    /// </summary>
    public struct PositionVector
    {
        public float x1, y1, z1, x2, y2, z2;

        public Vector3 Start { get { return new Vector3(x1, y1, z1); } }

        /// <summary>
        /// End minus start; not normalised.
        /// </summary>
        public Vector3 Direction { get { return new Vector3(x2 - x1, y2 - y1, z2 - z1); } }

        /// <summary>
        /// Length of end minus start.
        /// </summary>
        public float Magnitude()
        {
            float dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
