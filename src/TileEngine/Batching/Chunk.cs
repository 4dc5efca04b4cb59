/*
 * Builds and caches one combined mesh for a box of map columns and visible layers. Reading Mesh
 * rebuilds it through UpdateMesh while dirty is set. UpdateMesh draws meshes from the map's shared
 * pool and scans every layer of each column for tiles whose visibleLayer falls in the box. Along
 * the way it removes tiles flagged destroyed and, when ChunkManager.usePhysicsObjects is set,
 * collects physics tiles separately. ClearMesh returns the mesh to the pool and marks the chunk
 * dirty, so the next read rebuilds it.
 */
using System.Collections.Generic;
using TileEngine.TileMap;
using UnityEngine;

namespace TileEngine.Batching
{
    public class Chunk
    {
        /// <summary>
        /// Filled only by UpdateMesh while ChunkManager.usePhysicsObjects is set; otherwise it
        /// keeps its last value.
        /// </summary>
        public Tile[] physicsObjects;
        private int _hash;
        private Map map;
        private Mesh _mesh;
        public volatile bool dirty;
        /// <summary>
        /// Inclusive corners, so a chunk of dx 16 starting at 0 ends at x2 = 15.
        /// </summary>
        public int x1, y1, z1, x2, y2, z2;
        public Bounds bounds; // Bounds for frustrum culling, based on chunk size
        public Bounds largeBounds;

        public Chunk(Map map, int x, int y, int z, int dx, int dy, int dz)
        {
            this.map = map;
            x1 = x;
            y1 = y;
            z1 = z;
            x2 = x1 + dx - 1;
            y2 = y1 + dy - 1;
            z2 = z1 + dz - 1;

            // The box spans y1 to y1 + 1.5 dy: with y1 0 and dy 4, the centre is 3 and the height
            // 6.
            bounds = new Bounds(new Vector3(x1 + dx * 0.5f, y1 + dy * 0.75f, z1 + dz * 0.5f), new Vector3(dx, dy * 1.5f, dz));
            largeBounds = bounds;
            // Grows each axis by 12, that is 6 cells beyond every face.
            largeBounds.size += new Vector3(12, 12, 12);
            // With a 100 by 100 map, x1 16, z1 32 and y2 1 give 16 + 3200 + 10000 = 13216.
            _hash = x1 + z1 * map.Dx + y2 * map.Dx * map.Dz;
            dirty = true;
        }

        public Mesh Mesh
        {
            get
            {
                // Clearing dirty before the rebuild means a dirty set by another thread during
                // UpdateMesh survives and causes another rebuild. While ChunkManager.ignoreDirty
                // is set, an existing mesh is returned unchanged and only a missing one is built.
                if (dirty)
                {
                    if (!ChunkManager.ignoreDirty || _mesh == null)
                    {
                        dirty = false;
                        UpdateMesh();
                    }
                }
                return _mesh;
            }
        }

        public override int GetHashCode()
        {
            return _hash;
        }

        public void ClearMesh()
        {
            // Clear(true) keeps the vertex layout, so the pooled mesh can be refilled by any
            // chunk's UpdateMesh.
            if (_mesh != null)
            {
                _mesh.Clear(true);
                map.Chunks.meshpool.Push(_mesh);
                _mesh = null;
                dirty = true;
            }
        }

        public void UpdateMesh()
        {
            Tile t;
            MapCell cell;
            List<Tile> tilelist = null;
            if (_mesh == null)
            {
                if (map.Chunks.meshpool.Count > 0)
                {
                    _mesh = map.Chunks.meshpool.Pop();
                }
                else
                {
                    _mesh = new Mesh();
                }
            }
            if (ChunkManager.usePhysicsObjects)
            {
                tilelist = new List<Tile>();
            }
            List<CombineInstance> meshes = new List<CombineInstance>();
            // Each column is scanned over the whole map height once per visible layer, keeping
            // only tiles whose visibleLayer equals vy.
            for (int vy = y2; vy >= y1; vy--)
            {
                for (int vz = z1; vz <= z2; vz++)
                {
                    for (int vx = x1; vx <= x2; vx++)
                    {
                        for (int layer = map.Dy - 1; layer >= 0; layer--)
                        {
                            cell = map[vx, layer, vz];
                            if (cell.TileCount > 0)
                            {
                                // Walks backwards so RemoveTile(i) does not shift tiles still to
                                // be visited.
                                for (int i = cell.TileCount - 1; i >= 0; i--)
                                {
                                    t = cell[i];
                                    if (t.visibleLayer == vy)
                                    {
                                        // The map is notified and the collider updated while the
                                        // tile is still in its cell, then it is removed and
                                        // destroyed.
                                        if ((t.flags & TileFlags.Destroyed) != 0)
                                        {
                                            map.CallTileDestroyed(t);
                                            t.UpdateCollider(); // Update collider to remove gameobject
                                            cell.RemoveTile(i);
                                            t.Destroy();
                                            continue;
                                        }
                                        if (t.resource != null)
                                        {
                                            Mesh tilemesh = t.GetMesh(true);
                                            if (tilemesh != null)
                                            {
                                                // With physics objects on, a physicsObject tile goes
                                                // to physicsObjects instead of the combined mesh. If
                                                // it also has ignorePhysics, it ends up in neither.
                                                if (!ChunkManager.usePhysicsObjects || !t.resource.asset.physicsObject)
                                                {
                                                    meshes.Add(new CombineInstance { mesh = tilemesh });
                                                }
                                                if (ChunkManager.usePhysicsObjects && !t.resource.asset.ignorePhysics)
                                                {
                                                    if (t.resource.asset.physicsObject)
                                                    {
                                                        tilelist.Add(t);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (cell.dirty)
                            {
                                cell.InitializeBlocking();
                            }
                        }
                    }
                }
            }
            // useMatrices is false, so tile meshes are merged without any transform and must
            // already carry their final positions.
            _mesh.CombineMeshes(meshes.ToArray(), true, false);
            if (ChunkManager.usePhysicsObjects)
            {
                physicsObjects = tilelist.ToArray();
            }
        }

        public override string ToString()
        {
            return "[Chunk " + x1 + "," + y1 + "," + z1 + " > " + x2 + "," + y2 + "," + z2 + "]";
        }

        internal void Release()
        {
            // Drops the references without returning the mesh to the pool.
            map = null;
            physicsObjects = null;
            _mesh = null;
        }
    }
}
