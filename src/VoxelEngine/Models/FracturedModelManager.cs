/*
 * Manages fracture debris. It keeps a fixed pool of inactive GameObjects, each with a renderer,
 * rigidbody, its own mesh and a collider. It also keeps a table of fracture generators looked up
 * by name, with links to smaller and larger variants. Fracturize hands each map cell a shape
 * touches to FractureCell. CreateFracturedModel turns an exploder's voxels into a mesh on the next
 * pool object, sets its collider, mass and drag, and activates it. Pool slots are reused in a
 * ring, so once all are taken the oldest piece is moved and rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TileEngine;
using VoxelEngine.FractureGenerators;
using TileEngine.TileMap;
using VoxelEngine.VoxelDataStructures;
using VoxelEngine.Renderers;

namespace VoxelEngine.Models
{
	public partial class FracturedModelManager
	{
		/// <summary>
		/// Static, so every manager shares it. SetMaxModels sets it to whether the new maximum is
		/// nonzero, and an equal size returns after only this update.
		/// </summary>
		public static bool Enabled=true;
		/// <summary>
		/// These sizes are scaled by voxelResolutionScale and truncated in the constructor; for
		/// example, 24 at scale 0.5 becomes 12.
		/// </summary>
		private int defaultSizeX = 24;
		private int defaultSizeY = 48;
		private int defaultSizeZ = 24;
		
		private GameObject[] pool;
		private ArrayVoxelData voxelData;
		private int currentPoolIndex;
		
		private Map map;
		private GreedySurfaceExtractor extractor;
		private SimpleRenderBuffer buffer;
		private Material material;
		private FractureDirector director;
		private ClustersFes5FractureGenerator clusters;
		private float volumeScale;
		
		private Dictionary<string, IFractureGenerator> fractureGenerators;
		private Dictionary<string, string> smallerFractureGenerators;
		private Dictionary<string, string> largerFractureGenerators;
		private bool useMeshColliders=true;

		public FracturedModelManager (Map map, Material material, int maxModels=500)
		{
			this.defaultSizeX = (int)(this.defaultSizeX*EngineSettings.voxelResolutionScale);
			this.defaultSizeY = (int)(this.defaultSizeY*EngineSettings.voxelResolutionScale);
			this.defaultSizeZ = (int)(this.defaultSizeZ*EngineSettings.voxelResolutionScale);

			// The cube of the resolution scale, so cell volumes and masses keep their size in
			// world terms. At scale 2 it is 8.
			volumeScale = EngineSettings.voxelResolutionScale*EngineSettings.voxelResolutionScale*EngineSettings.voxelResolutionScale;
			pool = new GameObject[maxModels];
			this.material = material;
			this.map = map;

			fractureGenerators = new Dictionary<string, IFractureGenerator>(StringComparer.OrdinalIgnoreCase);
			smallerFractureGenerators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			largerFractureGenerators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			extractor = new GreedySurfaceExtractor(defaultSizeX, defaultSizeY, defaultSizeZ);
			director = new FractureDirector(this, defaultSizeX, defaultSizeY, defaultSizeZ);
			voxelData = new ArrayVoxelData(defaultSizeX, defaultSizeY, defaultSizeZ);
			clusters = new ClustersFes5FractureGenerator(this, defaultSizeX, defaultSizeY, defaultSizeZ);
			buffer = new SimpleRenderBuffer(false, true);
			// Each generator computes its cells in its own constructor. The names chain the stone
			// generators from Stoned through Stoneder to Stonedest, and Woddden Chest steps down
			// to Smallwood.
			RegisterFracturer("Smallwood", new SmallWoodFracturer (defaultSizeX, defaultSizeY, defaultSizeZ, 40*volumeScale));
			RegisterFracturer("Woddden Chest", new WoodFracturer (defaultSizeX, defaultSizeY, defaultSizeZ, 400*volumeScale), "Smallwood");
			RegisterFracturer("Stoned", new StoneFracturer (defaultSizeX, defaultSizeY, defaultSizeZ, 50*volumeScale), null, "Stoneder");
			RegisterFracturer("Stoneder", new StoneFracturer (defaultSizeX, defaultSizeY, defaultSizeZ, 1600*volumeScale), "Stoned", "Stonedest");
			RegisterFracturer("Stonedest", new StoneFracturer (defaultSizeX, defaultSizeY, defaultSizeZ, 4000*volumeScale), "Stoneder");
			// The pool array already has maxModels empty slots, so starting at 0 fills all of
			// them.
			ExpandPool(0);
		}

		public void Disable()
		{
			SetMaxModels(0);
		}

		public void SetMaxModels(int max)
		{
			Enabled = max!=0;
			int length = pool.Length;
			if (length == max)
				return;

			if (max < length)
			{
				// Objects being removed are destroyed with their meshes.
				for (int i = max; i < pool.Length; ++i)
				{
					UnityEngine.Object.Destroy(pool[i].GetComponent<MeshFilter>().sharedMesh);
					UnityEngine.Object.Destroy(pool[i]);
				}
			}

			Array.Resize(ref pool, max);

			if (max > length)
				ExpandPool(length);

			if (currentPoolIndex >= max)
				currentPoolIndex = 0;
		}

		public void SetUseMeshColliders(bool value)
		{
			if (value == useMeshColliders)
				return;
			useMeshColliders = value;

			// Switching hides every pooled object. Each one gets the other collider the next time
			// CreateFracturedModel reuses it.
			foreach (GameObject go in pool)
				go.SetActive(false);
		}

		private void ExpandPool(int pos)
		{
			GameObject go;
			// All pooled objects are parented under one shared object named FractureModels, which
			// is found or created here.
			GameObject fracParent = GameObject.Find("FractureModels");
			if (fracParent == null)
				fracParent = new GameObject("FractureModels");
			
			for (int i = pos; i < pool.Length; ++i)
			{
				go = new GameObject("c"+i);
				go.transform.parent = fracParent.transform;
				MeshRenderer mr = go.AddComponent<MeshRenderer>();
				Rigidbody rb = go.AddComponent<Rigidbody>();
				MeshFilter mf= go.AddComponent<MeshFilter>();
				MeshCollider mc;
				// Only objects built while mesh colliders are on get a collider here;
				// CreateFracturedModel adds a missing one later.
				if (useMeshColliders)
				{
					mc = go.AddComponent<MeshCollider>();
					mc.convex = true;
				}

				rb.interpolation = RigidbodyInterpolation.None;
				rb.mass = 10f;
				rb.useGravity = true;
				rb.drag = 0.5f;
				Mesh mesh = new Mesh();
				mr.sharedMaterial = material;
				pool[i] = go;
				mf.sharedMesh = mesh;
				go.SetActive(false);
			}
		}

		/// <summary>
		/// Registers the fracturer to be used by the system.
		/// </summary>
		/// <param name="name">Fracturer name. The same used by the asset file when indicating which fracturer to use</param>
		/// <param name="generator">Generator.</param>
		/// <param name="smallerName">Smaller fracturer to be used when the fracture size shrinks the models</param>
		/// <param name="LargerName">Larger fracture name to be used when the fracture size is set to larger</param>
		public void RegisterFracturer (string name, IFractureGenerator generator, string smallerName = null, string LargerName = null)
		{
			// Names are compared without regard to case.
			smallerFractureGenerators[name] = smallerName??name;
			// A missing smaller or larger name links the fracturer to itself, so a size change
			// keeps the same generator.
			largerFractureGenerators[name] = LargerName??name;
			fractureGenerators[name] = generator;
		}

		/// <summary>
		/// Fracturize the specified shape.
		/// </summary>
		/// <param name="shape">The shape to fracture.</param>
		/// <param name="size">Size of the resulting fractures.</param>
		public GameObject[] Fracturize (VoxelModification shape, FractureSize size = FractureSize.Normal, bool changeShapeToFractures = false)
		{
			List<GameObject> fracturedObjects = new List<GameObject>();
			// The list is passed to FractureCell for each map cell that map.DoActionOnShape yields
			// for the shape, and is returned as an array afterwards.
			map.DoActionOnShape(shape, delegate(MapCell c) {
				FractureCell(c, shape, size, changeShapeToFractures, fracturedObjects);
			});

			return fracturedObjects.ToArray();
		}

		private void FractureSegment(Tile tile, VoxelData voxelData, VoxelModification shape, IntRect bounds)
		{
			bounds.ForEach(CreateSegmentHandler(tile, voxelData, shape));
		}

		private void UpdateLighting(Tile mt, VoxelData vd)
		{
			// Tiles whose map cell has y position 0 keep their lighting. Otherwise the light data
			// is refreshed, then the surroundings, then the light data with the tile.
			if (mt.cell.mapposition.y == 0)
				return;
			
			director.UpdateLightData(vd);
			director.UpdateSurroundings(mt, vd);
			director.UpdateLightData(mt, vd);
		}

		private VoxelAssetFracture[] GetFractureParts(Tile t)
		{

			// Scale bounds if necessesary
			VoxelAssetFracture[] assetFracs = t.resource.asset.fractureParts;
			// Read as (scale 1 and no rotation) or no parts. In those cases the asset's own array
			// is returned, not a copy.
			if (EngineSettings.voxelResolutionScale == 1f && t.resource.rotation == 0 || assetFracs.Length == 0)
				return t.resource.asset.fractureParts;

			VoxelAssetFracture[] outFracs = new VoxelAssetFracture[assetFracs.Length];
			IntRect bounds;
			for (int l = 0; l < assetFracs.Length; ++l)
			{
				bounds = assetFracs[l].bounds.Clone();
				// Each coordinate is scaled and truncated, so at scale 0.5 a range of 5..9 becomes
				// 2..4.
				bounds.x1 = (int)(bounds.x1 * EngineSettings.voxelResolutionScale);
				bounds.y1 = (int)(bounds.y1 * EngineSettings.voxelResolutionScale);
				bounds.z1 = (int)(bounds.z1 * EngineSettings.voxelResolutionScale);
				bounds.x2 = (int)(bounds.x2 * EngineSettings.voxelResolutionScale);
				bounds.y2 = (int)(bounds.y2 * EngineSettings.voxelResolutionScale);
				bounds.z2 = (int)(bounds.z2 * EngineSettings.voxelResolutionScale);
				
				outFracs[l] = new VoxelAssetFracture(){
					fracturer=assetFracs[l].fracturer,
					bounds = RotateBounds(t.resource.rotation, bounds, t.resource.voxelData.Dx, t.resource.voxelData.Dy, t.resource.voxelData.Dz)
				};
			}
			return outFracs;
		}

		private IntRect RotateBounds(int rotation, IntRect bounds, int dx, int dy, int dz)
		{
			// Adding 4 maps rotations -4..-1 onto 0..3, so -1 acts as 3. Height is never changed.
			switch((rotation+4)%4)
			{
			case 0:
				return bounds;
			case 1:
				// A quarter turn: the new x comes from z, and the new z is x mirrored across dx.
				// With dx 24, x 0..3 becomes z 20..23.
				return new IntRect(bounds.z1, bounds.y1, dx-bounds.x2-1, bounds.z2, bounds.y2, dx-bounds.x1-1);
			case 2:
				return new IntRect(dx-bounds.x2-1, bounds.y1, dz-bounds.z2-1, dx-bounds.x1-1, bounds.y2, dz-bounds.z1-1);
			case 3:
				return new IntRect(dz-bounds.z2-1, bounds.y1, bounds.x1, dz-bounds.z1-1, bounds.y2, bounds.x2);
			}
			
			return null;
		}

		private IFractureGenerator GetFractureGenerator(string name, FractureSize size)
		{
			switch(size)
			{
			case FractureSize.Larger:
				// Larger and Smaller follow the links and throw KeyNotFoundException for an
				// unregistered name. An unknown final name returns null.
				name = largerFractureGenerators[name];
				break;
			case FractureSize.Smaller:
				name = smallerFractureGenerators[name];
				break;
			}
			IFractureGenerator frac;
			fractureGenerators.TryGetValue(name, out frac);
			return frac;
		}

		internal GameObject CreateFracturedModel(Vector3 loc, Exploder exploder, float scale)
		{
			buffer.SetScale(scale);
			extractor.ExtractSurface(buffer, exploder, true, null);
			// No faces means no object: the pool slot is not used and the index does not move.
			if (buffer.FaceCount == 0)
				return null;
			

			GameObject go = pool[currentPoolIndex];
			MeshFilter mf = go.GetComponent<MeshFilter>();
			Rigidbody rb = go.rigidbody;
			Mesh mesh = mf.sharedMesh;
			pool[currentPoolIndex].transform.localPosition = loc;
			buffer.UpdateMesh(mesh);

			MeshCollider mc = go.GetComponent<MeshCollider>();
			BoxCollider bc = go.GetComponent<BoxCollider>();
			if (useMeshColliders)
			{
				if (mc == null)
				{
					mc = go.AddComponent<MeshCollider>();
					mc.convex = true;
				}
				if (bc != null)
						bc.enabled = false;
				// Setting null first makes the collider rebuild from the changed mesh, which
				// assigning the same mesh again would not.
				mc.sharedMesh = null;
				mc.sharedMesh = mesh;
				mc.enabled = true;
			}
			else
			{
				if (mc != null)
					mc.enabled = false;
				if (bc == null)
					bc = go.AddComponent<BoxCollider>();
				// Bounds are inclusive, so each side adds one; x from 2 to 5 makes the box 4 wide
				// before scaling.
				bc.size = new Vector3(exploder.bounds.x2-exploder.bounds.x1+1, exploder.bounds.y2-exploder.bounds.y1+1, exploder.bounds.z2-exploder.bounds.z1+1)*scale;
				bc.enabled = true;
			}
			// Mass is bond count times mass per volume, divided by volumeScale. For example, 100
			// bonds of stone at 0.15 weigh 15 at scale 1 and 1.875 at scale 2.
			rb.mass = exploder.GetBondCount()*exploder.GetFractureGenerator().MassPerVolume/volumeScale;
			rb.drag = exploder.GetFractureGenerator().Drag;

			// The ring moves on, so with 500 slots the 501st piece takes the object from slot 0.
			currentPoolIndex = (currentPoolIndex+1)%pool.Length;
			go.transform.localRotation = Quaternion.identity;
			rb.velocity = Vector3.zero;
			go.SetActive(true);
			return go;
		}
	}
}
