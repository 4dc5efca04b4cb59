/*
 * Splits a dx by dy by dz voxel box into random cells. One point is jittered inside each cube of a
 * grid, and every voxel joins its nearest point. Y distances are multiplied by yFactor, so values
 * below 1 stretch cells along y. The result is a cell id per voxel plus each cell's bounds, and
 * Reseed draws new points and recomputes both. Subclasses change only yFactor, mass per volume and
 * drag.
 */
using System;
using UnityEngine;

namespace VoxelEngine.FractureGenerators
{
	public class StoneFracturer : IFractureGenerator
	{
		protected float yFactor;
		protected float massPerVolume = 0.15f;
		protected float drag = 0.5f;
		private Vector3[] points;
		private IntRect[] cellBounds;
		/// <summary>
		/// Holds the cell id of each voxel at x + y*dx + z*dx*dy, which is the same layout
		/// GetCellId reads.
		/// </summary>
		private int[] data;

		private int numCells;
		private int dx, dy, dz;
		private int countx;
		private int dx_dy;
		private float pointSeperation;
		private int pointCountX;
		private int pointCountY;
		private int pointCountZ;
		private float cellVolume;

		protected StoneFracturer (int dx, int dy, int dz, float cellVolume, float yFactor)
		{
			this.dx = dx;
			this.dy = dy;
			this.dz = dz;
			this.countx = dx;
			this.dx_dy = dx*dy;

			data = new int[dx*dy*dz];
			cellBounds = new IntRect[data.Length];
			this.yFactor = yFactor;
			this.cellVolume = cellVolume;
			CreateSeed(cellVolume);
		}

		public StoneFracturer (int dx, int dy, int dz, float cellVolume) : this(dx, dy, dz, cellVolume, 1f)
		{
		}

		public float MassPerVolume
		{
			get { return massPerVolume; }
		}

		public float Drag
		{
			get { return drag; }
		}

		public IntRect[] CellBounds
		{
			get { return cellBounds; }
		}
	
		public void Reseed()
		{
			CreateSeed(cellVolume);
		}

		private void CreateSeed (float volume)
		{
			int cellIndex;
			IntVector3[] min = new IntVector3[cellBounds.Length];
			for (int i = 0; i < min.Length; ++i)
				min[i] = new IntVector3(dx, dy, dz);
			
			IntVector3[] max = new IntVector3[cellBounds.Length];
			
			// Grid spacing is the cube root of the cell volume. With volume 50 it is about 3.68,
			// so a 24x48x24 box gets 7, 14 and 7 points per axis, which makes 686 cells.
			pointSeperation = Mathf.Pow(volume, 1f / 3f);
			pointCountX = (int)Mathf.Ceil(dx / pointSeperation);
			pointCountY = (int)Mathf.Ceil(dy / pointSeperation);
			pointCountZ = (int)Mathf.Ceil(dz / pointSeperation);
			
			numCells = pointCountX * pointCountY * pointCountZ;
			points = new Vector3[numCells];
			
			for (int x = 0; x < pointCountX; ++x)
			{
				for (int y = 0; y < pointCountY; ++y)
				{
					for (int z = 0; z < pointCountZ; ++z)
					{
						int index = x + y * pointCountX + z * pointCountX * pointCountY;
						points[index] = new Vector3(
							UnityEngine.Random.Range(0f, pointSeperation) + x * pointSeperation,
							UnityEngine.Random.Range(0f, pointSeperation) + y * pointSeperation,
							UnityEngine.Random.Range(0f, pointSeperation) + z * pointSeperation);
					}
				}
			}
			
			for (int i = 0; i < dx; ++i)
			{
				for (int j = 0; j < dy; ++j)
				{
					for (int k = 0; k < dz; ++k)
					{
						// Brute-force nearest point: every voxel is checked against every point,
						// which in the example above is 27648 voxels times 686 points.
						float minDistance = float.MaxValue;
						cellIndex = -1;
						
						// Find closest point
						for (int l = 0; l < numCells; ++l)
						{
							Vector3 point = points[l];
							float ux = (point.x - i);
							float uy = (point.y - j) * yFactor;
							float uz = (point.z - k);
							float dist = ux * ux + uy * uy + uz * uz;
							if (dist < minDistance)
							{
								minDistance = dist;
								cellIndex = l;
							}
						}
						
						// Track cell bounds
						if (i < min[cellIndex].x)
							min[cellIndex].x = i;
						if (j < min[cellIndex].y)
							min[cellIndex].y = j;
						if (k < min[cellIndex].z)
							min[cellIndex].z = k;
						
						if (i > max[cellIndex].x)
							max[cellIndex].x = i;
						if (j > max[cellIndex].y)
							max[cellIndex].y = j;
						if (k > max[cellIndex].z)
							max[cellIndex].z = k;
						
						data[i + j * countx + k * dx_dy] = cellIndex;
					}
				}
			}
			
			// Covers every slot, not only the first Cells. A slot whose cell got no voxel keeps
			// min (dx,dy,dz) and max (0,0,0).
			for (int l = 0; l < cellBounds.Length; ++l)
			{
				cellBounds[l] = new IntRect(ref min[l], ref max[l]);
			}
		}

		public int Cells
		{
			get { return numCells; }
		}

		public int GetCellId(int x, int y, int z)
		{
			// Coordinates outside the box return -1 instead of a cell id.
			if (x < 0 || y < 0 || z < 0 || x >= dx || y >= dy || z >= dz)
				return -1;

			return data[x + y*countx + z * dx_dy];
		}
	}
}
