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
			Tile tile = new Tile(this);
			tile.sharedResource = resource;
			tile.resource = resource;
			if (offset != null)
				tile.tileOffset = (Vector3)offset;
			if (!blocking || tile.sharedResource.asset.physicsObject || tile.sharedResource.asset.ignorePhysics)
				tile.flags |= TileFlags.IgnoreBlockingInfo;
			tile.UpdateBounds();
			// The array grows by one on every add, so adding tiles one by one costs a copy each
			// time.
			Array.Resize<Tile>(ref tiles, tiles.Length + 1);
			tiles[tiles.Length - 1] = tile;
			UpdateBlocking(tile);
			return tile;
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
			foreach (Tile tile in tiles)
			{
				if (shape.Intersects(tile.bounds))
				{
					VoxelData data = tile.resource.voxelData ?? tile.sharedResource.voxelData;
					IntRect intersected = tile.WorldToVoxelBounds(ref shape.bounds);
					intersected.Clip(data.bounds);
					// Intersections with no extent on x or z are dropped; y is not checked.
					if (intersected.Dx > 0 && intersected.Dz > 0)
						action(tile, intersected);
				}
			}
		}
		public void ConvertToParticles(VoxelModification shape, VEParticleSystem system, int downSample, int downSampleFloor, AddParticleHandler action)
		{
			// Layer 0 (the floor) samples with its own step.
			DoActionOnShape(shape, (tile, bounds) =>
				tile.ConvertToParticles(shape, bounds, system, mapposition.y == 0 ? downSampleFloor : downSample, action));
		}

		//applies the modification to each tile in the cell that intersects the shape
		public void AddModification(VoxelModification shape)
		{
			DoActionOnShape(shape, (tile, bounds) =>
			{
				tile.AddModification(shape);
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
				if (t.Intersect(ref ray, maxDistance, out outdis, out outnorm))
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
			Tile removed = tiles[iTile];
			// Later tiles shift down one place, so indices above iTile drop by one after removal.
			for (int i = iTile; i < tiles.Length - 1; ++i)
				tiles[i] = tiles[i + 1];
			Array.Resize<Tile>(ref tiles, tiles.Length - 1);
			// Removing a physics object while physics objects are in use does not mark the cell
			// for rebatching.
			if (!ChunkManager.usePhysicsObjects || !removed.sharedResource.asset.physicsObject)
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
					t.Destroy();
			// The cell must not be used after Dispose, since TileCount would then throw.
			tiles = null;
			map = null;
			chunk = null;
		}
	}
}
