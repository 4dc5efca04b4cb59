/*
 * Class-based particle record holding colour, position, velocity, size, lifetime, splatter size,
 * drag and flags. Reset clears only flags, drag and lifetime.
 */
using UnityEngine;

namespace TileEngine.Particles
{
    public class TEParticle
    {
        public Color32 color;

        public Vector3 position;

        public float size;

        public float lifetime;

        public Vector3 velocity;

        public float splatterSize;

        public float drag;

        public TEParticleFlag flags;
        
        internal void Reset()
        {
            flags = TEParticleFlag.None;
            drag = 0;
            lifetime = 0;
        }
    }
}
