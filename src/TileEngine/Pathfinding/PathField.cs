/*
 * Computes movement costs outward from a start cell over a cube of side 2 * Distance + 1 clipped
 * to the map, and records for each reached cell the cell it was reached from. Calculate runs
 * Distance rounds of Step, and each round expands the cells opened in the previous round into
 * walkable x/z neighbours (four straight, up to four diagonal) through Insert. Moves never change
 * y. Costs are 100 per straight move and 150 per diagonal plus an optional penalty, the start
 * holds 1, and 0 means unreached. GetPathTo and GetReverseTargetCell follow the parent links back
 * toward the start.
 */
using System;
using System.Collections.Generic;
using TileEngine.TileMap;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
namespace TileEngine.Pathfinding
{
    public class PathField
    {
        int[] _field;
        /// <summary>
        /// Parent code per cell, or -1 for the start and for unreached cells.
        /// </summary>
        int[] _parent;
        int _x;
        int _y;
        int _z;
        // Dimension of the field...
        int _dx;
        int _dy;
        int _dz;
        Map _map;
        /// <summary>
        /// Two open lists swapped each round: one is read while the other collects cells first
        /// reached in that round.
        /// </summary>
        int[] _openList;
        int[] _openList2;
        int _openCount;
        int _sliceSize;
        int _max;

        /// <summary>
        /// Map coordinate of local cell (0, 0, 0), after clipping.
        /// </summary>
        public Vector3 FieldOffset;

        private Func<MapCell, bool> _customOpenCheck;
        private Func<MapCell, int> _customPenalty;
        private int _step;
        private int _iterations;


        /// <summary>
        /// Buffers are sized for the full unclipped cube, for example 7^3 = 343 for distance 3.
        /// Clipping only shrinks the field, so they always fit.
        /// </summary>
        public PathField(MapCell cell, int distance, Func<MapCell, bool> customOpenCheck = null,
                         Func<MapCell, int> customPenalty = null)
        {
            // custom stuff
            _customOpenCheck = customOpenCheck;
            _customPenalty = customPenalty;

            this.Distance = distance;

            _map = cell.Map;
            _max = distance * 100;
            _dx = distance * 2 + 1;
            _dy = distance * 2 + 1;
            _dz = distance * 2 + 1;

            _field = new int[_dx * _dy * _dz];
            _parent = new int[_dx * _dy * _dz];
            _openList = new int[_dx * _dy * _dz];
            _openList2 = new int[_dx * _dy * _dz];
            Calculate(cell);
        }

        public Map Map
        {
            get { return _map; }
        }

        public int Distance { get; private set; }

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

        /// <summary>
        /// Takes local coordinates relative to FieldOffset and returns the raw cost, where 0 means
        /// unreached.
        /// </summary>
        public int this[int x, int y, int z]
        {
            get { return _field[x + y * _dx + z * _sliceSize]; }
        }

        public void Dispose()
        {
            _map = null;
            _customOpenCheck = null;
            _customPenalty = null;
        }

        /// <summary>
        /// Recomputes for a new start with the same Distance. The parents are reset inside
        /// Calculate.
        /// </summary>
        public void Update(MapCell cell)
        {
            // clear grid
            Array.Clear(_openList, 0, _openList.Length);
            Array.Clear(_openList2, 0, _openList2.Length);
            Array.Clear(_field, 0, _field.Length);

            this.Calculate(cell);
        }

        void Calculate(MapCell cell)
        {
            for (int i = 0; i < _parent.Length; i++)
            {
                _parent[i] = -1;
            }

            // Clipping: with a start at x = 1 and distance 3, _x is -2, so _dx becomes 7 - 2 = 5
            // and _x becomes 0. The far side is cut at the map edge the same way.
            _dx = Distance * 2 + 1;
            _dy = Distance * 2 + 1;
            _dz = Distance * 2 + 1;
            _x = cell.mapposition.x - Distance;
            _y = cell.mapposition.y - Distance;
            _z = cell.mapposition.z - Distance;

            if (_x < 0)
            {
                _dx += _x;
                _x = 0;
            }
            if (_y < 0)
            {
                _dy += _y;
                _y = 0;
            }
            if (_z < 0)
            {
                _dz += _z;
                _z = 0;
            }

            if (_x + _dx >= _map.Dx)
            {
                _dx = _map.Dx - _x;
            }
            if (_y + _dy >= _map.Dy)
            {
                _dy = _map.Dy - _y;
            }
            if (_z + _dz >= _map.Dz)
            {
                _dz = _map.Dz - _z;
            }

            // Cells per horizontal slice; a code is x + y*_dx + z*_sliceSize.
            _sliceSize = _dx * _dy;

            FieldOffset = new Vector3(_x, _y, _z);

            _step = 1;
            _openCount = 0;
            // The start gets 1 rather than 0 so that it counts as reached, because 0 marks an
            // empty cell.
            Insert(-1, cell.mapposition.x - _x, cell.mapposition.y - _y, cell.mapposition.z - _z, 1);
            _iterations = 0;

            while (_step <= Distance)
            {
                Step();
            }
        }

        void Step()
        {
            int count = _openCount;
            int[] tmp = _openList;
            _openList = _openList2;
            _openList2 = tmp;
            _openCount = 0;

            for (int i = 0; i < count; i++)
            {
                // decode position and value
                int code = _openList2[i];

                // Decodes the code. With _dx 5 and _sliceSize 25, code 38 gives pz 1, py 13 / 5 =
                // 2 and px 3.
                int pz = code / _sliceSize;
                int py = (code % _sliceSize) / _dx;
                int px = code % _dx;
                int realx = px + _x;
                int realy = py + _y;
                int realz = pz + _z;
                int value = _field[code] + 100;
                int diagvalue = _field[code] + 150;

                if (_customPenalty != null)
                {
                    int penalty = _customPenalty(_map[realx, realy, realz]);
                    value += penalty;
                    // A diagonal pays 1.5 times the penalty in integer maths: penalty 10 adds 15
                    // and penalty 5 adds 7.
                    diagvalue += penalty * 3 / 2;
                }

                bool north = _map.CanMove(realx, realy, realz, TilePart.North);
                bool south = _map.CanMove(realx, realy, realz, TilePart.South);
                bool east = _map.CanMove(realx, realy, realz, TilePart.East);
                bool west = _map.CanMove(realx, realy, realz, TilePart.West);

                if (east)
                    Insert(code, px + 1, py, pz, value);
                if (west)
                    Insert(code, px - 1, py, pz, value);
                if (north)
                {
                    Insert(code, px, py, pz + 1, value);
                    // A diagonal is only added when both straight moves and both crossing moves
                    // around the corner are open, so paths never cut corners.
                    if (east && _map.CanMove(realx + 1, realy, realz, TilePart.North) &&
                        _map.CanMove(realx, realy, realz + 1, TilePart.East))
                        Insert(code, px + 1, py, pz + 1, diagvalue);
                    if (west && _map.CanMove(realx - 1, realy, realz, TilePart.North) &&
                        _map.CanMove(realx, realy, realz + 1, TilePart.West))
                        Insert(code, px - 1, py, pz + 1, diagvalue);
                }
                if (south)
                {
                    Insert(code, px, py, pz - 1, value);
                    if (east && _map.CanMove(realx + 1, realy, realz, TilePart.South) &&
                        _map.CanMove(realx, realy, realz - 1, TilePart.East))
                        Insert(code, px + 1, py, pz - 1, diagvalue);
                    if (west && _map.CanMove(realx - 1, realy, realz, TilePart.South) &&
                        _map.CanMove(realx, realy, realz - 1, TilePart.West))
                        Insert(code, px - 1, py, pz - 1, diagvalue);
                }
            }
            _step += 1;
        }

        void Insert(int parentCode, int px, int py, int pz, int value)
        {
            _iterations += 1;
            if (px < 0 || py < 0 || pz < 0)
                return;
            if (px >= _dx || py >= _dy || pz >= _dz)
                return;

            int code = px + py * _dx + pz * _sliceSize;
            // An equal or cheaper existing cost wins. A cheaper arrival at an already reached cell
            // updates its cost and parent but does not queue it again.
            if (_field[code] <= value && _field[code] != 0)
                return;

            // custom open check function
            if (_customOpenCheck != null && !_customOpenCheck(_map[_x + px, _y + py, _z + pz]))
                return;

            if (_field[code] == 0)
            {
                _openList[_openCount++] = code;
            }

            _field[code] = value;
            _parent[code] = parentCode;
        }

        /// <summary>
        /// Walks the parent links from the target back to the start, at most Distance * 10 links,
        /// then reverses them. Start S, A, target T collects [T, A, S] and returns [S, A, T].
        /// Returns null for a target outside the field or unreached.
        /// </summary>
        public MapCell[] GetPathTo(MapCell cell)
        {
            if (cell == null)
                return null;

            List<MapCell> list = new List<MapCell>();

            int px = cell.mapposition.x - _x;
            int py = cell.mapposition.y - _y;
            int pz = cell.mapposition.z - _z;

            if (px < 0 || py < 0 || pz < 0 || px >= _dx || py >= _dy || pz >= _dz)
                return null;

            if (this[px, py, pz] == 0)
                return null;

            int code = px + py * _dx + pz * _sliceSize;
            int i = 0;
            while (i < (Distance * 10))
            {
                pz = code / _sliceSize;
                py = (code % _sliceSize) / _dx;
                px = code % _dx;
                list.Add(_map[px + _x, py + _y, pz + _z]);
                i++;
                code = _parent[code];
                if (code == -1)
                    break;
            }

            MapCell[] result = new MapCell[i];

            for (int j = 0; j < result.Length; j++)
            {
                result[j] = list[i - j - 1];
            }

            return result;
        }

        /// <summary>
        /// Returns the neighbour one step closer to the start, or null for the start, an unreached
        /// cell or a cell outside the field.
        /// </summary>
        public MapCell GetReverseTargetCell(MapCell cell)
        {
            if (cell == null)
                return null;

            int px = cell.mapposition.x - _x;
            int py = cell.mapposition.y - _y;
            int pz = cell.mapposition.z - _z;

            if (px < 0 || py < 0 || pz < 0 || px >= _dx || py >= _dy || pz >= _dz)
                return null;

            int code = px + py * _dx + pz * _sliceSize;
            int newcode = _parent[code];
            if (newcode == -1)
                return null;

            pz = newcode / _sliceSize;
            py = (newcode % _sliceSize) / _dx;
            px = newcode % _dx;

            return _map[(px + _x), (py + _y), (pz + _z)];
        }

        int GetCode(int px, int py, int pz)
        {
            return px + py * _dx + pz * _sliceSize;
        }

        /// <summary>
        /// No bounds check here. The result is in straight-move units: a cost of 251 (start 1, one
        /// straight, one diagonal) gives 2.51.
        /// </summary>
        public float GetValue(MapCell cell)
        {
            int code = GetCode(cell.mapposition.x - _x, cell.mapposition.y - _y, cell.mapposition.z - _z);
            return _field[code] / 100.0f;
        }
    }
}
