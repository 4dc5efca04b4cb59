/*
 * Plain data for a gravity well: position, strength, lifetime and size.
 */
using UnityEngine;

namespace TileEngine.Particles
{
    public class TEGravityWell
    {
        public Vector3 position;

        public float gravity;

        public float lifetime;

        public float size;
    }
}
