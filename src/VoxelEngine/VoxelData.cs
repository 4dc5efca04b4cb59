/*
 * Abstract 3D grid of integer voxels with a fixed size, where the base class treats 0 as empty.
 * Subclasses supply storage through GetData, SetData, GetHeight and Clear. The base class builds
 * copying and bounds measurement on those four calls. UpdateBounds shrinks bounds to the occupied
 * cells and destructableBounds to the occupied cells without the indestructible bit.
 */
using UnityEngine;
using TileEngine;

namespace VoxelEngine
{
    public abstract class VoxelData
    {
        protected int dx, dy, dz;
        public IntRect bounds;

        public IntRect destructableBounds;

        public VoxelData(int dx, int dy, int dz)
        {
            this.dx = dx; this.dy = dy; this.dz = dz;
        }

        public int Dx
        {
            get { return dx; }
        }
        public int Dy
        {
            get { return dy; }
        }
        public int Dz
        {
            get { return dz; }
        }


        public abstract void Clear();
        public abstract int GetData(int x, int y, int z);
        public abstract void SetData(int x, int y, int z, int value);
        public abstract int GetHeight(int x, int z);

        public virtual void CopyTo(VoxelData data)
        {
            int x, y, z;

            // Copies only the overlap of both sizes: a 10×20×10 source into an 8×30×12 target
            // copies 8×20×10 cells and leaves the rest of the target as it was.
            int dx = Mathf.Min(data.dx, this.dx);
            int dy = Mathf.Min(data.dy, this.dy);
            int dz = Mathf.Min(data.dz, this.dz);

            for (y = 0; y < dy; y++)
                for (z = 0; z < dz; z++)
                    for (x = 0; x < dx; x++)
                    {
                        data.SetData(x, y, z, GetData(x, y, z));
                    }
        }

        public virtual void CopyTo(VoxelData data, IntRect sourceRect, IntRect targetRect)
        {
            // Each target cell takes the source cell at the same relative place, so a target rect
            // twice the source's size doubles every voxel.
            targetRect.ForEach((x, y, z) =>
            {
                // When the target is smaller, the integer division skips cells: with sourceRect.Dx
                // 8 and targetRect.Dx 4, target offsets 0 to 3 read source offsets 0, 2, 4 and 6.
                data.SetData(x, y, z, this.GetData(sourceRect.x1 + (x - targetRect.x1) * sourceRect.Dx / targetRect.Dx,
                    sourceRect.y1 + (y - targetRect.y1) * sourceRect.Dy / targetRect.Dy, sourceRect.z1 + (z - targetRect.z1) * sourceRect.Dz / targetRect.Dz));
            });
        }

        public virtual void UpdateBounds(bool recalculate)
        {

            // The scan covers the full grid only when asked, or when no bounds exist yet.
            // Otherwise only the previous bounds are scanned, so solid cells outside them are not
            // found.
            if (bounds == null || recalculate)
                bounds = new IntRect(0, 0, 0, Dx - 1, Dy - 1, Dz - 1);

            if (destructableBounds == null)
                destructableBounds = bounds.Clone();
            var result = new IntRect(-1);
            var destructableResult = new IntRect(-1);
            bounds.ForEach((x, y, z) =>
            {
                int d = GetData(x, y, z);
                if (d == 0) return;
                // A minimum of -1 means no solid cell has been seen yet, so the first solid cell
                // sets it.
                if (result.x1 == -1 || x < result.x1) result.x1 = x;
                if (x > result.x2) result.x2 = x;

                if (result.y1 == -1 || y < result.y1) result.y1 = y;
                if (y > result.y2) result.y2 = y;

                if (result.z1 == -1 || z < result.z1) result.z1 = z;
                if (z > result.z2) result.z2 = z;



                // Cells with the indestructible bit widen only bounds, not destructableBounds.
                if ((d & VoxelResource.IndestructibleMask) == 0)
                {
                    if (destructableResult.x1 == -1 || x < destructableResult.x1) destructableResult.x1 = x;
                    if (x > destructableResult.x2) destructableResult.x2 = x;

                    if (destructableResult.y1 == -1 || y < destructableResult.y1) destructableResult.y1 = y;
                    if (y > destructableResult.y2) destructableResult.y2 = y;

                    if (destructableResult.z1 == -1 || z < destructableResult.z1) destructableResult.z1 = z;
                    if (z > destructableResult.z2) destructableResult.z2 = z;
                }
            });
            result.y2 = Mathf.Min(Dy - 1, result.y2 + 1);//+1 for fixing Artifacts when testing is there is voxel above
            destructableResult.y2 = Mathf.Min(Dy - 1, destructableResult.y2 + 1);
            // Both boxes are replaced together, so callers always see a matching pair from one
            // scan.
            bounds = result; destructableBounds = destructableResult;
        }


    }
}
