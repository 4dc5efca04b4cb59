/*
 * Stamps named voxel templates into a Map. GetResource finds a template by name, ignoring case, in
 * a dictionary built from the Resources list on first use. It logs and returns null when the name
 * or its asset is missing. CopyToMap resolves each template tile to a voxel resource facing the
 * rotated way. It passes that resource to a base TileCreateFunction that adds the tile to the map
 * at the offset, wrapped at most once by a quarter-turn remap.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.TileEngine;
using TileEngine;
using TileEngine.TileMap;
using UnityEngine;

public class TemplateResourceManager : MonoBehaviour
{
    /// <summary>
    /// Places one template tile: x, y, z is its cell inside the template, dx and dz the footprint,
    /// and the three floats its sub-cell offset. It returns the tile added to the map.
    /// </summary>
    private delegate TileEngine.TileMap.Tile TileCreateFunction(int x, int y, int z, int dx, int dz, float xoffset, float yoffset, float zoffset, VoxelResource resource);

    public VoxelResourceManager voxelResourceManager;
    /// <summary>
    /// Built on the first GetResource call. ToDictionary throws on two names that differ only in
    /// case, and later edits to Resources are not picked up.
    /// </summary>
    private Dictionary<string, TemplateResource> dictionary;

    public List<TemplateResource> Resources = new List<TemplateResource>();

    private void Initialize()
    {
        dictionary = Resources.ToDictionary(p => p.name.ToLowerInvariant());
    }
    public TemplateAsset GetResource(string name)
    {
        if (dictionary == null) Initialize();
        TemplateResource vr;
        if (!dictionary.TryGetValue(name.ToLowerInvariant(), out vr))
        {
            Debug.LogError("Template not found: " + name + " use importer to add to database");
            return null;
        }
        if (vr.asset == null)
        {
            Debug.LogError("Missing template resource: " + name + " use importer to add to database");
            return null;
        }
        return vr.asset;
    }

    public void CopyToMap(Map map, string name, int rotate, Vector3 offset)
    {
        var asset = GetResource(name);
        if (asset == null)
        {
            return;
        }

        // Does nothing more when GetResource returned null, so a missing template only produces
        // the logged error.
        CopyToMap(map, asset, rotate, offset);
    }

    public void CopyToMap(Map map, TemplateAsset asset, int rotate, Vector3 offset)
    {
        // The casts truncate toward zero, so an offset of 2.7 lands at cell 2.
        int xoffset = (int)offset.x;
        int yoffset = (int)offset.y;
        int zoffset = (int)offset.z;
        var tileCreateFunction = GetTileCreateFunction(map, xoffset, yoffset, zoffset);
        // Any rotate other than 1, 2 or 3 leaves the template unrotated.
        switch (rotate)
        {
            case 1:
                tileCreateFunction = GetTileRotated90(tileCreateFunction);
                break;
            case 2:
                tileCreateFunction = GetTileRotated180(tileCreateFunction);
                break;
            case 3:
                tileCreateFunction = GetTileRotated270(tileCreateFunction);
                break;
        }
        // Cells are stored with the dx axis fastest, then dy, then dz.
        for (int y = 0; y < asset.dy; y++)
        {
            for (int z = 0; z < asset.dz; z++)
            {
                for (int x = 0; x < asset.dx; x++)
                {
                    // With dx 4 and dy 2, cell (1, 1, 2) is at index 1 + 4 + 16 = 21.
                    var cell = asset.cells[x + y * asset.dx + z * asset.dx * asset.dy];
                    foreach (var tile in cell.tiles)
                    {
                        VoxelResource resource = null;
                        var facing = tile.facing;
                        // A tile with no stored facing borrows the facing of its default resource,
                        // so it can still be turned below.
                        if (facing == TileFacing.None)
                        {
                            resource = voxelResourceManager.GetResource(tile.tile, facing, tile.mirror, true, tile.resourceFacing, tile.resourceScale);
                            if (resource != null)
                            {
                                facing = resource.facing;
                            }
                        }
                        if (facing != TileFacing.None)
                        {
                            // Adds rotate quarter turns and wraps within 1 to 4. Facing 4 with
                            // rotate 1 gives (4 + 1 - 1) % 4 + 1 = 1, and rotate 0 leaves any of 1
                            // to 4 unchanged.
                            facing = (TileFacing)(((int)facing + rotate - 1) % 4 + 1);
                        }
                        // Looks the resource up again only when the rotated facing differs from
                        // the one already found.
                        if (resource == null || resource.facing != facing)
                        {
                            resource = voxelResourceManager.GetResource(tile.tile, facing, tile.mirror, true, tile.resourceFacing, tile.resourceScale);
                        }
                        if (resource == null)
                        {
                            Debug.LogError("Missing resource: " + tile.tile + " use importer to add to database");
                            continue;
                        }
                        // Each stored offset becomes 0.5 minus itself, so 0.5 turns into 0 and 0.2
                        // into 0.3. The rotation wrappers then swap or negate these values.
                        var newTile = tileCreateFunction(x, y, z, asset.dx, asset.dz, 0.5f - tile.offset.x, 0.5f - tile.offset.y, 0.5f - tile.offset.z, resource);
                        newTile.groupId = tile.groupId;
                    }
                }
            }
        }
    }

    private static TileCreateFunction GetTileCreateFunction(Map map, int xoff, int yoff, int zoff)
    {
        return (int x, int y, int z, int dx, int dz, float xoffset, float yoffset, float zoffset, VoxelResource resource) =>
        {
            return map[xoff + x, yoff + y, zoff + z].AddTile(resource, new Vector3(xoffset, yoffset, zoffset));
        };
    }

    /// <summary>
    /// Maps (x, z) to (z, dx - x - 1). With dx 3 and dz 2, cell (0, 1) goes to (1, 2).
    /// </summary>
    private static TileCreateFunction GetTileRotated90(TileCreateFunction function)
    {
        return (int x, int y, int z, int dx, int dz, float xoffset, float yoffset, float zoffset, VoxelResource resource) =>
        {
            // Turns like VoxelFunctions.Rotate90: a dx by dz footprint covers dz by dx cells.
            return function(z, y, dx - x - 1, dz, dx, zoffset, yoffset, -xoffset, resource);
        };
    }

    /// <summary>
    /// Mirrors both axes. With dx 3 and dz 2, cell (0, 0) goes to (2, 1), and the x and z offsets
    /// flip sign.
    /// </summary>
    private static TileCreateFunction GetTileRotated180(TileCreateFunction function)
    {
        return (int x, int y, int z, int dx, int dz, float xoffset, float yoffset, float zoffset, VoxelResource resource) =>
        {
            return function(dx - x - 1, y, dz - z - 1, dx, dz, -xoffset, yoffset, -zoffset, resource);
        };
    }

    /// <summary>
    /// Maps (x, z) to (dz - z - 1, x) and swaps dx and dz. With dz 2, cell (0, 0) goes to (1, 0).
    /// </summary>
    private static TileCreateFunction GetTileRotated270(TileCreateFunction function)
    {
        return (int x, int y, int z, int dx, int dz, float xoffset, float yoffset, float zoffset, VoxelResource resource) =>
        {
            return function(dz - z - 1, y, x, dz, dx, -zoffset, yoffset, xoffset, resource);
        };
    }
}
