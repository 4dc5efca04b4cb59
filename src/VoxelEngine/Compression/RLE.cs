/*
 * Stores one column of voxels as pairs of run length and value. Positions count from 0 through the
 * runs in order, and anything past the last run reads as 0. SetValue edits a column in place by
 * merging into runs or splitting them, and EncodeVoxels expands a grid of such columns into one
 * flat array.
 */
using System;

namespace VoxelEngine.Compression
{
	public static class RLE
	{
		/// <summary>
		/// Subtracts run lengths until the position falls inside a run. For {3,5,2,7} at 4 this
		/// gives 4-3=1, then 1-2=-1, so the value is 7; position 5 ends at exactly 0 and returns 0.
		/// </summary>
		public static int GetValue(int[] data, int position)
		{
			if (data == null || data.Length == 0)
				return 0;

			int index = 0;
			int count = data.Length;
			
			while(index < count)
			{
				position -= data[index];
				index += 2;
				if (position < 0)
					break;
			}
			
			if (position >= 0)
				return 0;
			
			return data[index -1];
		}

		internal static void SetValue(ref int[] data, int position, int value)
		{
			if (data == null)
				data = new int[0];
			// GetValue counts positions from 0; the walk below counts them from 1.
			position++;

			int index = 0;
			int count = data.Length;
			
			while (position > 0 && index < count)
			{
				position -= data[index];
				index +=2;
			}
			
			if (position <= 0)
			{
				if (data[index-1] == value)
					return;

				int runLength = data[index-2];
				int oldValue = data[index-1];

				
				// These are the cells of the run before and after the target. Setting position 2
				// in the run {5,A} gives posR 2 and sizeR 2, so the run splits into
				// {2,A,1,value,2,A}.
				int posR = runLength + position -1;
				int sizeR = runLength - posR - 1;

				int sizePlus = 0;

				// A target at the run's first or last cell moves into a neighbouring run that
				// already holds the value, so no new run is added.
				if (posR > 0)
					sizePlus += 2;
				else if (index > 2 && data[index-3] == value)
				{
					data[index-4]++;
					data[index-2]--;
					return;
				}

				if (sizeR > 0)
					sizePlus += 2;
				else if (index < data.Length && data[index+1] == value)
				{
					data[index-2]--;
					data[index]++;
					return;
				}

				if (sizePlus > 0)
				{
					count += sizePlus;
					Array.Resize(ref data, count);
					for (int i = count-sizePlus-1; i >= index; --i)
						data[i+sizePlus] = data[i];

					index-=2;

					if (posR > 0)
					{
						data[index] = posR;
						index += 2;
					}

					data[index++] = 1;
					data[index++] = value;

					if (sizeR > 0)
					{
						data[index++] = sizeR;
						data[index++] = oldValue;
					}
				}
				else
					data[index - 1] = value;
			}
			else
			{
				if (value == 0)
					return;


				count += 4;
				Array.Resize(ref data, count);
				// The gap up to the new cell becomes a run of zeros, so setting position 6 on
				// {3,5} appends {3,0,1,value}.
				data[index++] = position -1;
				data[index++] = 0;
				data[index++] = 1;
				data[index++] = value;
			}
		}

		/// <summary>
		/// Runs go along the third axis and step by dx*dy. Column c maps to x = c mod dx and y = c
		/// / dx, and null columns stay 0.
		/// </summary>
		internal static int[] EncodeVoxels (int[][] data, int dx, int dy, int dz)
		{
			int column = 0;
			int k, j;
			int[] rle;
			int rleIndex;
			
			int[] voxels = new int[dx*dy*dz];
			column = 0;
			int dx_dy = dx*dy;
			for (k = 0; k < dy; k++)
			{
				for (j = 0; j < dx; j++)
				{
					rle = data[column];
					if (rle == null)
						column++;
					else
					{
						rleIndex = 0;
						int index = column;
						while(rleIndex < rle.Length)
						{
							int rleSize = rle[rleIndex++];
							int rleDataValue = rle[rleIndex++];
							
							for (int cs = 0; cs < rleSize; cs++)
							{
								voxels[index] = rleDataValue;
								index += dx_dy;
							}
						}
						
						column++;
						
					}
				}
			}
			return voxels;
		}
	}
}
