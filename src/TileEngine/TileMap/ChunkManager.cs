/*
 * Divides the map into chunks chunkSize cells wide in x and z and one cell tall, and stores them
 * in a flat array. Initialize creates every chunk, makes edge chunks narrower when the map size
 * isn't a multiple of chunkSize, and writes each map cell's chunk reference. OnInvalidate releases
 * every chunk and drops the references, and it can run more than once.
 */
using System.Collections.Generic;
using TileEngine.Batching;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine;

namespace TileEngine.TileMap
{
    // Responsible for managing the 'chunks' the map is divided into.
    public class ChunkManager
    {
        public static bool ignoreDirty = false;
        public static bool usePhysicsObjects = false;
        /// <summary>
        /// Read both when chunks are built and by GetChunkAtMapCoords, so changing it after
        /// construction makes lookups disagree with the layout.
        /// </summary>
        public static int chunkSize = 4;

        private Chunk[] _chunks;
        public Stack<Mesh> meshpool;

        private Map _map;
        private int _dx;
        private int _dy;
        private int _dz;

        public ChunkManager(Map map)
        {
            _map = map;
            Initialize();
            meshpool = new Stack<Mesh>();
        }

        public IEnumerable<Chunk> Enumerate
        {
            get { return _chunks; }
        }

        public int Dx
        {
            get { return _dx; }
        }
        public int Dy
        {
            get { return _dy; }
        }
        public int Dz
        {
            get { return _dz; }
        }

		public int ChunkSize
		{
			get { return ChunkManager.chunkSize; }
		}
		
        public Chunk this[int x, int y, int z]
        {
            // The layout is x-fastest, then z, then y, so one y layer of chunks is contiguous.
            get { return _chunks[x + z * _dx + y * _dx * _dz]; }
        }

        private void SetChunk(int x, int y, int z, Chunk value)
        {
            _chunks[x + z * _dx + y * _dx * _dz] = value;
        }

        /// <summary>
        /// With chunkSize 4, map cell (9, 2, 5) maps to chunk (2, 2, 1). y passes through because
        /// chunks are one layer tall.
        /// </summary>
        public Chunk GetChunkAtMapCoords(int x, int y, int z)
        {
            return this[x / chunkSize, y, z / chunkSize];
        }

        private void Initialize()
        {
            // Rounds up: a map 10 wide gives 3 chunks, with widths 4, 4 and 2.
            _dx = (_map.Dx + chunkSize - 1) / chunkSize;
            _dy = _map.Dy;
            _dz = (_map.Dz + chunkSize - 1) / chunkSize;
            _chunks = new Chunk[_dx * _dy * _dz];

            for (int z = 0; z < _dz; z++)
            {
                int offsz = z*chunkSize;
                int chunkDz = Mathf.Min(chunkSize, _map.Dz - offsz);

                for (int y = 0; y < _dy; y++)
                {
                    for (int x = 0; x < _dx; x++)
                    {
                        int offsx = x*chunkSize;

                        int chunkDx = Mathf.Min(chunkSize, _map.Dx - offsx);

                        Chunk c = new Chunk(_map, offsx, y, offsz, chunkDx, 1, chunkDz);
                        SetChunk(x, y, z, c);

                        for (int cx = 0; cx < chunkDx; cx++)
                        {
                            for (int cz = 0; cz < chunkDz; cz++)
                            {
                                // Gives each cell a direct reference to its owning chunk.
                                _map[offsx + cx, y, offsz + cz].chunk = c;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the map was disposed externally.
        /// </summary>
        internal void OnInvalidate()
        {
            // The null check lets a second call do nothing.
            if (_chunks != null)
                foreach (var t in _chunks)
                {
                    t.Release();
                }
            _chunks = null;
            _map = null;
            meshpool = null;
        }
    }
}
