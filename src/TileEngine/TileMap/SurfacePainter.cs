/*
 * Keeps a tile's paint as a sparse map from packed voxel coordinates to colour, apart from the
 * voxel data. AddDelayed queues modifications under a lock, and ApplyDelayed applies them under
 * that same lock. AddModification paints or erases stored entries inside the shape. ApplyTo
 * flushes the queue, then writes each stored colour into the given voxel data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoxelEngine;
using UnityEngine;

namespace TileEngine.TileMap
{
	public class SurfacePainter
	{
		Tile tile;
		Dictionary<int, int> storage = new Dictionary<int, int>();
		List<VoxelModification> delayed = new List<VoxelModification>();
		object sync = new object();
		public SurfacePainter(Tile tile)
		{
			this.tile = tile;
		}

		public void AddDelayed(VoxelModification modification)
		{
			lock (sync)
				delayed.Add(modification);
		}

		public void ApplyDelayed()
		{
			lock (sync)
			{
				foreach (VoxelModification modification in delayed)
					AddModification(modification);
				delayed.Clear();
			}
		}

		public void AddModification(VoxelModification modification)
		{
			// Only voxels inside both the shape's box and the tile's data bounds are visited;
			// types other than Remove and Paint change nothing.
			IntRect intersected = tile.WorldToVoxelBounds(ref modification.bounds);
			intersected.Clip(tile.resource.voxelData.bounds);

			if(modification.type == VoxelModificationType.Remove)
				RemoveAll(intersected, modification);
			else if(modification.type == VoxelModificationType.Paint)
				PaintAll(intersected, modification);
		}

		public void ApplyTo(VoxelData data)
		{
			ApplyDelayed();
			foreach (KeyValuePair<int,int> pair in storage)
			{
				int key = pair.Key;
				// Unpacks the GetKey value: z from bit 20, y from bits 10 to 19, x from bits 0
				// to 9.
				int z = key >> 20;
				int y = (key >> 10) % 1024;
				int x = key % 1024;
				data.SetData(x, y, z, pair.Value);
			}
		}

		public int GetColor(int x, int y, int z)
		{
			int color;
			if (storage.TryGetValue(GetKey(x, y, z), out color))
				return color;
			// 0 means no paint is stored for that voxel.
			return 0;
		}

		int GetKey(int x, int y, int z)
		{
			// Each coordinate gets 10 bits, so x and y must stay within 0..1023 to unpack
			// correctly; (3, 5, 7) gives 3 + 5120 + 7340032 = 7345155.
			return x + (y << 10) + (z << 20);
		}

		void PaintAll(IntRect bounds, VoxelModification modification)
		{
			VoxelData data = tile.resource.voxelData;
			Vector3 pt;
			int hash;
			bounds.ForEach((x, y, z) =>
			{
				hash = GetKey(x, y, z);
				pt = tile.VoxelToWorld(x, y, z);
				// Only solid voxels inside the shape are painted. The base colour handed to the
				// shape comes from the voxel data, not from an earlier stored colour.
				if (modification.HitTest(ref pt) && data.GetData(x, y, z) != 0)
					storage[hash] = modification.GetColor(ref pt, data.GetData(x, y, z));
			});
		}

		void RemoveAll(IntRect bounds, VoxelModification modification)
		{
			Vector3 pt = new Vector3();
			// Walks whichever set is smaller, the region's voxels or the stored entries; a 4 by 4
			// by 4 region (64 voxels) against 100 stored colours walks the region.
			if(bounds.Dx * bounds.Dy * bounds.Dz < storage.Count)
				bounds.ForEach((x, y, z) =>
				{
					int hash = GetKey(x, y, z);
					pt = tile.VoxelToWorld(x, y, z);
					if (modification.HitTest(ref pt))
						storage.Remove(hash);
				});
			else
			{ 
				// The keys are copied first so that entries can be removed during the loop.
				int[] keys = storage.Keys.ToArray();
				foreach(int key in keys)
				{
					int z = key >> 20;
					int y = (key >> 10) % 1024;
					int x = key % 1024;
					pt = tile.VoxelToWorld(x, y, z);
					if (modification.HitTest(ref pt))
						storage.Remove(key);
				}
			}
		}

        internal void Dispose()
        {
            // Drops all stored paint and queued modifications.
            storage.Clear();
            delayed.Clear();
        }
	}
}
