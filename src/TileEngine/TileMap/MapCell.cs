using System.Collections.Generic;
using VoxelEngine;
using VoxelEngine.VoxelDataStructures;
using UnityEngine;
using System;
using TileEngine.Batching;
using TileEngine.Particles;

namespace TileEngine.TileMap
{
	public class MapCell
	{
		Map map;
		//array of tiles in the cell
		Tile[] tiles;

		//The chunk which this cell belongs to
		public Chunk chunk;

		//Contains all walkable or visible sides of all tiles in the cell
		//This will make it easier to discover which sides are not visible
		public TilePart moveable = TilePart.All, visible = TilePart.All;

		//the world position of the cell
		public Vector3 worldposition;
		public IntVector3 mapposition;

		//tells if the cell is in need of batch looking over
		public bool dirty;

		//if the cell is used for the rendering general
		public bool used;

		//the id of the cell within the map
		int cellid;

		public MapCell(Map map, Vector3 worldposition, IntVector3 mapposition)
		{
			this.mapposition = mapposition;
			this.worldposition = worldposition;
			tiles = new Tile[0];
			this.map = map;
			// The id uses x + y*Dx + z*Dx*Dy, a different order from the Map array index; it
			// serves only as a unique hash.
			SetId(mapposition.x + mapposition.y * map.Dx + mapposition.z * map.Dx * map.Dy);
		}

		public int Id { get { return cellid; } }
		void SetId(int id)
		{
			this.cellid = id;
		}
		//cell must be immutable
		public Map Map { get { return map; } }

		public int TileCount { get { return tiles.Length; } }

		//enables you to enumerate over each tile in the cell
		public Tile this[int index]{ get{ return tiles[index]; } }

		/// <summary>
		/// Tiles with physics objects, ignorePhysics assets or blocking=false are marked
		/// IgnoreBlockingInfo and leave moveable and visible as they are.
		/// </summary>
		public Tile AddTile(VoxelResource resource, Vector3? offset = null, bool blocking = true)
		{
			Tile q = new Tile(this);
			q.sharedResource = resource;
			q.resource = resource;
			if (offset != null)
				q.tileOffset = (Vector3)offset;
			if (!blocking || q.sharedResource.asset.physicsObject || q.sharedResource.asset.ignorePhysics)
				q.flags |= TileFlags.IgnoreBlockingInfo;
			q.UpdateBounds();
			// The array grows by one on every add, so adding tiles one by one costs a copy each
			// time.
			Array.Resize<Tile>(ref tiles, tiles.Length + 1);
			tiles[tiles.Length - 1] = q;
			UpdateBlocking(q);
			return q;
		}

		/// <summary>
		/// Blocking masks are reset along with the tiles; the tiles themselves are not disposed
		/// here.
		/// </summary>
		public void Clear()
		{
			moveable = TilePart.All;
			visible = TilePart.All;
			tiles = new Tile[] { };
		}

		//update the movement state of a tile.
		void UpdateBlocking(Tile tile)
		{
			//only update when the cell is used for tile rendering caching and it is not an object
			if ((tile.flags & TileFlags.IgnoreBlockingInfo) == 0)
			{
				// Blocking only ever narrows the masks; removing a tile does not widen them until
				// InitializeBlocking is run.
				moveable &= ~tile.resource.blocks;
				visible &= ~tile.resource.hides;
			}
		}

		//performs an action on each tile in the cell that will be intersected by a shape
		public void DoActionOnShape(VoxelModification shape, Action<Tile, IntRect> action)
		{
			foreach (Tile q in tiles)
			{
				if (shape.Intersects(q.bounds))
				{
					VoxelData data = q.resource.voxelData ?? q.sharedResource.voxelData;
					IntRect intersected = q.WorldToVoxelBounds(ref shape.bounds);
					intersected.Clip(data.bounds);
					// Intersections with no extent on x or z are dropped; y is not checked.
					if (intersected.Dx > 0 && intersected.Dz > 0)
						action(q, intersected);
				}
			}
		}
		public void ConvertToParticles(VoxelModification shape, VEParticleSystem system, int downSample, int downSampleFloor, AddParticleHandler action)
		{
			// Layer 0 (the floor) uses a single slice at the shape's near z to produce dust
			// particles instead of per-voxel particles.
			if (mapposition.y == 0)
			{
				DoActionOnShape(shape, (tile, bounds) =>
				{
					VoxelData data = tile.resource.voxelData;
					VoxelSlice slice = data.GetVoxelSlice(0, 0, bounds.z1);

					// The walk is padded by 32 plus the shape size, and its direction is flipped
					// for rotations 2 and 3, so the whole rotated range is covered.
					int difx = 32 + shape.bounds.Dx,
						difz = 32 + shape.bounds.Dz;
					if (tile.rotation == 2)
						difz = -difz;
					else if (tile.rotation == 3)
						difx = -difx;

					int xstart = bounds.x1 - difx;
					int zstart = bounds.z1 - difz;

					Vector3 basepos = tile.VoxelToWorld(bounds.x1, downSample * (bounds.y1 / downSample), bounds.z1) - new UnityEngine.Vector3(
						(bounds.x1 % downSample >= downSample * .5f) ? (-downSample * .7f) : 0,
						0, 
						(bounds.z1 % downSample >= downSample * .5f) ? (-downSample * .7f) : 0);
					basepos -= UnityEngine.Vector3.right * (float)Math.Sqrt(0.9f);
					basepos -= UnityEngine.Vector3.forward * (float)Math.Sqrt(0.9f);

					system.ambientColor = Color.white;


					if (tile.rotation == 0)
						system.AddParticle(.03f, basepos, new Color32(107, 69, 53, 255), 1, new Vector3(0.1f, .6f, 0.1f));

					system.ambientColor = slice.GetColor(bounds.x1, bounds.z1);

					Vector3 pos = basepos;
					// This loop only keeps its last offset; pos ends up at basepos minus
					// (n-1)*0.035 on z.
					for (int i = 0; i < (int)((float)bounds.Dx / 8f); i++)
						pos = basepos + new UnityEngine.Vector3(0, 0, -i * 0.035f);
					system.AddParticle(2.3f, pos, new Color32(191, 135, 97, 255), 0,
						new Vector3(-0.05f, -1.5f, -.05f) + new UnityEngine.Vector3(
						UnityEngine.Random.value - UnityEngine.Random.value, 
						-UnityEngine.Random.value, 0) * .1f);

					XYZ cell_start = new XYZ(xstart, bounds.y1, zstart),
						cell_end = new XYZ(xstart + difx, bounds.y1, zstart + difz);
					XYZ.WalkCells(cell_start, cell_end, (x, y, z) =>
						{
							int shapecolor = slice.GetData(bounds.x1 + x, bounds.z1 + z);

							if (shapecolor != slice.emptyValue)
							{
								system.ambientColor = slice.GetColor(x, bounds.z1 + z);

								Vector3 particlepos = basepos + new UnityEngine.Vector3(
									x * 2 * 0.095f, 0, z * 2 * 0.075f);


								// Only the final sum matters: 0+1+...+6 = 21 steps of 0.2, so
								// particlepos moves 4.2 along z.
								for (int i = 0; i < 7; i++)
									particlepos = particlepos + new Vector3(0, 0, i * 0.2f);
								system.AddParticle(.03f, particlepos, new Color32(191, 135, 97, 255), 0, 
									new Vector3(-0.05f, -1.5f, -.3f) + new UnityEngine.Vector3(
									UnityEngine.Random.value - UnityEngine.Random.value, 
									-UnityEngine.Random.value, 0) * .1f);

							}
						});
				});
			}
			else
				DoActionOnShape(shape, (tile, bounds) =>
				{
					VoxelData data = tile.resource.voxelData;

					//no slicing needed when there is no rotation
					if (tile.rotation == 0)
					{
						for (int x = bounds.x1; x <= bounds.x2; ++x)
							for (int y = bounds.y1; y <= bounds.y2; ++y)
								for (int z = bounds.z1; z <= bounds.z2; ++z)
								{
									int shapecolor = shape.GetColor(x, y, z);

									if (shapecolor != shape.emptyValue)
									{
										Vector3 pos = tile.VoxelToWorld(x, downSample * (y / downSample), z) - new UnityEngine.Vector3(0, y == 0 ? downSample * (downSample * 0.5f) : 0, 0);
										action(this, system, data, x, y, z, ref pos, downSample, downSampleFloor);
									}
								}

					}
					else
					{
						//the starting values for x and z depend on the rotation
						//the extra values are needed so it is guaranteed that we
						//walked the whole range after rotation
						int difx = 32 + shape.bounds.Dx,
							difz = 32 + shape.bounds.Dz;
						if (tile.rotation == 2)
							difz = -difz;
						else if (tile.rotation == 3)
							difx = -difx;

						int xstart = bounds.x1 - difx;
						int zstart = bounds.z1 - difz;

						XYZ cell_start = new XYZ(xstart, bounds.y1, zstart),
							cell_end = new XYZ(xstart + difx, bounds.y2, zstart + difz);
						XYZ.WalkCells( cell_start, cell_end, (x, y, z) =>
						{
							int shapecolor = shape.GetColor(bounds.x1 + x, bounds.y1 + y, bounds.z1 + z);

							if (shapecolor != shape.emptyValue)
							{
								Vector3 pos = tile.VoxelToWorld(bounds.x1 + x, downSample * ((bounds.y1 + y) / downSample), bounds.z1 + z) - new UnityEngine.Vector3((x % downSample < downSample * .5f ? (-downSample * .7f) : 0),
														y == 0 ? downSample * (downSample * 0.33f) : 0, (z % downSample < downSample * .5f) ? (-downSample * .7f) : 0);

								action(this, system, data, bounds.x1 + x, bounds.y1 + y, bounds.z1 + z, ref pos, downSample, downSampleFloor);
							}
						});
					}
				});
		}

		//applies the modification to each tile in the cell that intersects the shape
		public void AddModification(VoxelModification shape)
		{
			DoActionOnShape(shape, (q, b) =>
			{
				q.AddModification(shape);
			});
		}

		//checks if a ray intersects the tiles and returns the closest distance
		public bool IntersectRay(ref Ray ray, float maxDistance, 
			out float distance, out Vector3 normal, bool ignoreProps)
		{
			normal = Vector3.zero;
			// Starting just past maxDistance means any hit at or below maxDistance wins, and no
			// hit leaves dis > maxDistance.
			float dis = maxDistance + 0.001f;
			for (int i = 0; i < tiles.Length; ++i)
			{
				Tile t = tiles[i];

				if (ignoreProps && (t.flags & TileFlags.IgnoreBlockingInfo) != 0)
					continue;

				float outdis;
				Vector3 outnorm;
				if (t.IntersectRay(ref ray, maxDistance, out outdis, out outnorm))
				{
					if (outdis < dis)
					{
						dis = outdis;
						normal = outnorm;
					}
				}
			}
			if (dis > maxDistance)
			{
				distance = -1;
				return false;
			}
			distance = dis;
			return true;
		}

		//check if a bounds does not intersect any part of the tiles
		public bool IsAir(ref Bounds bounds)
		{
			for (int i = 0; i < tiles.Length; ++i)
				if (!tiles[i].IsAir(ref bounds))
					return false;
			return true;
		}

		//remove a tile from the cell
		public void RemoveTile(int iTile)
		{
			Tile d = tiles[iTile];
			// Later tiles shift down one place, so indices above iTile drop by one after removal.
			for (int i = iTile; i < tiles.Length - 1; ++i)
				tiles[i] = tiles[i + 1];
			Array.Resize<Tile>(ref tiles, tiles.Length - 1);
			// Removing a physics object while physics objects are in use does not mark the cell
			// for rebatching.
			if (!ChunkManager.usePhysicsObjects || !d.sharedResource.asset.physicsObject)
				dirty = true;
		}

		//remove the tile from the cell
		public void RemoveTile(Tile tile)
		{
			for (int i = 0; i < tiles.Length; ++i)
				if (tiles[i] == tile)
				{
					RemoveTile(i);
					return;
				}
		}

		//discover the blocking states of all tiles in the cell again.
		internal void InitializeBlocking()
		{
			// Rebuilds the masks from scratch; this is the only way they widen again after a
			// removal.
			moveable = TilePart.All;
			visible = TilePart.All;
			for (int i = 0; i < tiles.Length; i++)
				UpdateBlocking(tiles[i]);
			dirty = false;
		}

		public override int GetHashCode()
		{
			return Id;
		}

		public override string ToString()
		{
			return mapposition.ToString();
		}

		//Enumerates over each tile in the cell
		public IEnumerable<Tile> Enumerate { get { return tiles; } }

		internal void Dispose()
		{
			if(tiles != null)
				foreach (Tile t in tiles)
					t.Dispose();
			// The cell must not be used after Dispose, since TileCount would then throw.
			tiles = null;
			map = null;
			chunk = null;
		}
	}
}
