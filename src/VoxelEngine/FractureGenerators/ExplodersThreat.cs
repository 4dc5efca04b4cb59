using System;
using System.Collections.Generic;
using VoxelEngine.FractureGenerators;
using TileEngine.TileMap;
using VoxelEngine.TileEngine.TileMap;
using VoxelEngine.Models;
using UnityEngine;

namespace VoxelEngine.FractureGenerators
{
	static class ExplodersThreat
	{
		/// <summary>
		/// Builds one Exploder for each cell that has more than one voxel inside the clipped
		/// bounds. With alwaysNew, each cell gets its own FractureShape and clipped cell bounds;
		/// otherwise all cells share vmod and take their cell bounds clipped to bounds.
		/// </summary>
		public static Exploder[] CreateExploders(IFractureGenerator fractureGenerator, VoxelData voxelData, IntRect bounds, Tile tile, VoxelModification vmod, Boolean alwaysNew)
		{
			// clip the fracture data to the model we're fracturing
			IntRect[] cellBounds = new IntRect[fractureGenerator.Cells];
			// Cloned so that clipping does not change the caller's rect.
			bounds = bounds.Clone();
			bounds.Clip(voxelData.bounds);

			int[] bondCounts = new int[fractureGenerator.Cells];
			bounds.ForEach(delegate(int x, int y, int z)
			{
				int cellId = fractureGenerator.GetCellId(x, y, z);

				// count the bonds (the voxels of each cell)
				if (voxelData.GetData(x, y, z) != 0)
					++bondCounts[cellId];
			});

			List<Exploder> exploders = new List<Exploder>();
			for (int i = 0; i < fractureGenerator.Cells; i++)
			{
				if (bondCounts[i] > 1)
				{
					if (alwaysNew)
					{
						IntRect cell = fractureGenerator.CellBounds[i].Clone();
						cell.Clip(voxelData.bounds);
						// The piece is the whole cell, so its bonds are counted over the whole cell.
						int bondCount = 0;
						cell.ForEach(delegate(int x, int y, int z) { if (fractureGenerator.GetCellId(x, y, z) == i && voxelData.GetData(x, y, z) != 0) ++bondCount; });

						vmod = new FractureShape(fractureGenerator, tile, i, cell);
						exploders.Add(new Exploder(fractureGenerator, voxelData, tile, vmod, cell, i, bondCount));
					}
					else
					{
						cellBounds[i] = fractureGenerator.CellBounds[i].Clone();
						cellBounds[i].Clip(bounds);
						exploders.Add(new Exploder(fractureGenerator, voxelData, tile, vmod, cellBounds[i], i, bondCounts[i]));
					}
				}
			}

			return exploders.ToArray();
		}
	}
}
