/*
 * Labels the solid voxels of a volume into face-connected groups, then splits the groups into one
 * ground box and a list of debris groups that never reach layer y = 0. Generate scans each voxel
 * against its already-labelled left, back and below neighbours and records label equivalences in a
 * union-find dictionary. MergeGroups then folds each label's bounds, ground contact and voxel
 * count into its root. Fracture, RemoveAndQueueFractureFragments and Cells read the debris and
 * ground left by Generate, so Generate must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TileEngine.TileMap;
using VoxelEngine.FractureGenerators;
using VoxelEngine.Models;
using VoxelEngine.VoxelDataStructures;

namespace VoxelEngine.FractureGenerators
{
	sealed class ClustersFes5FractureGenerator : IFractureGenerator
	{
		/// <summary>
		/// bondCount is the number of voxels carrying this label, touchesGround is set when any of
		/// them lies at y = 0, and bounds is their inclusive voxel box.
		/// </summary>
		sealed class Group
		{
			public int id;
			public int bondCount;
			public Boolean touchesGround;
			public IntRect bounds;
		}
		FracturedModelManager fracturedModelManager;

		/// <summary>
		/// Union-find parent links from a label to a label no larger than itself; a label is a root
		/// when it maps to itself.
		/// </summary>
		Dictionary<int, int> groups;
		Dictionary<int, Group> indexToGroup;

		// groups that aren't attached to the ground
		List<Group> debris;

		IntRect ground;
		int nextGroup;
		int[] voxelGroupIds;
		int dimx, dimy, dimz;

		int yStride, zStride;

		public ClustersFes5FractureGenerator(FracturedModelManager fracturedModelManager, int dx, int dy, int dz)
		{
			this.fracturedModelManager = fracturedModelManager;

			// make the voxel group array 2-units larger than the volume to make indexing easier
			this.dimx = dx + 2;
			this.dimy = dy + 2;
			this.dimz = dz + 2;

			voxelGroupIds = new int[dimx * dimy * dimz];
			yStride = dimx;
			zStride = dimx * dimy;

			groups = new Dictionary<int, int>();
			indexToGroup = new Dictionary<int, Group>();
		}

		/// <summary>
		/// Gets the cell id of a voxel at the given coordinates.
		/// </summary>
		public int GetCellId(int x, int y, int z)
		{
			int g = GetRawGroupId(x, y, z);
			if (g == 0)
				return 0;
			return GetSet(g);
		}
		int GetRawGroupId(int x, int y, int z)
		{
			// The +1 offsets place coordinate -1 in the zero border, so neighbour reads at x-1,
			// y-1 and z-1 need no bounds checks.
			return voxelGroupIds[x + 1 + (y + 1) * yStride + (z + 1) * zStride];
		}
		void SetRawGroupId(int x, int y, int z, int id)
		{
			voxelGroupIds[x + 1 + (y + 1) * yStride + (z + 1) * zStride] = id;

			// Widens the group's box to include this voxel and counts the voxel, so id must
			// already be in indexToGroup.
			IntRect bounds = indexToGroup[id].bounds;

			if (x < bounds.x1) bounds.x1 = x;
			if (x > bounds.x2) bounds.x2 = x;
			if (y < bounds.y1) bounds.y1 = y;
			if (y > bounds.y2) bounds.y2 = y;
			if (z < bounds.z1) bounds.z1 = z;
			if (z > bounds.z2) bounds.z2 = z;

			if (y == 0)
				indexToGroup[id].touchesGround = true;

			indexToGroup[id].bondCount++;

		}

		public void Generate(VoxelData voxelData)
		{
			groups.Clear();
			indexToGroup.Clear();

			Array.Clear(voxelGroupIds, 0, voxelGroupIds.Length);

			// mark each contiguous group
			nextGroup = 1;
			int mingroup;

			// This order guarantees that the below, back and left neighbours of each voxel are
			// labelled before the voxel itself.
			for (int y = 0; y < voxelData.Dy; y++)
			{
				for (int z = 0; z < voxelData.Dz; z++)
				{
					for (int x = 0; x < voxelData.Dx; x++)
					{
						int ccolor = voxelData.GetData(x, y, z);

						if (ccolor == 0)
							continue;

						mingroup = int.MaxValue;

						int left = GetRawGroupId(x - 1, y, z);
						if (left > 0)
							mingroup = left;

						int back = GetRawGroupId(x, y, z - 1);
						if (back > 0 && back < mingroup)
							mingroup = back;

						int below = GetRawGroupId(x, y - 1, z);
						if (below > 0 && below < mingroup)
							mingroup = below;

						if (mingroup == int.MaxValue)
						{
							// set a new group
							mingroup = nextGroup++;
							indexToGroup[mingroup] = new Group { id = mingroup, bounds = new IntRect(x, y, z, x, y, z) };
							MakeSet(mingroup, mingroup);
						}
						else
						{
							// group isn't new
							if (left > mingroup)
								MakeSet(left, mingroup);
							// mark merged with the "back" face if different
							if (back > mingroup)
								MakeSet(back, mingroup);

							if (below > mingroup)
								MakeSet(below, mingroup);
						}

						// neighboring group found, mark with that index
						SetRawGroupId(x, y, z, mingroup);
					}
				}
			}
			MergeGroups();
		}

		/// <summary>
		/// Nothing changes without debris. Without a ground group the whole tile is destroyed.
		/// Otherwise the tile's data is rebuilt over the ground box, keeping voxels whose group
		/// touches ground.
		/// </summary>
		public void Fracture(Tile tile, VoxelData voxelData)
		{
			if (debris.Count == 0)
				return;
			
			if (ground == null)
			{
				tile.Destroyed();
				tile.cell.chunk.dirty = true;
				return;
			}
			ModifiedVoxelData resource = ((ModifiedVoxelData)tile.resource.voxelData);

			resource.Clear();
			resource.baseData = VoxelEngine.VoxelDataStructures.RLEVoxelData.Create(voxelData, ground, delegate(int x, int y, int z) { return indexToGroup[GetCellId(x, y, z)].touchesGround; });
		}

		public void RemoveAndQueueFractureFragments(Tile tile, VoxelData voxelData)
		{
			// Queues one Exploder for each debris group of at least five voxels, placed at the
			// midpoint of its bounds; smaller groups are dropped.
			foreach (Group d in debris)
			{
				if (d.bondCount < 5)
					continue;

				int x = (d.bounds.x1 + d.bounds.x2) / 2;
				int y = (d.bounds.y1 + d.bounds.y2) / 2;
				int z = (d.bounds.z1 + d.bounds.z2) / 2;

				fracturedModelManager.Queue(tile.VoxelToWorld(x, y, z), new Exploder(this, voxelData, tile, null, d.bounds, d.id, d.bondCount), tile.inverseVoxelsPerUnit);
			}
		}

		void MergeGroups()
		{
			// For each label that is not its own root, its stats are added to the root and it is
			// pointed straight at the root, so GetSet afterwards returns the root in one step.
			// ToArray allows groups to be written during the loop.
			foreach (KeyValuePair<int, int> pair in groups.ToArray())
			{
				int root = GetSetTransitive(pair.Value);
				if (root != pair.Key)
				{
					indexToGroup[root].bounds.Combine(indexToGroup[pair.Key].bounds);
					indexToGroup[root].touchesGround |= indexToGroup[pair.Key].touchesGround;
					indexToGroup[root].bondCount += indexToGroup[pair.Key].bondCount;
					groups[pair.Key] = root;
				}
			}

			debris = new List<Group>();
			ground = null;

			// Every ground-touching root widens one shared ground box; every other root becomes
			// debris.
			foreach (KeyValuePair<int, int> pair in groups.Where(IsRoot))
			{
				Group group = indexToGroup[pair.Key];
				if (group.touchesGround)
				{
					if (ground == null)
						ground = group.bounds.Clone();
					else
						ground.Combine(group.bounds);
				}
				else
					debris.Add(group);
			}
		}

		#region Union-Find
		/// <summary>
		/// Follows parent links until reaching a label that maps to itself.
		/// </summary>
		int GetSetTransitive(int index)
		{
			int parent;
			int child = index;
			do
			{
				parent = child;
				child = GetSet(parent);
			} while (parent != child);
			return child;
		}
		int GetSet(int index)
		{
			return groups[index];
		}

		/// <summary>
		/// Joins the sets of index and set; links only point down, the larger root to the smaller.
		/// </summary>
		void MakeSet(int index, int set)
		{
			// Generate always calls this with set no larger than index. Equal values create a new
			// root; otherwise the two roots are found and linked.
			if (set > index)
				return;
			if (index == set)
			{
				groups[index] = set;
				return;
			}

			int currentSet = GetSetTransitive(index);
			set = GetSetTransitive(set);

			if (set < currentSet)
				groups[currentSet] = set;
			else
				groups[set] = currentSet;
		}
		#endregion

		#region IFractureGenerator Members

		int IFractureGenerator.Cells
		{
			get { return debris.Count; }
		}

		int IFractureGenerator.GetCellId(int x, int y, int z)
		{
			return GetCellId(x, y, z);
		}

		float IFractureGenerator.MassPerVolume
		{
			get { return 0.1f; }
		}

		float IFractureGenerator.Drag
		{
			get { return 0.5f; }
		}

		void IFractureGenerator.Reseed()
		{
		}

		IntRect[] IFractureGenerator.CellBounds
		{
			get { return null; }
		}

		#endregion

		private static bool IsRoot(KeyValuePair<int, int> obj)
		{
			return obj.Key == obj.Value;
		}
	}
}
