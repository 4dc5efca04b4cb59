/*
 * Unity component that turns voxel assets into meshed VoxelResource entries, cached by lowercase
 * name and by variant. On first use, Init can load every asset under Sprites/VoxelAssets, builds a
 * mesh for each listed resource and indexes them. GetResource returns the base entry, or builds
 * and caches a rotated or mirrored copy, loading unknown names from Resources on demand. buildMesh
 * flattens modified data into a buffer shared per size, then measures its bounds and blocking
 * info. Finally it runs the greedy surface extractor into the entry's mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using VoxelEngine;
using VoxelEngine.Renderers;
using System.Linq;
using VoxelEngine.VoxelDataStructures;
using TileEngine;
using TileEngine.TileMap;
/// <summary>
/// This class manages the voxel resources and optimizes them on loading
/// </summary>
public class VoxelResourceManager : MonoBehaviour
{
    public bool renderBottoms = false;
    public List<VoxelResource> Resources = new List<VoxelResource>();
    /// <summary>
    /// True to auto load resources in the resource folder.
    /// </summary>
    public bool AutoLoad = false;
    /// <summary>
    /// Names already reported as missing, so each one is logged only once.
    /// </summary>
    HashSet<string> loggedMissingNames = new HashSet<string>();
    SimpleRenderBuffer buffer;
    GreedySurfaceExtractor extractor;
    /// <summary>
    /// Reused flattening buffers keyed by grid size, for meshing ModifiedVoxelData.
    /// </summary>
    Dictionary<int, ArrayVoxelData> flattenBuffers;
    private Dictionary<string, VoxelResource> resDict;
    private void Init()
    {
        buffer = new SimpleRenderBuffer(false, false);
        // The extractor is 32×64×32 scaled by the resolution setting; a scale of 1.5 gives
        // 48×96×48.
        int res = (int)(32 * EngineSettings.voxelResolutionScale);
        extractor = new GreedySurfaceExtractor(res, res * 2, res);
        extractor.useLightData = true;
        flattenBuffers = new Dictionary<int, ArrayVoxelData>();
        if (AutoLoad)
        {
            var loadedAssets = UnityEngine.Resources.LoadAll<VoxelAsset>("Sprites/VoxelAssets");
            // An asset already listed in the inspector keeps that entry.
            foreach (var asset in loadedAssets.Where(a => !Resources.Any(r => r.name.ToLowerInvariant() == a.name.ToLowerInvariant())))
                Resources.Add(new VoxelResource
                {
                    asset = asset,
                    facing = TileFacing.North,
                    name =  asset.name,
                    scale = 1
                });
        }
        // Meshes are built before the index exists. resDict being non-null is what GetResource
        // uses to tell that Init has run.
        RebuildAll();
        // ToDictionary throws if two entries share a lowercase name.
        resDict = Resources.ToDictionary(x => x.name.ToLowerInvariant());
    }

    public void OnDestroy()
    {
        ResourceUpdater.Stop();
    }

    public VoxelResource GetResource(string name, TileFacing facing = TileFacing.North, TileMirror mirror = TileMirror.None, bool optimize = true, TileFacing? resourceFacing = null, float resourceScale = 1)
    {
        if (resDict == null)
            Init();
        name = name.ToLowerInvariant();
        VoxelResource baseResource;
        // Joins name, facing, optimize flag and mirror. For example, "crate", North, optimize true
        // and None give "crateNorth1None".
        string variantKey = name + facing + (optimize ? 1 : 0) + mirror;

        if (resourceFacing.HasValue && AutoLoad && resDict.TryGetValue(name, out baseResource))
        {
            // This overrides the stored facing of the shared base entry, which changes the
            // rotation of variants built afterwards. A name not loaded yet takes it when loaded.
            baseResource.facing = resourceFacing.Value;
            baseResource.scale = resourceScale;
        }
        // Only non-North or mirrored requests look up a cached variant here. A North, unmirrored,
        // unoptimized request skips it and builds its variant again on each call.
        if (facing != TileFacing.North || mirror != TileMirror.None)
        {
            if (resDict.TryGetValue(variantKey, out baseResource))
                return baseResource;

        }
        if (!resDict.TryGetValue(name, out baseResource))
        {
            var a = UnityEngine.Resources.Load<VoxelAsset>(name);
            if (a == null)
            {
                if (loggedMissingNames.Add(name))
                    Debug.LogError("Failed to load resource " + name);
                return null;
            }
            baseResource = new VoxelResource
            {
                asset = a,
                facing = resourceFacing.HasValue && AutoLoad ? resourceFacing.Value : TileFacing.North,
                name = name,
                scale = resourceScale
            };
            // A newly loaded base is indexed under its name and meshed with bottoms left out
            // unless renderBottoms is set.
            resDict.Add(name, baseResource);
            buildMesh(baseResource, !renderBottoms);
        }
        if (facing == TileFacing.North && optimize && mirror == TileMirror.None) return baseResource;
        // When the request matches the base's own facing, the base itself is cached under the
        // variant key instead of building a copy.
        if (facing == baseResource.facing && optimize && mirror == TileMirror.None)
        {
            resDict[variantKey] = baseResource;
            return baseResource;
        }
        var result = baseResource.CloneBase();

        // The rotation is the difference between the requested and the stored facing enum values.
        var diff = facing - baseResource.facing;
        result.rotation = diff;
        result.voxelData = baseResource.asset.ToVoxelData(diff, mirror);
        buildMesh(result, optimize);
        resDict[variantKey] = result;
        return result;
    }





    private void RebuildAll()
    {
        foreach (var t in Resources)
        {

            buildMesh(t, !renderBottoms);
        }
    }

    private void buildMesh(VoxelResource t, bool optimize)
    {
        // The first build takes voxel data from the asset; an entry with neither data nor asset is
        // left without a mesh.
        if (t.voxelData == null)
        {
            if (t.asset == null)
                return;
            t.voxelData = t.asset.ToVoxelData();
        }


        // Fits the larger of width and depth to t.scale: a 32-wide, 16-deep model at scale 1 gets
        // 1/32 per voxel.
        float scale = t.scale / Mathf.Max(t.voxelData.Dx, t.voxelData.Dz);
        buffer.SetScale(scale);
        // Bottom faces are drawn when optimizing is off or renderBottoms is set; with physics
        // objects enabled, the asset's flag replaces this below.
        buffer.renderBottom = !optimize || renderBottoms;
        var data = t.voxelData;
        if (data is ModifiedVoxelData)
        {
            // The buffer is shared by every resource of the same size, so its contents hold only
            // until the next build of that size.
            data = GetFlattenBuffer(t.voxelData);
            ((ModifiedVoxelData)t.voxelData).CopyTo(data);
        }
        // Bounds are recomputed from the full grid, so the mesh centre follows the occupied box.
        data.UpdateBounds(true);
        VoxelFunctions.GetBlockingInfo(data, out t.blocks, out t.hides);
        // Name substrings choose the buffer flag: 1 for spriteonly or flatlayer, 2 for
        // floatingitem, otherwise 0. bottomY is set only in the first case and otherwise keeps its
        // last value.
        if (t.name.ToLowerInvariant().Contains("spriteonly") || t.name.ToLowerInvariant().Contains("flatlayer"))
        {
            buffer.flag = 1;
            buffer.bottomY = 0;   
        }
        
        else if (t.name.ToLowerInvariant().Contains("floatingitem"))
        {
            buffer.flag = 2;
        }
        else
            buffer.flag = 0;
        if (ChunkManager.usePhysicsObjects)
            buffer.renderBottom = t.asset.physicsObject;
        extractor.ExtractSurface(buffer, data);
        if (t.mesh == null)
            t.mesh = new Mesh();
        buffer.UpdateMesh(t.mesh);

        var volume = new Vector3(data.bounds.Dx, data.bounds.Dy, data.bounds.Dz) * scale * 0.5f;
        // The centre of the occupied box in mesh units: bounds starting at x1 = 4 with Dx 8 at
        // scale 1/32 give 0.125 + 0.125 = 0.25.
        t.centerOffset = new Vector3(data.bounds.x1, data.bounds.y1, data.bounds.z1) * scale + volume;

    }

    private ArrayVoxelData GetFlattenBuffer(VoxelData baseData)
    {
        // Packs the three sizes into 8-bit fields: 32×64×32 gives (32·256 + 64)·256 + 32 =
        // 2113568.
        int hash = (((baseData.Dx << 8) + baseData.Dy) << 8) + baseData.Dz;
        ArrayVoxelData result;
        if (!flattenBuffers.TryGetValue(hash, out result))
            flattenBuffers[hash] = result = new ArrayVoxelData(baseData.Dx, baseData.Dy, baseData.Dz);

        return result;
    }
}
