/*
 * Holds a fixed grid of map cells and answers spatial queries on it: cell lookup by index or world
 * point, emptiness and air tests, ray casts, movement checks, and passing voxel modifications to
 * each cell a shape's box reaches. Cells live in one flat array with y as the outermost index.
 * Layers are uneven in world height: layer 0 is 1.5 units tall and each higher layer is 2 units,
 * so InitializeMapArray, GetLayer and GetLayerHeight must stay in agreement. The box-based methods
 * turn a world box into a cell range with GetLayer and widen it one layer upward. Dispose tears
 * down the cells and the chunk manager, and afterwards IsAir reports every box as blocked.
 */
using System;
using System.Linq;
using TileEngine.Batching;
using TileEngine.Particles;
using VoxelPhysics;
using UnityEngine;
using VoxelEngine;
using VoxelEngine.VoxelDataStructures;
using Plane = UnityEngine.Plane;

namespace TileEngine.TileMap
{
	public class Map : IMap
	{
		//actions to perform when there is at least one tile destroyed
		public event TileEvent TileDestroyed;
		/// <summary>
		/// Flat cell storage: cell (x, y, z) lives at x + z * dx + y * dx * dz, so on a 4 by 3 by 5
		/// map cell (1, 2, 3) sits at 1 + 12 + 40 = 53.
		/// </summary>
		MapCell[] map;
		ChunkManager chunkmanager;

		//the size of the map on each axis
		int dx, dy, dz;

		//if the map has been modified
		public bool isdirty;

		public MapCell UfoCoreLocation;
		internal void CallTileDestroyed(Tile t)
		{
			// Raises TileDestroyed only when at least one handler is attached; Dispose drops all
			// handlers.
			if(TileDestroyed != null)
				TileDestroyed(t);
		}
		Plane ceiling;
		public Map(int dx, int dy, int dz)
		{
			this.dx = dx;
			this.dy = dy;
			this.dz = dz;

			InitializeMapArray();
			chunkmanager = new ChunkManager(this);
			// A plane facing down at the top of the highest layer. Bases follow 1.5 + 2 * (y - 1),
			// so for dy = 4 the top layer starts at 5.5 and ends at 4 * 2 - 0.5 = 7.5.
			ceiling = new Plane(Vector3.down, new Vector3(0, dy * 2f - .5f, 0));
			// Bounds hold inclusive maximum indices, one less than each size.
			SetBounds(new IntRect(0,0,0,dx-1,dy-1,dz-1));
		}

		private IntRect bounds;
		void SetBounds(IntRect bounds)
		{
			this.bounds = bounds;
		}

		public int Dx{ get { return dx; } }
		public int Dy{ get { return dy; } }
		public int Dz{ get { return dz; } }
		public IntRect Bounds { get { return bounds; } }

		public ChunkManager Chunks { get { return chunkmanager; } }

		//allows you to enumerate over each cell of the map
		public MapCell[] Enumerate { get { return map; } }

		void InitializeMapArray()
		{
			map = new MapCell[dx * dy * dz];
			for(int z = 0; z < dz; ++z)
			{
				for(int y = 0; y < dy; ++y)
				{
					for(int x = 0; x < dx; ++x)
					{
						// The base height of a layer is 0 for layer 0 and 1.5 for layer 1, then 2
						// more per layer. For example, layer 3 sits at 1.5 + 2 * 2 = 5.5, and
						// GetLayer inverts this.
						float ydecal = 0; 
						if(y > 0)
							ydecal = 1.5f;

                        if (y > 1)
							ydecal += 2 * (y - 1);

						map[x + z * dx + y * dx * dz] = new MapCell(this, new Vector3(x, ydecal, z), new IntVector3(x,y,z));
					}
				}
			}
		}

		//checks if all cells are empty in the given region
		public bool IsEmptyRegion(int sx, int sy, int sz, int dx, int dy, int dz)
		{
			// A region that reaches past the map counts as not empty. The size parameters shadow
			// the map's fields, so the map sizes are read through this.
			if (sx < 0 || sy < 0 || sz < 0 || sx + dx > this.dx || sy + dy > this.dy || sz + dz > this.dz)
				return false;

			for (int x = 0; x < dx; ++x)
				for (int y = 0; y < dy; ++y)
					for (int z = 0; z < dz; ++z)
						if (this[sx + x, sy + y, sz + z].TileCount > 0)
							return false;
			return true;
		}

		//Adjust the movement to go as far as the walls are.
		public void AdjustMovementToAllowed(ref Vector3 movement, Bounds bounds, float allowedStep = .14f)
		{
			Vector3 startcenter = bounds.center;

			// Horizontal movement that would carry the box past the map's x or z extent is dropped
			// entirely rather than shortened; vertical movement is not limited here.
			if (movement.x > 0 && bounds.max.x + movement.x > this.dx)
				movement.x = 0;
			else if (movement.x < 0 && bounds.min.x + movement.x < 0)
				movement.x = 0;
			if (movement.z > 0 && bounds.max.z + movement.z > this.dz)
				movement.z = 0;
			else if (movement.z < 0 && bounds.min.z + movement.z < 0)
				movement.z = 0;


			// Resolves x first, then z with x and any step-up applied. A blocked axis is retried
			// allowedStep higher: if that spot is free, the step is added to movement.y, otherwise
			// the axis is zeroed. Once movement.y is nonzero, a blocked z is zeroed without a step
			// attempt. The loop ends by its second pass, since z is zero by then.
			while (true)
			{
				bounds.center = startcenter + new Vector3(movement.x, 0, 0);
				if (movement.x != 0 && !IsAir(ref bounds))
				{
					bounds.center += new Vector3(0, allowedStep, 0);
					if (IsAir(ref bounds))
						movement.y += allowedStep;
					else
						movement.x = 0;
				}
				bounds.center = startcenter + movement;
				if (movement.z != 0 && !IsAir(ref bounds))
				{
					if (movement.y != 0)
					{
						movement.z = 0;
						break;
					}
					bounds.center += new Vector3(0, allowedStep, 0);
					if (IsAir(ref bounds))
					{
						movement.y += allowedStep;
						break;
					}
					else
						movement.z = 0;
				}
				else
					break;
			}
		}

		//returns null when the position is outside the map
		public MapCell this[Vector3 point]
		{ 
			get
			{
				// Flooring x and z makes negative fractions fall outside the map. y goes through
				// GetLayer, which never returns below 0, so a point under the floor resolves to
				// layer 0.
				return this[(int)Mathf.Floor(point.x), GetLayer(point.y), (int)Mathf.Floor(point.z)];
			}
		}

		//returns null when the position is outside the map
		public MapCell this[int x, int y, int z] 
		{ 
			get
			{
				if (x < 0 || y < 0 || z < 0 || x >= dx || y >= dy || z >= dz) return null;
				return map[x + z * dx + y * dx * dz]; 
			} 
		}

		//returns null when the position is outside the map
		public MapCell this[IntVector3 mapposition] { get { return this[mapposition.x, mapposition.y, mapposition.z]; } }

		//checks if there is no tile within these bounds.
		public bool IsAir(ref Bounds bounds)
		{
			// After Dispose the cell array is null, and every box counts as blocked.
			if (map == null)
				return false;

			// The cell range covering the box is clamped to the map, and the y range reaches one
			// layer above the box's top layer. A box wholly outside the map gives an empty range
			// and counts as air.
			int minx = (int)Mathf.Max(0,bounds.min.x);
			int maxx = (int)Mathf.Min(dx - 1,bounds.max.x);
			int miny = Mathf.Max(0, GetLayer(bounds.min.y));
			int maxy = Mathf.Min(dy - 1, GetLayer(bounds.max.y)+1);
			int minz = (int)Mathf.Max(0, bounds.min.z);
			int maxz = (int)Mathf.Min(dz - 1, bounds.max.z);

			for (int x = minx; x <= maxx; ++x)
			{
				for (int y = miny; y <= maxy; ++y)
				{
					for (int z = minz; z <= maxz; ++z)
					{
						if (!this[x, y, z].IsAir(ref bounds))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		//computes the closest intersection point along a ray within a max distance.
		public bool IntersectRay(ref Ray ray, float maxDistance, out float distance, out Vector3 normal, bool ignoreInvisible = false, bool ignoreProps = true, bool intersectCeiling = false)
		{
			// When intersectCeiling is set and the ceiling is within reach, it is returned at
			// once, even if a tile lies closer.
			if (intersectCeiling && ceiling.Raycast(ray, out distance) && distance <= maxDistance)
			{
				normal = Vector3.down;
				return true;
			}

			Vector3 a;
			Vector3 b;

			// The walk spans the segment of length maxDistance, with both ends raised by half a
			// unit.
			a = ray.origin;
			b.x = a.x + ray.direction.x * maxDistance;
			b.y = a.y + ray.direction.y * maxDistance;
			b.z = a.z + ray.direction.z * maxDistance;
			a.y += .5f;
			b.y += .5f;
			float outDist = -1;
			Vector3 outNormal = Vector3.zero;
			// The ray is copied because a ref parameter cannot be captured by the lambda below.
			Ray r = ray;

			VoxelPhysics.PhysicsHelper.WalkRay(ref a, ref b, (x, y, z) =>
				{
					// The walked y is halved into a layer index, and both that cell and the one
					// above are tested. A hit stores its distance and normal in the captured
					// locals and returns -1, a miss returns 0. The result is the first cell along
					// the walk that reports a hit, with the nearest tile inside it.
					MapCell mapCell = this[x, y / 2, z];
					if (mapCell == null)
						return 0;

					float outdist;
					Vector3 outnorm;

					if (mapCell.IntersectRay(ref r, maxDistance, out outdist, out outnorm, ignoreProps))
					{
						outNormal = outnorm;
						outDist = outdist;
						return -1;
					}
					mapCell = this[x, y / 2 + 1, z];
					if (mapCell != null 
						&& mapCell.IntersectRay(ref r, maxDistance, out outdist, out outnorm, ignoreProps))
					{
						outNormal = outnorm;
						outDist = outdist;
						return -1;
					}
					return 0;
				});

			normal = outNormal;
			distance = outDist;
			// outDist stays -1 only when no cell reported a hit.
			return outDist != -1;
		}

		/// <summary>
		/// Runs the same two-layer test as the lambda in IntersectRay, but reports a hit as 1 and a
		/// miss as 0, with distance -1 on a miss.
		/// </summary>
		private int IntersectRay(int x, int y, int z, ref Ray ray, float maxDistance, out float distance, out Vector3 normal, bool ignoreProps)
		{
			MapCell mapCell = this[x, y / 2, z];
			if (mapCell == null)
			{
				distance = -1;
				normal = Vector3.zero;
				return 0;
			}

			if (mapCell.IntersectRay(ref ray, maxDistance, out distance, out normal, ignoreProps))
			{
				return 1;
			}

			mapCell = this[x, y / 2 + 1, z];
			if (mapCell != null && mapCell.IntersectRay(ref ray, maxDistance, out distance, out normal, ignoreProps))
			{
				return 1;
			}

			return 0;
		}

		//add a trace to the map caches, so it appears within the chunks.
		public void AddModification(VoxelModification shape)
		{
			// Each cell the shape's box reaches hands the modification on to the tiles it
			// intersects.
			DoActionOnShape(shape, (c) =>
			{
				c.AddModification(shape);
			});
		}

		//burns the map conform the destruction
		public void ConvertToParticles(VEParticleSystem system, VoxelModification shape, int downSample, AddParticleHandler action, int downSampleFloor = -1)
		{
			// -1 makes the floor use the same sample step as the rest; MapCell uses
			// downSampleFloor only for cells in layer 0.
			if (downSampleFloor == -1)
				downSampleFloor = downSample;
				DoActionOnShape(shape, (c) => c.ConvertToParticles(shape, system, downSample,
				downSampleFloor, action));
		}

		//check if a given part of a tile is moveable
		public bool CanMove(MapCell cell, TilePart part)
		{
			return CanMove(cell.mapposition.x, cell.mapposition.y, cell.mapposition.z, part);
		}
		//the each of the following functions does the same, but for each possible position of the tile
		public bool CanMove(int x, int y, int z, TilePart part)
		{
			// A part can be crossed only if this cell allows it and the neighbour on that side
			// allows both its facing side and its centre. For example, North at (2,0,3) needs
			// North in (2,0,3) and South|Center in (2,0,4). A neighbour outside the map blocks,
			// and parts other than the six single sides fall through to false.
			if (!CanMoveInCell(x, y, z, part))
				return false;

			switch (part)
			{
				case TilePart.North: return CanMoveInCell(x, y, z + 1, TilePart.South | TilePart.Center);
				case TilePart.South: return CanMoveInCell(x, y, z - 1, TilePart.North | TilePart.Center);
				case TilePart.East: return CanMoveInCell(x + 1, y, z, TilePart.West | TilePart.Center);
				case TilePart.West: return CanMoveInCell(x - 1, y, z, TilePart.East | TilePart.Center);
				case TilePart.Top: return CanMoveInCell(x, y + 1, z, TilePart.Bottom | TilePart.Center);
				case TilePart.Bottom: return CanMoveInCell(x, y - 1, z, TilePart.Top | TilePart.Center);
			}
			return false;
		}

		//gets the y coordinate for given layer
		public float GetLayerHeight(int layer)
		{
			// Returns the layer's thickness, not its base position.
			if (layer == 0)
				return 1.5f;
			return 2f;
		}

		//gets the layer for a given y coordinate
		public int GetLayer(float worldY)
		{
			int y = 0;
			// Inverse of the base heights: 3.6 gives (int)(2.1 * 0.5) + 1 = 2, and any value at or
			// below 1.5, negatives included, gives 0.
			if (worldY > 1.5f)
				y = (int)((worldY - 1.5f) * (.5f)) + 1;
			return y;
		}

		private bool CanMoveInCell(int x, int y, int z, TilePart part)
		{
			MapCell cell = this[x, y, z];

			if (cell == null)
				return false;
			// Every bit of part must be set in the cell's moveable mask, not just one of them.
			if ((cell.moveable & part) != part)
				return false;
			return true;
		}

		public void DoActionOnShape(VoxelModification shape, Action<MapCell> action)
		{
			// x and z are not clamped; cells outside the map come back null and are skipped. y is
			// clamped and reaches one layer above the shape's top layer, as in IsAir.
			int minx = (int)shape.bounds.min.x;
			int maxx = (int)shape.bounds.max.x;
			int miny = Mathf.Max(0, GetLayer(shape.bounds.min.y));
			int maxy = Mathf.Min(dy - 1, GetLayer(shape.bounds.max.y) + 1);
			int minz = (int)shape.bounds.min.z;
			int maxz = (int)shape.bounds.max.z;

			for (int x = minx; x <= maxx; ++x)
			{
				for (int y = miny; y <= maxy; ++y)
				{
					for (int z = minz; z <= maxz; ++z)
					{
						MapCell c = this[x, y, z];
						if (c != null)
							action(c);
					}
				}
			}
		}
		public void Dispose()
		{
			// Cells destroy their tiles, the chunk manager is invalidated and all handlers are
			// dropped, so the map cannot be used after this.
			if(map != null)
				for (int i = 0; i < map.Length; i++)
					map[i].Dispose();
			if(chunkmanager != null)
				chunkmanager.OnInvalidate();
			chunkmanager = null;
			map = null;
			TileDestroyed = null;
		}

	}
}
