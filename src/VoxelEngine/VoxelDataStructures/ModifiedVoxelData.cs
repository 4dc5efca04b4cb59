/*
 * Read-only view of a tile's shared voxel data, with edits for this tile layered on top. Removals
 * apply on read: GetData hides any destructible base cell whose world position a removal shape
 * hits. Insertions and the SurfacePainter's queued changes are applied only when CopyTo flattens
 * the view into another VoxelData. AddModification records edits and sets needsRebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TileEngine;
using TileEngine.TileMap;
using VoxelEngine.Compression;
namespace VoxelEngine.VoxelDataStructures
{
    public class ModifiedVoxelData : VoxelData
    {
        internal VoxelData baseData;
        internal Tile tile;
        List<VoxelModification> removals;
        List<VoxelModification> insertions;
        HashSet<VoxelModification> insertionsSet;
        SurfacePainter surface;
        internal bool needsRebuild;
        public ModifiedVoxelData(Tile tile)
            : base(tile.sharedResource.voxelData.Dx, tile.sharedResource.voxelData.Dy, tile.sharedResource.voxelData.Dz)
        {
            this.tile = tile;
            baseData = tile.sharedResource.voxelData;
            bounds = baseData.bounds.Clone();
            destructableBounds = baseData.destructableBounds.Clone();
            removals = new List<VoxelModification>();
            insertions = new List<VoxelModification>();
            insertionsSet = new HashSet<VoxelModification>();
            surface = new SurfacePainter(tile);
        }

        public void AddModification(VoxelModification modification)
        {
            surface.AddDelayed(modification);
            // Every modification reaches the painter first, whatever its type.
            if (modification.type == VoxelModificationType.Add)
            {
                // A duplicate Add is dropped after it is already queued on the surface painter.
                if (!insertionsSet.Add(modification))
                    return;
                insertions.Add(modification);
                needsRebuild = true;
            }

            // Add was handled above; any type other than Add or Remove is only passed to the
            // painter.
            switch (modification.type)
            {
                case VoxelModificationType.Remove:
                    removals.Add(modification);
                    needsRebuild = true;
                    break;
            }
        }

        public override int GetData(int x, int y, int z)
        {
            int d = baseData.GetData(x, y, z);
            // Empty base cells return at once, so removals are never tested there.
            if (d == 0) return d;

            Vector3 v = new Vector3();
            // Indestructible cells ignore every removal.
            if ((d & VoxelResource.IndestructibleMask) == 0)
            {
                for (var i = 0; i < removals.Count; i++)
                {
                    tile.VoxelToWorld(x, y, z, ref v);
                    // One removal shape containing the cell's world point is enough to empty it.
                    if (removals[i].HitTest(ref v))
                        return 0;
                }
            }
            return d;
        }
        public override void CopyTo(VoxelData target)
        {
            // Only an ArrayVoxelData target is cleared and refilled from this view. Any other
            // target keeps its cells and receives just the insertions and the painter output.
            if (target is ArrayVoxelData)
            {
                var data = ((ArrayVoxelData)target).Data;
                Array.Clear(data, 0, data.Length);
                // Read through GetData, so cells hit by removals stay empty in the copy.
                baseData.bounds.ForEach((x, y, z) => { target.SetData(x, y, z, GetData(x, y, z)); });
            }
            // Target bounds start as this view's bounds and then grow by each inserted cell.
            target.bounds = bounds.Clone();
            target.destructableBounds = destructableBounds.Clone();

            Vector3 v = new Vector3();

            // Grows the scan region by one cell per side, clamped to the grid, so insertions just
            // outside the old bounds still add cells.
            var checkBounds = bounds.Clone();
            if (checkBounds.x1 > 0) checkBounds.x1--;
            if (checkBounds.x2 < dx - 1) checkBounds.x2++;

            if (checkBounds.y1 > 0) checkBounds.y1--;
            if (checkBounds.y2 < dy - 1) checkBounds.y2++;

            if (checkBounds.z1 > 0) checkBounds.z1--;
            if (checkBounds.z2 < dz - 1) checkBounds.z2++;

            // The newest insertion is applied first, so the oldest write lands last and wins where
            // shapes overlap.
            for (int i = insertions.Count - 1; i >= 0; i--)
            {
                VoxelModification m = insertions[i];
                // Each insertion is tested only inside its world bounds converted to voxel space
                // and clipped to the widened scan region.
                IntRect r = tile.WorldToVoxelBounds(ref m.bounds);
                r.Clip(checkBounds);
                r.ForEach((x, y, z) =>
                {

                    tile.VoxelToWorld(x, y, z, ref v);
                    if (m.HitTest(ref v))
                    {
                        target.bounds.Expand(x, y, z);
                        target.destructableBounds.Expand(x, y, z);
                        // A color of 0 means the painted colour plus flag bits 22, 24 and 26 is
                        // stored instead of an explicit value.
                        target.SetData(x, y, z, m.color == 0 ? (surface.GetColor(x, y, z) + (1 << 26) + (1 << 22) + (1 << 24)) : m.color);
                    }
                });
            }
            // The painter writes last, after every insertion.
            surface.ApplyTo(target);
        }

        public override int GetHeight(int x, int z)
        {
            return baseData.GetHeight(x, z);
        }

        public override void SetData(int x, int y, int z, int value)
        {
            // Edits enter only through AddModification.
            throw new NotSupportedException();
        }

        public override void Clear()
        {
            // Disposes the painter and drops all recorded edits; the shared base data is left as
            // it was.
            surface.Dispose();
            removals.Clear();
            insertionsSet.Clear();
            insertions.Clear();
        }
    }
}
