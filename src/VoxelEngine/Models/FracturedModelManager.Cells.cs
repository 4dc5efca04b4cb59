using System.Collections.Generic;
using UnityEngine;
using TileEngine;
using TileEngine.TileMap;
using VoxelEngine.FractureGenerators;

namespace VoxelEngine.Models
{
	public partial class FracturedModelManager
	{
		/// <summary>
		/// Breaks the fracture parts of each tile of the cell that the shape touches into debris and
		/// removes them from the tile. Pieces of the tile left unjoined to its ground fall as debris too.
		/// </summary>
		private void FractureCell(MapCell cell, VoxelModification shape, FractureSize size, bool changeShapeToFractures, List<GameObject> fracturedObjects)
		{
			cell.DoActionOnShape(shape, delegate(Tile tile, IntRect bounds)
			{
				bool fractured = false;
				foreach (VoxelAssetFracture part in GetFractureParts(tile))
				{
					IFractureGenerator generator = GetFractureGenerator(part.fracturer, size);
					IntRect whole = part.bounds.Clone();
					whole.Clip(voxelData.bounds);
					IntRect segment = whole.Clone();
					segment.Clip(bounds);
					if (generator == null || segment.Dx <= 0 || segment.Dy <= 0 || segment.Dz <= 0)
						continue;

					// Changed to fractures, whole cells of the part break off, so the whole part is read.
					voxelData.Clear();
					if (changeShapeToFractures)
						FractureSegment(tile, voxelData, null, whole);
					else
						FractureSegment(tile, voxelData, shape, segment);
					UpdateLighting(tile, voxelData);

					foreach (Exploder exploder in ExplodersThreat.CreateExploders(generator, voxelData, segment, tile, shape, changeShapeToFractures))
					{
						IntRect b = exploder.bounds;
						GameObject go = CreateFracturedModel(tile.VoxelToWorld((b.x1 + b.x2) / 2, (b.y1 + b.y2) / 2, (b.z1 + b.z2) / 2), exploder, tile.inverseVoxelsPerUnit);
						if (go != null)
							fracturedObjects.Add(go);
						if (changeShapeToFractures)
							tile.AddModification(exploder.modification, false);
					}
					fractured = true;
				}
				if (!fractured)
					return;
				if (!changeShapeToFractures)
					tile.AddModification(shape, false);

				// The tile's remaining voxels: the groups not touching its ground fall.
				VoxelData remaining = tile.resource.voxelData;
				IntRect kept = remaining.bounds.Clone();
				kept.Clip(voxelData.bounds);
				voxelData.Clear();
				voxelData.destructableBounds = remaining.destructableBounds.Clone();
				remaining.CopyTo(voxelData, kept, kept);
				clusters.Generate(voxelData);
				clusters.RemoveAndQueueFractureFragments(tile, voxelData);
				clusters.Fracture(tile, voxelData);
				tile.UpdateMesh();
			});
		}

		/// <summary>
		/// Copies each destructable voxel of the tile that the shape hits (any, without a shape) into
		/// voxelData.
		/// </summary>
		private IntRectForEachHandler CreateSegmentHandler(Tile tile, VoxelData voxelData, VoxelModification shape)
		{
			VoxelData source = tile.resource.voxelData;
			Vector3 position = Vector3.zero;
			return delegate(int x, int y, int z)
			{
				int data = source.GetData(x, y, z);
				if (data == 0 || (data & VoxelResource.IndestructibleMask) != 0)
					return;
				tile.VoxelToWorld(x, y, z, ref position);
				if (shape == null || shape.HitTest(ref position))
					voxelData.SetData(x, y, z, data);
			};
		}

		/// <summary>
		/// Debris handed over by a fracture generator. Nothing here runs a later frame, so the model
		/// is made at once.
		/// </summary>
		internal void Queue(Vector3 position, Exploder exploder, float scale)
		{
			CreateFracturedModel(position, exploder, scale);
		}
	}
}
