/*
 * Places one voxel resource in world space at its map cell and handles conversion, editing,
 * hit-testing and meshing for it. The tile starts on a shared resource and switches to its own
 * cloned copy the first time it is modified. UpdateBounds turns the active resource's size and
 * scale into the factors used by every world/voxel conversion, so it must run whenever the
 * resource changes and before any conversion. AddModification edits the copy and queues the tile
 * on ResourceUpdater. GetMesh later applies any mesh data waiting on the resource, then refreshes
 * bounds, collider and the cell's dirty flag. Intersect clips a ray to the tile bounds and walks
 * voxels along it.
 */
using UnityEngine;
using System;

namespace TileEngine.TileMap
{
    public class Tile
    {
        public MapCell cell;
        public VoxelResource sharedResource;
        public VoxelResource resource;
        
        public BoxCollider collider;

        public TileFlags flags;

        public Bounds bounds;

        public float voxelResolution;
        public float voxelsPerUnit;
        public float inverseVoxelsPerUnit;

        Vector3 voxelToUnit0;
        public Vector3 tileOffset;

        public int visibleLayer;
        public int groupId;

        public Tile(MapCell cell)
        {
            this.cell = cell;
            visibleLayer = cell.mapposition.y;
            tileOffset = Vector3.zero;

            flags = TileFlags.None;
        }

        /// <summary>
        /// Reads the tile's own resource when it has one, otherwise the shared one; a
        /// destructible-bounds x1 of -1 means there are no destructible voxels.
        /// </summary>
        public bool HasDestructableVoxels
        {
            get { return (resource ?? sharedResource).voxelData.destructableBounds.x1 != -1; }
        }

        public override string ToString()
        {
            return sharedResource.asset.name;
        }

        /// <summary>
        ///     Converts a world coordinate to the corresonding voxel coordinate.
        /// </summary>
        public void WorldToVoxel(ref Vector3 worldPos, out Vector3 result)
        {
            // Inverse of VoxelToWorld without its half-voxel offsets, so results are fractional: a
            // voxel whose world centre VoxelToWorld gives for index 3 comes back as 3.5 on x and
            // z.
            result.x = (worldPos.x - cell.worldposition.x - voxelToUnit0.x) * voxelsPerUnit;
            result.y = (worldPos.y - cell.worldposition.y - voxelToUnit0.y) * voxelsPerUnit;
            result.z = (worldPos.z - cell.worldposition.z - voxelToUnit0.z) * voxelsPerUnit;
        }

        public Vector3 WorldToVoxel(Vector3 worldPos)
        {
            Vector3 v;
            WorldToVoxel(ref worldPos, out v);
            return v;
        }

        /// <summary>
        ///     Converts a voxel coordinate to the corresponding world coordinate.
        /// </summary>
        public void VoxelToWorld(int x, int y, int z, ref Vector3 position)
        {
            // Example with voxelsPerUnit 24 and a zero origin: voxel x=0 lands at 0.5/24 in x,
            // while y uses 0.75 of a voxel, so y=0 lands at 0.75/24.
            position.x = (cell.worldposition.x + voxelToUnit0.x) + (x + 0.5f) * inverseVoxelsPerUnit;
            position.y = (cell.worldposition.y + voxelToUnit0.y) + (y + 0.75f) * inverseVoxelsPerUnit;
            position.z = (cell.worldposition.z + voxelToUnit0.z) + (z + 0.5f) * inverseVoxelsPerUnit;
        }

        public Vector3 VoxelToWorld(int x, int y, int z)
        {
            Vector3 result;
            result = default(Vector3);
            VoxelToWorld(x, y, z, ref result);
            return result;
        }

        public Bounds VoxelToWorldBounds(IntRect voxelBounds)
        {
            Vector3 min = VoxelToWorld(voxelBounds.x1, voxelBounds.y1, voxelBounds.z1);
            Vector3 max = VoxelToWorld(voxelBounds.x2, voxelBounds.y2, voxelBounds.z2);

            var center = (max + min) * 0.5f;
            // min and max are voxel centres, so one voxel width is added to span both end voxels.
            // For voxels 0..23 at 24 per unit, the size is 23/24 + 1/24 = 1.
            var size = max - min + new Vector3(inverseVoxelsPerUnit, inverseVoxelsPerUnit, inverseVoxelsPerUnit);

            return new Bounds(center, size);
        }

        public IntRect WorldToVoxelBounds(ref Bounds worldBounds)
        {
            // Hands the fractional voxel positions of both world corners to the IntRect
            // constructor.
            return new IntRect(WorldToVoxel(worldBounds.min), WorldToVoxel(worldBounds.max));
        }

        public void UpdateBounds()
        {
            // Uses the larger horizontal dimension, so a 24 by 16 footprint gives a resolution of
            // 24.
            voxelResolution = Mathf.Max(resource.voxelData.Dx, resource.voxelData.Dz);
            // Example: resolution 24 and scale 1 give 24 voxels per unit; at scale 2 this drops to
            // 12, making each voxel twice as large in world space.
            voxelsPerUnit = voxelResolution / resource.scale;
            inverseVoxelsPerUnit = 1f / voxelsPerUnit;

            // Shifts the origin back by half of the extra scale in x and z only. At scale 2,
            // voxelToUnit0 becomes tileOffset - (0.5, 0, 0.5).
            float globalOffset = (resource.scale - 1) * 0.5f;
            voxelToUnit0 = tileOffset - new Vector3(globalOffset, 0, globalOffset);

            bounds = VoxelToWorldBounds(resource.voxelData.bounds);
        }

        public void UpdateCollider()
        {
            // Without a collider this does nothing. A destroyed tile has its collider object
            // deactivated. Otherwise the collider is moved and resized only when its size differs
            // from the bounds.
            if (collider != null)
            {
                if ((flags & TileFlags.Destroyed) != 0)
                {
                    collider.gameObject.SetActive(false);
                }
                else if (bounds.size != collider.size)
                {
                    collider.gameObject.transform.position = bounds.center;
                    collider.size = bounds.size;
                }
            }
        }

        /// <summary>
        /// Queues one particle for each solid voxel in the given voxel bounds that the shape
        /// hit-tests as inside, each coloured from that voxel's value.
        /// </summary>
        public void ConvertToParticles(VoxelModification shape, IntRect bounds, TileEngine.Particles.VEParticleSystem system, int downSample, TileEngine.Particles.AddParticleHandler action)
        {            
            if (((resource.asset.fractureParts.Length) > 0) && (VoxelEngine.Models.FracturedModelManager.Enabled))
            {
                // support only new tiles
                return;
            }


            Color32 color = Color.white;

            int x, y, z, col, step;
            int sampleX, sampleY, sampleZ;


            VoxelEngine.VoxelData data = resource.voxelData;

            // Example: downSample 1 gives step 2, so one voxel is picked from each 2x2x2 block.
            step = 1 + downSample;

            Vector3 v3 = default(Vector3);

            // Walks from the top down, over every step-wide block within the bounds.
            for (y = bounds.y2; y >= bounds.y1; y -= step)
            {
                // Stopping at x2 - downSample keeps the last step-wide block from starting past
                // x2; z is limited the same way.
                for (x = bounds.x1; x <= bounds.x2 - downSample; x += step)
                {
                    for (z = bounds.z1; z <= bounds.z2 - downSample; z += step)
                    {
                        if (downSample > 0)
                        {
                            // A random offset within the block picks which voxel stands for it.
                            sampleX = x + UnityEngine.Random.Range(0, step);
                            sampleY = y + UnityEngine.Random.Range(0, step);
                            sampleZ = z + UnityEngine.Random.Range(0, step);
                        }
                        else
                        {
                            sampleX = x;
                            sampleY = y;
                            sampleZ = z;
                        }

                        col = data.GetData(sampleX, sampleY, sampleZ);

                        // A value of zero is empty space and yields no particle.
                        if (col != 0)
                        {
                            VoxelToWorld(sampleX, sampleY, sampleZ, ref v3);

                            if (shape.HitTest(ref v3))
                            {
                                // Stored colours are offset by one so that zero can mean empty.
                                // Example: 0x00112234 becomes 0x00112233, giving r 0x33, g 0x22, b
                                // 0x11.
                                col--;

                                color.r = (byte)(col & 0xff);
                                color.g = (byte)((col >> 8) & 0xff);
                                color.b = (byte)((col >> 16) & 0xff);
                                color.a = 1;

                                // The particle may be built later, so the delegate captures its
                                // own copies of this voxel's position and colour.
                                int px = sampleX, py = sampleY, pz = sampleZ;
                                Color32 pcolor = color;
                                // The caller's action runs last, after position and colour are
                                // set, so it can change the particle further.
                                system.Add(delegate(ref TileEngine.Particles.Particle particle)
                                {
                                    VoxelToWorld(px, py, pz, ref particle.position);
                                    particle.color = pcolor;


                                    action(ref particle);
                                });
                            }
                        }
                    }
                }
            }
        }

        public void AddModification(VoxelModification shape, bool updateMesh = true)
        {
            // A removal on a tile with no destructible voxels returns before anything is cloned,
            // so such tiles keep using the shared resource.
            if (shape.type == VoxelModificationType.Remove)
            {
                if ((!HasDestructableVoxels))
                {
                    return;
                }
            }

            // Must come before the cast below. On the first edit it replaces the shared resource
            // with a copy whose voxel data is ModifiedVoxelData.
            CloneVoxelData();


            (resource.voxelData as VoxelEngine.VoxelDataStructures.ModifiedVoxelData).AddModification(shape);

            // Passing false lets a caller add several modifications and then call UpdateMesh once.
            if (updateMesh)
            {
                UpdateMesh();
            }
        }

        public void UpdateMesh()
        {
            resource.dirty = true;
            // Sets the dirty flag before queueing this tile on the ResourceUpdater singleton.
            ResourceUpdater.Instance.Push(this);
        }


        /// <summary>
        ///     Performs an intersection test between a ray and the model. If the result is true, normal holds the normal
        ///     of the face hit and length the distance to the hit voxel's surface.
        /// </summary>
        internal bool Intersect(ref Ray ray, float maxDistance, out float length, out Vector3 normal)
        {
            Vector3 found = Vector3.zero;
            float len = -1;

            float p0;
            // End point of the walk, maxDistance along the ray.
            Vector3 p1 = ray.origin + ray.direction * maxDistance;
            // Returns false with length -1 when the ray misses the tile bounds or first enters
            // them beyond maxDistance.
            if (!bounds.IntersectRay(ray, out p0) || (p0 > maxDistance))
            {
                length = -1;

                normal = Vector3.zero;
                return false;
            }

            // Half a voxel before the entry point, so a voxel hit on entry still gets a face normal.
            Vector3 p0v = ray.origin + ray.direction * Mathf.Max(0, p0 - .5f * inverseVoxelsPerUnit);

            Vector3 v0, v1;

            WorldToVoxel(ref p0v, out v0);
            WorldToVoxel(ref p1, out v1);

            // Ref parameters cannot be captured by an anonymous method, so the callback works on a
            // local copy of the ray.
            Ray rayCopy = ray;
            
            VoxelPhysics.PhysicsHelper.WalkRay(ref v0, ref v1, out found, delegate(int xx, int yy, int zz)
            {
                Vector3 v;
                float dist;

                // Voxels that are empty or outside the volume return 0; a solid voxel records its
                // position and distance and returns 1.
                if (IntersectVoxel(xx, yy, zz, ref rayCopy, out v, out dist) != 0)
                {
                    found = v;
                    len = dist;
                    return 1;
                }

                return 0;
            });

            normal = found;
            length = len;

            // len stays -1 unless some voxel reported a hit.
            return length != -1;
        }

        int IntersectVoxel(int x, int y, int z, ref Ray ray, out Vector3 hitPos, out float dist)
        {
            VoxelEngine.VoxelData voxelData = resource.voxelData;

            hitPos = Vector3.zero;
 
            // Indices outside 0..Dx-1, 0..Dy-1 and 0..Dz-1 count as empty, as does a missing voxel
            // data object, so the walk may step beyond the volume.
            if (voxelData != null 
                && x >= 0 && y >= 0 && z >= 0 && x < voxelData.Dx && 
                y < voxelData.Dy && 
                z < voxelData.Dz &&
                 voxelData.GetData(x, y, z) != 0)
            {
                // The distance along the ray to the voxel's surface, 0 when the ray starts inside it.
                VoxelToWorld(x, y, z, ref hitPos);
                // Lowers y from the 0.75-voxel offset of VoxelToWorld to 0.5, matching x and z, so
                // the unit box is centred on the voxel.
                hitPos.y -= 0.25f * inverseVoxelsPerUnit;
                new Bounds(hitPos, Vector3.one * inverseVoxelsPerUnit).IntersectRay(ray, out dist);
               
                return 1;
            }

            dist = -1;

            return 0;
        }

        public Mesh GetMesh(bool translateToLocation = true)
        {
            
            
            // A tile still on its shared resource returns either a copy moved to its bounds centre
            // or the untranslated shared mesh.
            if (resource == sharedResource)
            {
                if (translateToLocation)
                    return TranslateMesh();

                return sharedResource.mesh;
            }
            else
            {
                // Pending mesh data is applied only once; clearing it afterwards stops later calls
                // from rebuilding. The mesh's size may have changed, so bounds, collider and the
                // cell are then refreshed.
                if (resource.meshData != null)
                {
                    if( resource.mesh == null) resource.mesh = new Mesh();

                    resource.meshData[0].Apply(resource.mesh);
                    
                    
                    resource.meshData = null;
                    UpdateBounds();
                    UpdateCollider();
                    cell.dirty = true;
                }
            }

            // A tile with its own resource but no mesh yet falls back to the shared mesh.
            if (resource.mesh == null)
            {
                return translateToLocation ? TranslateMesh() : sharedResource.mesh;
            }
            else
            {
                // Once the tile has its own mesh, the cached translated copy is no longer
                // returned, so it is cleared and destroyed.
                if (translatedMesh != null)
                {
                    translatedMesh.Clear(false);
                    UnityEngine.Object.Destroy(translatedMesh);
                    translatedMesh = null;
                }
            }
            

            return resource.mesh;
        }

        Mesh translatedMesh;

        /// <summary>
        /// Returns null for a destroyed tile. Otherwise it builds, once, a copy of the shared mesh
        /// with a translation to the bounds centre baked into its vertices, and reuses it until
        /// something clears the field.
        /// </summary>
        Mesh TranslateMesh()
        {
            if ((flags & TileFlags.Destroyed) != 0)
                return null;

            if (translatedMesh != null)
                return translatedMesh;

            CombineInstance meshInstance = new CombineInstance()
            {
                mesh = sharedResource.mesh,
                transform = Matrix4x4.TRS(bounds.center, Quaternion.identity, Vector3.one),
            };

            translatedMesh = new Mesh();
            translatedMesh.CombineMeshes(new CombineInstance[] { meshInstance }, true, true);
             
            return translatedMesh;
        }

        internal void Destroy()
        {
            
            if (resource != null)
            {
                // Only a per-tile resource is destroyed; the shared resource is left alone.
                if (resource != sharedResource)
                {
                    resource.Destroy();
                }
            }

            translatedMesh = null;
            cell = null;
            resource = null;
            sharedResource = null;
            collider = null;
        }

        public bool IsAir(ref Bounds bounds)
        {
            // Reports air unless blocking info is honoured and the given bounds overlap the tile's
            // bounds; the parameter shadows the field, hence this.bounds.
            if ((flags & TileFlags.IgnoreBlockingInfo) == 0 && bounds.Intersects(this.bounds))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Once the flag is set, TranslateMesh returns null and UpdateCollider deactivates the
        /// collider.
        /// </summary>
        public void Destroyed()
        {
            flags |= TileFlags.Destroyed; // destroyed

            translatedMesh = null;
        }

        internal void CloneVoxelData()
        {
            // Copy-on-write: only the first call while still on the shared resource clones it.
            // CloneBase copies settings but no mesh or voxel data, so fresh ModifiedVoxelData
            // built from this tile is attached.
            if (sharedResource == resource)
            {
                this.resource = sharedResource.CloneBase();
                this.resource.voxelData =
                    new VoxelEngine.VoxelDataStructures.ModifiedVoxelData(this);
            }
        }
    }
}
