/*
 * Rebuilds tile meshes on one background worker thread. Push queues a tile and starts the worker
 * on demand. The worker drains the queue, rebuilds the mesh and blocking data of each dirty
 * resource, and marks the tile's chunk dirty, then waits on an event once the queue is empty.
 * Modified voxel data is meshed from a copy held in a buffer shared by all resources of the same
 * size. Stop ends the loop and clears the singleton, and Dispose also waits for the worker before
 * dropping its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using VoxelEngine;
using VoxelEngine.Renderers;
using VoxelEngine.VoxelDataStructures;

namespace TileEngine.TileMap
{
	public class ResourceUpdater
	{
		static ResourceUpdater instance;
		public List<VoxelResource> Resources = new List<VoxelResource>();

		Queue<Tile> remeshingTiles;

		/// <summary>
		/// sync guards starting the worker, and syncqueue guards the queue together with its
		/// signal.
		/// </summary>
		object sync;
		object syncqueue;

		Thread remeshThread;
		bool isalive;
		AutoResetEvent waitRemesh;

		SimpleRenderBuffer renderer;
		GreedySurfaceExtractor extractor;

		//preventing array  instantiation
		Dictionary<int, ArrayVoxelData> voxelDatas;
		private ResourceUpdater()
		{
			sync = new object();
			syncqueue = new object();
			remeshingTiles = new Queue<Tile>();
			renderer = new SimpleRenderBuffer(false, false);
			// Extractor sizes scale with the voxel resolution setting and are twice as tall as
			// wide; a scale of 1 gives 32, 64, 32.
			int quality = (int)(32f * EngineSettings.voxelResolutionScale);
			extractor = new GreedySurfaceExtractor(quality,quality * 2,quality);
			voxelDatas = new Dictionary<int, ArrayVoxelData>();
			waitRemesh = new AutoResetEvent(false);
			isalive = true;
		}

		public static ResourceUpdater Instance
		{
			get
			{
				if (instance == null)
					instance = new ResourceUpdater();
				return instance;
			}
		}

		public static void Dispose()
		{
			if(instance != null)
			{
				instance._Dispose();
				instance = null;
			}
		}

		private void _Dispose()
		{
			Stop();
			// The worker finishes the tile it holds before the fields it uses are cleared.
			if (remeshThread != null)
				remeshThread.Join();
			remeshThread = null;
			renderer = null;
			extractor = null;
			Resources = null;
			voxelDatas = null;
		}

		public static void Stop()
		{
			if (instance == null)
				return;

			// Clearing isalive and signalling wakes a waiting worker so it leaves its loop, while
			// a busy worker finishes its current tile first. Later Push calls on this instance are
			// ignored, and the next Instance access builds a new one.
			instance.isalive = false;
			instance.waitRemesh.Set();
			instance = null;
		}

		//push a tile to the queue, and start the thread
		public void Push(Tile tile)
		{
			if (!isalive)
				return;
			lock (sync)
			{
				// The worker is started when it never ran or has ended, for example after an
				// exception left Run.
				if (remeshThread == null || !remeshThread.IsAlive)
				{
					remeshThread = new Thread(Run);
					remeshThread.Start();
					UnityEngine.Debug.Log("Started remesh thread");
				}
			}
			lock (syncqueue)
			{
				// Enqueue and signal happen under the lock the worker uses to dequeue.
				remeshingTiles.Enqueue(tile);
				waitRemesh.Set();
			}
		}

		//thread control
		void Run()
		{
			try
			{
				while (isalive)
				{
					Tile tile = null;
					lock (syncqueue)
					{
						if (remeshingTiles.Count > 0)
							tile = remeshingTiles.Dequeue();
					}
					if (tile != null)
					{
						// Tiles destroyed while queued are skipped. When the rebuild reports true
						// the tile is destroyed, and its chunk is marked dirty in both cases.
						if ((tile.flags & TileFlags.Destroyed) == 0)
						{
							if (AddMeshToResource(tile, tile.resource))
								tile.Destroyed();
							tile.cell.chunk.dirty = true;
						}
					}
					else
						waitRemesh.WaitOne();
				}
			}
			catch (Exception x)
			{
				// Any exception ends the worker; the next Push starts a new one.
				UnityEngine.Debug.LogException(x);
			}
		}

		private bool AddMeshToResource(Tile tile, VoxelResource resource)
		{
			// Returns true when the tile should be destroyed and false when it stays; a resource
			// that is not dirty is left untouched.
			if (resource == null)
				return true;

			if (resource.voxelData == null)
				return true;

			if (!resource.dirty)
				return false;
			resource.dirty = false;

			bool modifiedData = false;
			VoxelData data = resource.voxelData;

			//Get a place in the memory where we can set the modified voxel data
			ModifiedVoxelData modified = data as ModifiedVoxelData;
			// Modified data is copied, together with its bounds, into a cached buffer of the same
			// size, and the rebuild request is consumed here.
			if (modified != null)
			{
				data = GetReference(data);
				data.bounds = modified.bounds.Clone();
				data.destructableBounds = modified.destructableBounds.Clone();
				modified.CopyTo(data);
				modifiedData = modified.needsRebuild;
				modified.needsRebuild = false;
			}

			//if the bounds update (because of a modification)
			//make a reference and start the task
			if (modifiedData)
				data.UpdateBounds(false);

			// The resource takes copies of the snapshot's bounds, which were recomputed when a
			// rebuild was requested.
			resource.voxelData.bounds = data.bounds.Clone();
			resource.voxelData.destructableBounds = data.destructableBounds.Clone();

			if (modifiedData)
			{
				tile.UpdateBounds();
			}

			renderer.SetOffset(tile.bounds.center);
			// Maps the larger horizontal extent onto resource.scale; a scale of 1 with 32 by 16
			// voxels gives 1 / 32.
			renderer.SetScale(resource.scale / Mathf.Max(resource.voxelData.Dx, resource.voxelData.Dz));

			// An x1 of -1 clears what the resource blocks and hides and reports the tile for
			// destruction without building a mesh.
			if (resource.voxelData.bounds.x1 == -1)
			{
				resource.blocks = TilePart.None;
				resource.hides = TilePart.None;
				return true;
			}
			
			if (resource.name.ToLowerInvariant().StartsWith("floor"))
			{
				renderer.flag = 1;
				renderer.bottomY = 0;
			}
			else if (resource.name.ToLowerInvariant().Contains("dome"))
				renderer.flag = 2;
			else
				renderer.flag = 0;
			// Light data is used only for tiles above layer 0 that take part in blocking.
			extractor.useLightData = tile.cell.mapposition.y > 0 && (tile.flags & TileFlags.IgnoreBlockingInfo) == 0;
			extractor.ExtractSurface(renderer, data, true);
			resource.meshData = renderer.CreateMeshData();

			//calculate what kind of blocking an object applies
			if (modifiedData && tile.cell.mapposition.y > 0 && tile.flags == TileFlags.None)
				VoxelFunctions.GetBlockingInfo(data, out resource.blocks, out resource.hides);

			return false;
		}

		//creates an array with the same size as the data and stores it in a cache
		//the cache is a variable within the resource updater
		private ArrayVoxelData GetReference(VoxelData data)
		{
			// The key packs the three sizes in 8-bit steps; 32 by 64 by 32 gives 32 + 16384 +
			// 2097152 = 2113568. One buffer serves every resource of that size, and only the
			// worker thread reaches this method.
			int hash = data.Dx + (data.Dy << 8) + (data.Dz << 16);
			ArrayVoxelData result;
			if (!voxelDatas.TryGetValue(hash, out result))
				voxelDatas[hash] = result = new ArrayVoxelData(data.Dx, data.Dy, data.Dz);
			return result;
		}
	}
}
