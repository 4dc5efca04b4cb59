/*
 * Base for shapes that edit voxels. Subclasses decide through HitTest which world positions the
 * shape covers, and the base supplies bounds, colour and a per-instance id used as the hash code.
 */
using UnityEngine;
using VoxelEngine;
using VoxelPhysics;

namespace TileEngine.TileMap
{
    public abstract class VoxelModification
    {
        public Bounds bounds;
        public int color;
        static int idcounter;
        public VoxelModificationType type;

        protected VoxelModification()
        {
            id = (++idcounter);
        }

        int id;
        public abstract bool HitTest(ref Vector3 pos);
        public override int GetHashCode()
        {
            return id;
        }

        public virtual bool Intersects(Bounds bounds)
        {
            return this.bounds.Intersects(bounds);
        }

        public virtual int GetColor(ref Vector3 position, int basecolor)
        {
            return color;
        }

        public virtual bool Contains(ref Bounds bounds)
        {
            return false;
        }

        /// <summary>
        /// MemberwiseClone copies id as well, so a clone has the same hash code as its source.
        /// </summary>
        public VoxelModification Clone()
        {
            return (VoxelModification)MemberwiseClone();
        }
    }
}
