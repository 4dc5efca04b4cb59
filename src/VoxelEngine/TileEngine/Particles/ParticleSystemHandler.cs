/*
 * Steps every live particle in a fixed pool: it moves each one with drag and gravity, then
 * bounces, rests or splats it against the map, and finally writes a billboard for it into a render
 * buffer. OnWorkStart samples level time and camera axes, DoWork uses the time step measured there
 * to update particles, and OnWorkDone uploads the mesh. OnWorkDone also hands the map the splatter
 * paint gathered during DoWork, then clears the list. EmitParticle fills the pool as a ring,
 * overwriting the oldest slot once it wraps.
 */
using System.Collections.Generic;
using VoxelEngine.Threading;
using VoxelEngine.Renderers;
using VoxelEngine.TileEngine.TileMap;
using TileEngine.TileMap;
using VoxelEngine.TileEngine.Particles;
using TileEngine.Particles;
using VoxelPhysics;

namespace VoxelEngine.TileEngine.Particles
{
	sealed class ParticleSystemHandler : SyncedThread
	{
		Map map;

		Particle[] particles;
		/// <summary>
		/// Next pool slot to fill; with a pool of 3, the fourth emit reuses slot 0.
		/// </summary>
		int currentParticle;
		
		BillboardRenderBuffer renderBuffer;

		float totalTime;
		float lastDeltaTime;

		float halfDtSquared;	// 0.5 * dt^2

		int splatterCount;

		internal List<VoxelModification> splatters;

		internal UnityEngine.Mesh mesh;

		/// <summary>
		/// Number of splatter particles still alive and drawn in the last DoWork, published after
		/// the loop.
		/// </summary>
		internal int liveSplatterCount;
		public ParticleSystemHandler(Map map, int maxParticles)
		{
			splatters = new List<VoxelModification>();
			this.particles = new Particle[maxParticles];
			this.map = map;

			mesh = new UnityEngine.Mesh();

			renderBuffer = new BillboardRenderBuffer();

			// Starting from the current level time keeps the first step's dt from spanning the
			// whole time since the level loaded.
			totalTime = UnityEngine.Time.timeSinceLevelLoad;
		}

		/// <summary>
		/// Resets the slot and passes it to the handler by reference, so the handler writes
		/// directly into the pool.
		/// </summary>
		public void EmitParticle(AddParticleHandler handler)
		{
			particles[currentParticle].ResetParticle();
			handler(ref particles[currentParticle]);
			currentParticle = (currentParticle + 1) % particles.Length;
		}

		protected override void OnWorkStart()
		{
			// dt is the level time elapsed since the previous OnWorkStart, or since construction.
			lastDeltaTime = UnityEngine.Time.timeSinceLevelLoad - totalTime;
			totalTime = UnityEngine.Time.timeSinceLevelLoad;

			renderBuffer.SetTransform(UnityEngine.Camera.main.transform.forward, UnityEngine.Camera.main.transform.up);
		}

		protected override void OnWorkDone()
		{
			renderBuffer.UpdateMesh(mesh);

			foreach (VoxelModification vo in splatters)
				map.AddModification(vo);
			splatters.Clear();
		}

		protected override void DoWork()
		{
			splatterCount = 0;

			// halfDtSquared is the 0.5*dt^2 term of the position update; a dt of 0.02 gives 0.0002.
			halfDtSquared = 0.5f * lastDeltaTime * lastDeltaTime;
					
			renderBuffer.Begin(UnityEngine.Vector3.zero);
			// Only slots flagged IsAlive are stepped; dead slots keep their data until
			// EmitParticle reuses them.
			for (int i = 0; i < particles.Length; i++)
				if ((particles[i].flags & ParticleFlags.IsAlive) != 0)
				{
					HandleParticle(ref particles[i]);
				}
			
			this.liveSplatterCount = splatterCount;
		}


		void HandleParticle(ref Particle particle)
		{
			// A negative lifetime skips the particle entirely, so it is neither moved nor drawn,
			// but its IsAlive flag stays set.
			if (particle.lifetime < 0)
				return;

			// A resting particle has no speed or acceleration, so it is not displaced.
			if ((particle.flags & ParticleFlags.IsStatic) != 0)
				particle.vx = particle.vy = particle.vz = particle.ax = particle.ay = particle.az = 0;
			
			UnityEngine.Vector3 norm;
			float hitDistance;

			
			PositionVector displacement = new PositionVector();
			displacement.x1 = particle.position.x; displacement.y1 = particle.position.y; displacement.z1 = particle.position.z; 

			// calculate drag force
			float dragConstant = -0.6f * particle.dragCoefficient / 100.0f; // (1/2) * rho * C * A'
			float dragForce_x, dragForce_y, dragForce_z;

			// change the sign of the drag force so it is applied in opposite direction when velocity is negative
			dragForce_x = particle.vx*particle.vx * dragConstant;
			dragForce_y = particle.vy*particle.vy * dragConstant;
			dragForce_z = particle.vz*particle.vz * dragConstant;
			if(particle.vx < 0)
				dragForce_x *= -1.0f;
			if(particle.vy < 0)
				dragForce_y *= -1.0f;
			if(particle.vz < 0)
				dragForce_z *= -1.0f;

			// Gravity is added to the y force as mass times gravity, and the division by mass
			// below turns it back into a plain acceleration.
			if ((particle.flags & ParticleFlags.NoGravity) == 0)
				dragForce_y -= particle.mass * PhysicsHelper.gravity;
			// calculate new displacement
			displacement.x2 = displacement.x1 + particle.vx * lastDeltaTime + particle.ax * halfDtSquared;
			displacement.y2 = displacement.y1 + particle.vy * lastDeltaTime + particle.ay * halfDtSquared;
			displacement.z2 = displacement.z1 + particle.vz * lastDeltaTime + particle.az * halfDtSquared;

			// update velocity

			// newVelocity = oldVelocity + (newAcceleration + oldAcceleration) * deltaTime / 2;
			particle.vx = particle.vx + 0.5f * (dragForce_x / particle.mass + particle.ax) * lastDeltaTime;
			particle.vy = particle.vy + 0.5f * (dragForce_y / particle.mass + particle.ay) * lastDeltaTime;
			particle.vz = particle.vz + 0.5f * (dragForce_z / particle.mass + particle.az) * lastDeltaTime;
				 
			// update acceleration
			particle.ax = dragForce_x / particle.mass;
			particle.ay = dragForce_y / particle.mass;
			particle.az = dragForce_z / particle.mass;

			// The ray spans this step's straight-line move, and the hit test is limited to its
			// length.
			UnityEngine.Ray ray = new UnityEngine.Ray(displacement.Start, displacement.Direction);
			// bounce
			if ((particle.flags & (ParticleFlags.NoCollisions | ParticleFlags.IsStatic)) == 0 && map.IntersectRay(ref ray, displacement.Magnitude(), out hitDistance, out norm, false, (particle.flags & ParticleFlags.CollideWithProps) == 0, false))
			{
				if ((particle.flags & ParticleFlags.IsSplatter) != 0)
				{
					Splatter(ref particle, ref ray, ref norm, hitDistance);
					return;
				}
				else
				{
					// The particle dies, bounces or rests from the hit point.
					displacement.x2 = ray.origin.x + ray.direction.x * hitDistance;
					displacement.y2 = ray.origin.y + ray.direction.y * hitDistance;
					displacement.z2 = ray.origin.z + ray.direction.z * hitDistance;
					if ((particle.flags & ParticleFlags.DestroyOnCollision) != 0)
						particle.flags = ParticleFlags.None;
					else
					{
						// Reflects the already-updated velocity about the surface normal and
						// scales it by bounceFactor.
						UnityEngine.Vector3 newVelocity = UnityEngine.Vector3.Reflect(particle.Velocity(), norm) * PhysicsHelper.bounceFactor;
						// A bounce with vertical speed under 1 off a surface whose normal has any
						// vertical part puts the particle to rest, after moving it one step along
						// the reflected velocity. Faster bounces keep the reflected velocity
						// scaled by floorDrag.
						if (UnityEngine.Mathf.Abs(newVelocity.y) < 1 && norm.y != 0)
						{
							displacement.x2 += newVelocity.x * lastDeltaTime;
							displacement.y2 += newVelocity.y * lastDeltaTime;
							displacement.z2 += newVelocity.z * lastDeltaTime;
							particle.flags |= ParticleFlags.IsStatic;
							particle.vy = particle.vx = particle.vz = 0;
						}
						else
						{
							particle.vx = newVelocity.x * PhysicsHelper.floorDrag;
							particle.vy = newVelocity.y * PhysicsHelper.floorDrag;
							particle.vz = newVelocity.z * PhysicsHelper.floorDrag;
						}
					}
				}
			}

			particle.position.x = displacement.x2;	
			particle.position.y = displacement.y2;	
			particle.position.z = displacement.z2;	

            particle.lifetime -= lastDeltaTime;
			
			// Size shrinks as lifetime runs out: a lifetime of 0.2 caps it at (0.2 + 0.3) * 0.1 =
			// 0.05.
			particle.size = UnityEngine.Mathf.Min(particle.size, (particle.lifetime + 0.3f) * 0.1f);

			// A particle that falls below y = 0 is killed, but like other particles killed this
			// step it is still drawn once below.
			if (particle.position.y < 0)
				particle.flags = ParticleFlags.None;

			particle.color.a = particle.EmissionLevel;

			// Particles cleared to None this step are not counted.
			if ((particle.flags & ParticleFlags.IsSplatter) != 0)
				splatterCount++;
			
			renderBuffer.AddFace(ref particle.position, BlockFace.Top, ref particle.color, particle.size, particle.size, particle.size);
		}

		/// <summary>
		/// Moves the particle to the hit point and kills it, then queues a paint modification there
		/// with the normal. Its size is splatterSize, or the particle's size when that is 0.
		/// HandleParticle returns right after, so no billboard is drawn for it.
		/// </summary>
		void Splatter(ref Particle particle, ref UnityEngine.Ray ray, ref UnityEngine.Vector3 norm, float distance)
		{
			particle.position.x = ray.origin.x + ray.direction.x * distance;
			particle.position.y = ray.origin.y + ray.direction.y * distance;
			particle.position.z = ray.origin.z + ray.direction.z * distance;
			particle.flags = ParticleFlags.None;
			
			
			float size = particle.splatterSize;

			if (size == 0)
				size = particle.size;

			// The flat splat is made a hair past the hit point, inside the voxel the ray entered,
			// so it paints that voxel's face.
			UnityEngine.Vector3 inside = particle.position + ray.direction * 0.001f;

			// The LowQualitySplatter setting picks which splatter shape class is used; both paint
			// the particle's color.
			if (VoxelEngine.TileEngine.Generators.GenerationSettings.LowQualitySplatter)
				splatters.Add( new SplatterShapeAndroid(ref inside, size, ref norm) { type = VoxelModificationType.Paint, color = HelperFunctions.ColorToInt(ref particle.color) });
			else
				splatters.Add( new SplatterShape(ref inside, size, ref norm) { type = VoxelModificationType.Paint, color = HelperFunctions.ColorToInt(ref particle.color) });
			
		}
	}
}
