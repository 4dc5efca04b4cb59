/*
 * Stores a voxel model as a flat colour array cropped to its content bounds, indexed x + z*Dx +
 * y*Dx*Dz relative to those bounds. It also holds a per-column heightmap, named parts and fracture
 * parts. ReadVoxelData packs a VoxelData into these fields. The ToVoxelData overloads unpack the
 * whole model or a single part into a new ArrayVoxelData and can rotate, mirror or shade it on the
 * way. Shading works on a copy, so the stored array is left as it is.
 */
using System;
using UnityEngine;
using VoxelEngine;
using TileEngine;
using System.Linq;

/// <summary>
/// Storage asset for parsed voxel data.
/// </summary>
[Serializable]
public class VoxelAsset : ScriptableObject
{
    [SerializeField][HideInInspector]
	public int dx;
    [HideInInspector][SerializeField]
    public int dy;
    [HideInInspector][SerializeField]
    public int dz;

    /// <summary>
    /// Storage asset for voxel data, expected to be sized dimensions.
    /// </summary>
    [SerializeField][HideInInspector]
	public int[] data;
    [SerializeField][HideInInspector]
    private byte[] heightmap;

    /// <summary>
    /// Bounds of actual content in voxel data.
    /// </summary>
    [SerializeField][HideInInspector]
    public IntRect bounds;

    [SerializeField][HideInInspector]
    public VoxelAssetPart[] parts;
    [SerializeField][HideInInspector]
    public VoxelAssetFracture[] fractureParts;

    [SerializeField]
    public bool physicsObject;
    [SerializeField]
    public bool ignorePhysics;

    public VoxelAsset()
    {
    }

    public void OnEnable()
    {
        // An asset with no data gets an empty 24 by 48 by 24 volume and no parts.
        if (data == null)
        {
            dx = dz = 24;
            dy = 48;
            data = new int[dx*dy*dz];
            heightmap = new byte[dx*dz];
            parts = new VoxelAssetPart[0];
        }

        if (fractureParts == null)
        {
            fractureParts = new VoxelAssetFracture[0];
        }
    }

    public void ReadVoxelData(VoxelData data)
    {
        // dx, dy and dz keep the full volume size, while data and heightmap cover only the content
        // bounds.
        dx = data.Dx;
        dy = data.Dy;
        dz = data.Dz;

        data.UpdateBounds(true);
        bounds = data.bounds;

        this.data = new int[bounds.Dx*bounds.Dy*bounds.Dz];
        this.heightmap = new byte[bounds.Dx*bounds.Dz];

        bounds.RelativeForEach((x, y, z) =>
        {
            // Example: with bounds Dx 10 and Dz 8, relative voxel (3,2,5) is stored at 3 + 5*10 +
            // 2*80 = 213.
            this.data[x + (z*bounds.Dx) + (y*bounds.Dx*bounds.Dz)] = data.GetData(x + bounds.x1, y + bounds.y1, z + bounds.z1);
        });

        for (int x = 0; x < bounds.Dx; ++x)
        {
            for (int z = 0; z < bounds.Dz; ++z)
            {
                this.heightmap[x + (z * bounds.Dx)] = (byte)data.GetHeight(x + bounds.x1, z + bounds.z1);
            }
        }
    }

    public VoxelData ToVoxelData(VoxelAssetPart part, bool excludePreviousParts = false, bool autoshade = false)
    {
        // Shift is true, so the part's min corner maps to 0,0,0 in a target box sized to the part.
        VoxelData voxelData = ToVoxelData(part.bounds, 0, TileMirror.None,
            new IntRect(0, 0, 0, part.bounds.x2 - part.bounds.x1, part.bounds.y2 - part.bounds.y1, part.bounds.z2 - part.bounds.z1),
            true, autoshade);
        if (!excludePreviousParts) {
            return voxelData;
        }
        for (int i = 0; parts != null && i < parts.Length; i++)
        {
            VoxelAssetPart other = parts[i];
            // Parts are compared by reference. Only parts listed before this one are cleared from
            // the result; if the part is not in the list, every part's overlap is cleared.
            if (other == part)
            {
                break;
            }
            IntRect otherBounds = other.bounds.Clone();
            otherBounds.Clip(part.bounds);

            otherBounds.ForEach(delegate(int x, int y, int z)
            {
                voxelData.SetData(x - part.bounds.x1, y - part.bounds.y1, z - part.bounds.z1, 0);
            });
        }
        return voxelData;
    }

    public VoxelData ToVoxelData(int rotate = 0, TileMirror mirror = TileMirror.None, bool autoshade = false)
    {
        // Without stored bounds the whole dx by dy by dz volume is used.
        if (bounds == null)
        {
            bounds = new IntRect(0, 0, 0, dx - 1, dy - 1, dz - 1);
        }

        VoxelData voxelData = ToVoxelData(bounds, rotate, mirror, new IntRect(0, 0, 0, dx - 1, dy - 1, dz - 1), false, autoshade);
        if (EngineSettings.voxelResolutionScale == 1f)
        {
            return voxelData;
        }

        // Each dimension is multiplied and truncated to int, so scale 2 turns 24 by 48 by 24 into
        // 48 by 96 by 48.
        VoxelEngine.VoxelDataStructures.ArrayVoxelData scaled = new VoxelEngine.VoxelDataStructures.ArrayVoxelData(
            (int)(voxelData.Dx * EngineSettings.voxelResolutionScale),
            (int)(voxelData.Dy * EngineSettings.voxelResolutionScale),
            (int)(voxelData.Dz * EngineSettings.voxelResolutionScale));
        voxelData.CopyTo(scaled,
            new IntRect(0, 0, 0, voxelData.Dx - 1, voxelData.Dy - 1, voxelData.Dz - 1),
            new IntRect(0, 0, 0, scaled.Dx - 1, scaled.Dy - 1, scaled.Dz - 1));
        return scaled;
    }

    public VoxelData ToVoxelData(TileFacing facing, TileMirror mirror, bool autoshade = false)
    {
        // Turns a facing into a rotation count: facing 1 gives 3, and facing 0 gives 8 % 4 = 0.
        int rotation = ((4 - (int)facing) + 4) % 4;
        return ToVoxelData(rotation, mirror, autoshade);
    }

    VoxelData ToVoxelData(IntRect sourceBounds, int rotate, TileMirror mirror, IntRect targetBounds, bool shift, bool autoshade)
    {
        int shiftx = 0;
        int shifty = 0;
        int shiftz = 0;

        if (shift)
        {
            shiftx = targetBounds.x1 - sourceBounds.x1;
            shifty = targetBounds.y1 - sourceBounds.y1;
            shiftz = targetBounds.z1 - sourceBounds.z1;
        }

        VoxelFunctions.SetData applyvoxels;

        VoxelEngine.VoxelDataStructures.ArrayVoxelData voxelData;
        // Odd rotations turn the x/z footprint by 90 degrees, so the target swaps Dx and Dz.
        if((rotate & 1) == 1)
        {
            voxelData = new VoxelEngine.VoxelDataStructures.ArrayVoxelData(targetBounds.Dz, targetBounds.Dy, targetBounds.Dx);
        }
        else
        {
            voxelData = new VoxelEngine.VoxelDataStructures.ArrayVoxelData(targetBounds.Dx, targetBounds.Dy, targetBounds.Dz);
        }

        //Apply the change to the copied data. this.data should be inmutated
        int[] dataCopy = new int[data.Length];
        Array.Copy(data, dataCopy, data.Length);

        if (autoshade)
        {
            VoxelAssetPart autoShadePart = parts.FirstOrDefault(p => p.name.ToLowerInvariant() == "shade");
            if (autoShadePart != null)
            {
                Shade(dataCopy, autoShadePart, sourceBounds);
            }
        }

        applyvoxels = VoxelFunctions.SetValueOn(voxelData);
        // Only one 4 is added, so -1 becomes 3, but values below -4 stay negative and match no
        // case, giving no rotation.
        if (rotate < 0)
        {
            rotate += 4;
        }
        switch (rotate % 4)
        {
            case 1:
                applyvoxels = VoxelFunctions.Rotate90(applyvoxels);
                break;
            case 2:
                applyvoxels = VoxelFunctions.Rotate180(applyvoxels);
                break;
            case 3:
                applyvoxels = VoxelFunctions.Rotate270(applyvoxels);
                break;
        }

        // The flips wrap the rotation, so a flip remaps coordinates before the rotation does.
        if ((mirror & TileMirror.FlipX) != 0)
        {
            applyvoxels = VoxelFunctions.Flipped(applyvoxels);
        }

        if ((mirror & TileMirror.FlipZ) != 0)
        {
            applyvoxels = VoxelFunctions.Mirrored(applyvoxels);
        }

        int rowSize = this.bounds.Dx;
        int planeSize = this.bounds.Dx*this.bounds.Dz;

        sourceBounds.ForEach((x, y, z) =>
        {
            // Source coordinates are absolute, so they are made relative to the stored bounds to
            // find the index.
            int index = (x - this.bounds.x1) + ((z - this.bounds.z1) * rowSize) + ((y - this.bounds.y1) * planeSize);

            int col = dataCopy[index];
            if (col != 0)
            {
                dataCopy[index] = 0;
                applyvoxels(x + shiftx, y + shifty, z + shiftz, targetBounds.Dx, targetBounds.Dz, col);
            }
        });

        // Clearing the bounds makes UpdateBounds compute them anew from the written voxels.
        voxelData.bounds = null;

        voxelData.UpdateBounds(true);


        return voxelData;
    }

    void Shade(int[] data, VoxelAssetPart shadePart, IntRect bounds)
    {
        int rowSize = this.bounds.Dx;
        int planeSize = this.bounds.Dx*this.bounds.Dz;

        // The shade part's offset selects the direction: a positive z darkens along increasing z,
        // otherwise a negative y darkens from the top down.
        if (shadePart.centerOffset.z > 0)
        {
            //approximate AO
            for (int x = bounds.x1 + 1; x < bounds.x2; x++)
            {
                for (int y = bounds.y1 + 1; y < bounds.y2; y++)
                {
                    float zmul = 1.0f;
                    for (int z = bounds.z1; z <= bounds.z2; z++)
                    {
                        int index = (x - this.bounds.x1) + ((z - this.bounds.z1)*rowSize) + ((y - this.bounds.y1)*planeSize);
                        int col = data[index];
                        if (col != 0)
                        {
                            // The first solid voxel in a column keeps its colour; each later one
                            // is lerped toward black by a factor that shrinks by 0.8 per solid
                            // voxel, giving 0.8, 0.64 and so on.
                            if (zmul < 1.0f)
                            {
                                var color = HelperFunctions.IntToColor(col);
                                color = Color32.Lerp(Color.black, color, zmul);
                                // Flag bits 24 to 27 of the original value are kept across the
                                // relerp.
                                data[index] = HelperFunctions.ColorToInt(ref color) | (col & 0x0F000000);
                            }
                            zmul *= 0.8f;
                        }
                    }
                }
            }
        }
        else if (shadePart.centerOffset.y < 0) {
            //approximate AO
            for (int x = bounds.x1 + 1; x < bounds.x2; x++) {
                // As on the z path, the outermost rows of the bounds are skipped.
                for (int z = bounds.z1 + 1; z < bounds.z2; z++) {
                    float ymul = 1.0f;
                    for (int y = bounds.y2; y >= bounds.y1; y--) {
                        int index = (x - this.bounds.x1) + ((z - this.bounds.z1) * rowSize) + ((y - this.bounds.y1) * planeSize);
                        int col = data[index];
                        if (col != 0) {
                            if (ymul < 1.0f) {
                                var color = HelperFunctions.IntToColor(col);
                                // Keeps flag bits 24 to 27 while the colour is relerped.
                                int flags = col & 0x0F000000;
                                color = Color32.Lerp(Color.black, color, ymul);
                                data[index] = HelperFunctions.ColorToInt(ref color) | flags;
                            }
                            // The decay here is gentler: 0.95, 0.9025 and so on for each solid
                            // voxel below the top one.
                            ymul *= 0.95f;
                        }
                    }
                }
            }
        }
    }
}
