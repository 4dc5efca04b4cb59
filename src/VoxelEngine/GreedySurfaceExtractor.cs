/*
 * Builds a voxel mesh by greedy meshing. For each axis it sweeps slices and marks in a 2D mask
 * each spot where a solid voxel meets an empty one. It then merges equal neighbouring entries into
 * rectangles and sends each rectangle to the render buffer as one face. Entries hold the voxel's
 * color and emission bits, negated for faces pointing back along the axis, and are shaded by light
 * when useLightData is set and the data is an ArrayVoxelData. The mask and the coordinate arrays
 * are shared fields reused by every call.
 */
using System;
using VoxelEngine.VoxelDataStructures;
using TileEngine;
using VoxelEngine.Renderers;
using UnityEngine;

namespace VoxelEngine
{
	public class GreedySurfaceExtractor : ISurfaceExtractor
	{
		public bool useLightData = false;
		private int[] mask;
		private int[] x;
		private int[] q;
		private int[] rangeStart;
		private int[] du;
		private int[] dv;
		private int[] rangeEnd;
		private float[] lightMap;

		private static BlockFace[] axisFaces = new BlockFace[] {
			// Normal direction
			BlockFace.West,
			BlockFace.North,
			BlockFace.Top,
			
			// Reverse direction
			BlockFace.East,
			BlockFace.South,
			BlockFace.Bottom
		};

		public GreedySurfaceExtractor (int dx, int dy, int dz)
		{
			// The mask must hold the largest slice after its offset of dx+1; every side gets a
			// border of one voxel on each edge.
			int largestSide = Math.Max(dx+2, dz+2);
			int largest = Math.Max(largestSide* largestSide, (dy+2)*largestSide);
			x = new int[3];
			q = new int[3];
			rangeStart = new int[3];
			rangeEnd = new int[3];
			du = new int[3];
			dv = new int[3];
			mask = new int[largest];
			CalculateLightMap();
		}

		private void CalculateLightMap()
		{
			// lightMap[i] is (1 - 1.05/MaxLight)^i, using MaxLight as it is at construction. With
			// MaxLight 15 the factor is 0.93, so index 15 gives about 0.34.
			lightMap = new float[255];
			float f = 1;
			for (int i = 0; i < 255; ++i)
			{
				lightMap[i] = f;
				f*= 1f-1.05f/EngineSettings.MaxLight;
			}
		}
		
		public void ExtractSurface (IRenderBuffer renderer, VoxelData voxelData, bool centerOnBounds = true, Vector3? centerOffset=null)
		{
			ExtractSurfaceSegment(renderer, voxelData, voxelData.bounds, centerOnBounds, centerOffset);
		}

		public void ExtractSurfaceSegment (IRenderBuffer renderer, VoxelData voxelData, IntRect bounds, bool centerOnBounds = true, Vector3? centerOffset = null)
		{
#region Variables
			int origPos;
			int maskPos;
			int block1;
			int block2;
			int maskOffset;
			int sliceEnd;
			int rowEnd;
			int columnStart;
			int columnEnd;
			int n,d;
			int quadWidth;
			int quadHeight;
			int flags;
			int clearPos;
			ArrayVoxelData data = null;
			Vector3 vert;
			if (useLightData)
			{
				data = voxelData as ArrayVoxelData;

				if (data != null)
					data.UpdateLightMap(bounds);
			}
#endregion
			
			Vector3 centerPoint;
			
			if (centerOnBounds)
				centerPoint = new Vector3((bounds.x1+bounds.x2+1)*0.5f, (bounds.y1+bounds.y2+1)*0.5f, (bounds.z1+bounds.z2+1)*0.5f);
			else
				centerPoint = new Vector3(voxelData.Dx*0.5f, 0, voxelData.Dz*0.5f);

			if (centerOffset.HasValue)
				centerPoint += centerOffset.Value;

			renderer.Begin(centerPoint);

			bool isReversed; byte light;

			Color32 col = new Color32();
			int rowStart;

#region Variable initialization
			q[0] = voxelData.Dx+1;
			q[1] = voxelData.Dz+1;
			q[2] = voxelData.Dy+1;
			// Starting one before the bounds takes in the faces between the range and its
			// neighbours. On x and z a start of 0 is widened to -1, so bounds starting at 0 or 1
			// both begin at -1.
			rangeStart[0] = bounds.x1-1;
			rangeStart[1] = bounds.z1-1;
			rangeStart[2] = bounds.y1-1;

			if (rangeStart[0] == 0)
				rangeStart[0] = -1;
			if (rangeStart[1] == 0)
				rangeStart[1] = -1;

			rangeEnd[0] = Math.Min(voxelData.Dx, bounds.x2+1);
			rangeEnd[1] = Math.Min(voxelData.Dz, bounds.z2+1);
			rangeEnd[2] = Math.Min(voxelData.Dy, bounds.y2+1);
#endregion

			// The coordinate arrays are ordered x, z, y, which is why GetData and the vertex swap
			// indices 1 and 2. For d = 0, 1 and 2, the columns run along y, y and x, and the rows
			// along z, x and z.
			for (int i=0; i<3; ++i)
			{
				d = i %3;
				int u = (d + 1) % 3;
				int v = (d + 2) % 3;
				if (u == 1 && v == 2)
				{
					u = 2;
					v = 1;
				}

				du[0] = du[1] = du[2] = dv[0] = dv[1] = dv[2] = 0;
				du[d] = 1;
				
				sliceEnd = rangeEnd[d];
				rowEnd = rangeEnd[v];
				columnEnd = rangeEnd[u];
				columnStart = rangeStart[u];
				n = rangeStart[d];
				rowStart = rangeStart[v];
				maskOffset = 1 + voxelData.Dx;

				for (x[d] = n; x[d] < sliceEnd; ++x[d])
				{
					maskPos = maskOffset;
					int firstRow = -1;
					int lastRow = -1;
					for (x[v] = rowStart; x[v] < rowEnd; ++x[v])
					{
						for (x[u] = columnStart; x[u] < columnEnd; ++x[u], ++maskPos)
						{
							block1 = voxelData.GetData(x[0], x[2], x[1]) & (0xFFFFFF | VoxelResource.EmissionMask);
							block2 = voxelData.GetData(x[0] + du[0], x[2] + du[2], x[1] + du[1]) & (0xFFFFFF | VoxelResource.EmissionMask);

							// When only the far voxel is solid, the face belongs to that voxel,
							// and the negative sign marks the reversed direction.
							if (block1 == 0 && block2 != 0)
							{
								block1 = -block2;
								block2 = 0;
							}


							// When both voxels are solid or both are empty, nothing is written.
							// This relies on every written entry being cleared again when its quad
							// is emitted.
							if (block2 == 0 && block1 != 0)
							{
								// Add light to voxel

								if (data != null)
								{
									// Light comes from the empty voxel on the face's side. The
									// color is darkened toward black by lightMap[MaxLight -
									// light], so full light leaves it unchanged.
									if (block1 < 0)
									{
										isReversed = true;
										light = data.GetLightData(x[0], x[2], x[1]);
									}
									else
									{
										isReversed = false;
										light = data.GetLightData(x[0] + du[0], x[2] + du[2], x[1] + du[1]);
									}

									// Emission bits are set aside and put back after shading, so
									// merged faces must match in color, emission and light.
									flags = (Math.Abs(block1) & VoxelResource.EmissionMask);
									col = HelperFunctions.IntToColor(Math.Abs(block1));
									col = Color32.Lerp(Color.black, col, lightMap[EngineSettings.MaxLight-light]);
									block1 = HelperFunctions.ColorToInt(ref col) | flags;

									if (isReversed)
										block1 *=-1;
								}
								mask[maskPos] = block1;
								// firstRow and lastRow limit the merge pass to rows that got
								// faces, and a slice with none skips that pass.
								if (firstRow == -1)
									firstRow = x[v];
								lastRow = x[v];
							}
						}
					}

					if (firstRow != -1)
					{
						// Uses the same layout as the fill pass. Row r starts at maskOffset + (r -
						// rowStart) times the column count, and n is reused here as the column
						// cursor.
						maskPos = (firstRow - rowStart) * (columnEnd - columnStart);
						for (int row = firstRow; row <= lastRow; ++row)
						{
							n = columnStart;
							while (n < columnEnd)
							{
								block1 = mask[maskPos+ maskOffset]; 
								if (block1 != 0)
								{
									origPos = maskPos + maskOffset;
									quadWidth = 1;
									while (n + quadWidth < columnEnd && block1 == mask[origPos + quadWidth])
										++quadWidth;
									
									
									quadHeight = 1;
									bool rowMatches = true;
									// Grows the quad downward while every cell of the next row
									// under its width holds the same value. Cells already used are
									// 0, which stops it.
									while (rowMatches && row + quadHeight <= lastRow)
									{
										origPos += columnEnd - columnStart;
										for (int k = 0; k < quadWidth; ++k)
										{
											if (mask[origPos + k] != block1)
											{
												rowMatches = false;
												break;
											}
										}
										if (rowMatches)
											++quadHeight;
									}

									x[u] = n;
									x[v] = row;
									
									// Sizes per axis: 1 along the normal, the width along columns
									// and the height along rows, passed on in x, y, z order.
									dv[d] = 1;
									dv[u] = quadWidth;
									dv[v] = quadHeight;

									if (block1 < 0)
									{
										// Decoding takes one away before reading red from the low
										// byte, then green and blue. The forward branch does the
										// same.
										block1 = -block1-1;
										col.r = (byte)((block1) & 0xff);
										col.g = (byte)((block1 >> 8) & 0xff);
										col.b = (byte)((block1 >> 16) & 0xff);
										col.a = (byte)(((block1 + 1) >> 24) & 0x38);

										// A reversed face is placed at the solid voxel one step
										// along the axis and uses the opposite face, axisFaces[d +
										// 3].
										vert.x = x[0] + du[0];
										vert.y = x[2] + du[2];
										vert.z = x[1] + du[1];
										renderer.AddFace(ref vert, axisFaces[d + 3], ref col, dv[0], dv[2], dv[1]);
									}
									else
									{
										block1--;
										col.r = (byte)((block1) & 0xff);
										col.g = (byte)((block1 >> 8) & 0xff);
										col.b = (byte)((block1 >> 16) & 0xff);
										col.a = (byte)(((block1 + 1) >> 24) & 0x38);
										vert.x = x[0];
										vert.y = x[2];
										vert.z = x[1];
										renderer.AddFace(ref vert, axisFaces[d], ref col, dv[0], dv[2], dv[1]);
									}
									
									// Clearing the covered rectangle stops it from being merged
									// again and leaves the mask empty for the next slice.
									clearPos = maskPos + maskOffset;
									for (int k = 0; k < quadHeight; ++k)
									{
										Array.Clear(mask, clearPos, quadWidth);
										clearPos += columnEnd-columnStart;
									}
									
									n += quadWidth;
									maskPos += quadWidth;
								}
								else
								{
									n++;
									maskPos++;
								}
							}
						}
					}
				}
			}
		}
	}
}
