/*
 * Value-type particle state with colour, position, velocity and acceleration as separate float
 * components, plus mass, size, lifetime, drag and flags. SetVelocity and Velocity convert between
 * Vector3 and the components. ResetParticle restores a live default with mass 0.1 and no motion,
 * leaving colour, position, size and splatterSize as they were.
 */
using UnityEngine;

namespace TileEngine.Particles
{
    public struct Particle
    {
        public Color32 color;

        public Vector3 position;
        
        public float vx;
        
        public float vy;
        
        public float vz;

        public float ax;

        public float ay;

        public float az;

        public float mass;

        public float size;

        public float lifetime;

        public float splatterSize;

        public float dragCoefficient;

        public ParticleFlags flags;

        public byte EmissionLevel;

        public void SetVelocity(Vector3 velocity)
        {
            vx = velocity.x;
            vy = velocity.y;
            vz = velocity.z;
        }

        internal void ResetParticle()
        {
            flags = ParticleFlags.IsAlive;
            EmissionLevel = 0;
            dragCoefficient = 0f;
            lifetime = 0;
            mass = 0.1f;
            ax = ay = az = vx = vy = vz = 0;
        }

        internal Vector3 Velocity()
        {
            return new Vector3(vx, vy, vz);
        }
    }
}
