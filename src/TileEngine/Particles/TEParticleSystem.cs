/*
 * Simulates a fixed pool of particles on worker threads and draws them as meshes. Create hands out
 * pooled particles in ring order. UpdateStart ages the gravity wells and wakes every worker, and
 * each worker moves its own slice of the pool (drag, gravity, wells, map collision), queues paint
 * modifications for splatter hits and fills its own render buffer. UpdateFinish waits for every
 * worker, copies each buffer into a mesh for the current pass, hands the queued modifications to
 * the map and draws all meshes. Start must run first because it creates the threads, events and
 * meshes, and Update runs both halves unless autoFinishUpdate is off.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TileEngine.TileMap;
using VoxelEngine;
using VoxelEngine.Services;
using System.Threading;
using VoxelEngine.Renderers;
using VoxelEngine.TileEngine.Generators;
using VoxelPhysics;

namespace TileEngine.Particles
{
	public class TEParticleSystem : INeedsUpdate
	{
		public static bool IsAndroid = false;

        /// <summary>
        /// Number of mesh sets per thread. Each frame refreshes one set and draws every set, so
        /// with passes 2 the previous frame's meshes are drawn again alongside the new ones. It is
        /// read when the constructor sizes the mesh array, so it has to be set before construction.
        /// </summary>
        public static int passes = 1;

		/// <summary>
		/// When false, Update only starts the workers, and the caller must call UpdateFinish itself
		/// later in the frame.
		/// </summary>
		public bool autoFinishUpdate = true;

		Map map;
		/// <summary>
		/// Guards mods, which all workers append to at the same time.
		/// </summary>
		object lockmod = new object();
		public bool running;
		TEParticle[] particles;
		TEParticle dummyParticle = new TEParticle();
        /// <summary>
        /// currentParticle is the last slot handed out by Create. maxCurrentParticle is one past
        /// the highest slot that may hold a live particle, and it limits how far workers scan.
        /// </summary>
        int currentParticle, maxCurrentParticle, maxParticles, currentPass;

		IRenderBuffer[] renderBuffers;
		Mesh[] mesh;
		Material material;
		
		// thread things
		public bool collideMapCeiling;
		/// <summary>
		/// Keeps two cores free and clamps to 1..4 workers: 8 cores give 4, 4 cores give 2, and 2
		/// cores give 1.
		/// </summary>
		public static int threadCount = Mathf.Min (4, Mathf.Max (1, SystemInfo.processorCount - 2));
		Thread[] threads;
		Exception[] exceptions;
		List<VoxelModification> mods;
		List<TEGravityWell> wells;
		AutoResetEvent[] autoResetEvents;
		AutoResetEvent[] finishedEvents;
		
		/// <summary>
		/// Each worker writes one past the last index it rendered, or 0 if it rendered none.
		/// UpdateFinish takes the maximum to shrink next frame's scan range.
		/// </summary>
		int[] threadParticleTops;
		int[] threadSplatterCount;
		
		// update values
		float deltaTimeCached;
		TEParticleSystemRenderMethod renderingMethod;
        bool updating = false;

        /// <summary>
        /// Per-thread arrays are sized from threadCount at this point. The mesh array holds one
        /// block of threadCount meshes per pass.
        /// </summary>
        public TEParticleSystem(TEParticleSystemRenderMethod method, int maxcount)
		{
			particles = new TEParticle[0];
			wells = new List<TEGravityWell> ();
			mods = new List<VoxelModification>();
			
			renderBuffers = new IRenderBuffer[threadCount];
			threads = new Thread[threadCount];
			autoResetEvents = new AutoResetEvent[threadCount];
			finishedEvents = new AutoResetEvent[threadCount];
			threadParticleTops = new int[threadCount];
			threadSplatterCount = new int[threadCount];
			
			mesh = new Mesh[threadCount * passes];
			exceptions = new Exception[threadCount];
			
			SetMaxParticles(method, maxcount);
		}

		/// <summary>
		/// Gets the map.
		/// </summary>
		/// <value>The map.</value>
		public Map Map { get { return map; } }
		
		int liveSplatterCount;
		public int LiveSplatter { get { return liveSplatterCount; } }

		public int MaxParticles { get {	return maxParticles; } }

		/// <summary>
		/// Resizing keeps existing particles and only fills the new slots, while shrinking drops
		/// the tail. Every thread gets a fresh render buffer of the chosen kind, and Dx11 loads its
		/// own material.
		/// </summary>
		public void SetMaxParticles(TEParticleSystemRenderMethod method, int max)
		{
			int old = maxParticles;
			
			renderingMethod = method;
			maxParticles = max;
			System.Array.Resize(ref particles, max);
			
			for(int i = old; i < max; i++)
			{
				particles[i] = new TEParticle();
			}

            if (method == TEParticleSystemRenderMethod.Dx11)
            {
                material = Resources.Load<Material>("Effects/TEParticleDx11/TEParticles");
            }
            else
            {
                material = Resources.Load<Material>("Effects/TEParticles/TEParticles");
            }

			// Each worker gets its own buffer, so workers can write geometry without locking.
			for(int i = 0; i < threadCount; i++)
			{
				switch(method)
				{
                    case TEParticleSystemRenderMethod.Dx11: 
                        renderBuffers[i] = new ParticleRenderBuffer();
                        break;
				case TEParticleSystemRenderMethod.Cube:
					renderBuffers[i] = new BlockRenderBuffer(false);
					break;
				case TEParticleSystemRenderMethod.Billboard:
					renderBuffers[i] = new BillboardRenderBuffer();
					break;
				}
			}			
		}
		
		/// <summary>
		/// Starts update for the particle system.
		/// </summary>
		/// <param name="map">Map.</param>
		public void Start(Map map)
		{
			// Set before the threads start, because the worker loop exits as soon as it reads
			// false.
			this.running = true;
			this.map = map;
			for(int i = 0; i < threadCount; i++)
			{
				autoResetEvents[i] = new AutoResetEvent(false);
				finishedEvents[i] = new AutoResetEvent(false);
				threads[i] = new Thread(DoParallelUpdate);
				threads[i].Start(i);
			}
			
			for(int i = 0; i < mesh.Length; i++)
			{
				mesh[i] = new Mesh ();
			}
		}
		
		/// <summary>
		/// Worker loop. It waits in 100 ms slices so it can notice running turning false. A failure
		/// is stored rather than thrown, so the thread keeps looping and UpdateFinish can report
		/// it.
		/// </summary>
		void DoParallelUpdate(object threadnum)
		{
			int num = (int)threadnum;

			while(running)
			{
				while(!autoResetEvents[num].WaitOne(100))
				{
					if(!running)
						break;
				}
				
				try
				{
					DoParallelUpdate(num);
				}
				catch(Exception ex)
				{
					exceptions[num] = ex;
				}
				finally
				{
					// Signalled even after a failure; without it UpdateFinish would block forever
					// in WaitOne.
					finishedEvents[num].Set();
				}
			}
		}
		
		/// <summary>
		/// The index advances before use, so the first particle comes from slot 1. With
		/// maxParticles 4 the slots go 1, 2, 3, 0, 1, and live particles are overwritten. With an
		/// empty pool a shared dummy is returned and never simulated.
		/// </summary>
		public TEParticle Create()
		{
			if(maxParticles == 0)
				return dummyParticle;

            // If we exceed our pool size, push back to the first particle
            currentParticle = (currentParticle + 1) % maxParticles;

            // Update max particles
            if (currentParticle >= maxCurrentParticle)
                maxCurrentParticle = currentParticle + 1;
			
			TEParticle particle = particles[currentParticle];
			particle.Reset();

			return particle;
		}

		public void FixedUpdate()
		{
		}

		/// <summary>
		/// Ignored while stopped or while a previous start hasn't been finished. The cached delta
		/// time is what every worker uses this frame.
		/// </summary>
		public void UpdateStart()
		{
            if (!running || updating)
                return;

            updating = true;
			deltaTimeCached = Time.deltaTime;
			
			// Wells are aged here on the main thread before any worker runs, and the loop walks
			// backwards so RemoveAt doesn't skip entries. A well with lifetime 0.05 and delta 0.1
			// drops to -0.05 and is removed.
			for(int i = wells.Count - 1; i >= 0; i--)
			{
				wells[i].lifetime -= deltaTimeCached;
				
				if(wells[i].lifetime <= 0.0f)
				{
					wells.RemoveAt(i);
				}
			}

			for(int i = 0; i < threadCount; i++)
			{
				// update the billboard transform
				if(renderBuffers[i] is BillboardRenderBuffer)
				{
					((BillboardRenderBuffer)renderBuffers[i]).SetTransform(Camera.main.transform.forward, Camera.main.transform.up);
				}

                // Clears any leftover signal so UpdateFinish can't pass before this frame's work
                // is done.
                finishedEvents[i].Reset();
                autoResetEvents[i].Set();
			}
		}
		
		/// <summary>
		/// Waits for the worker threads and draws the particles.
		/// </summary>
		public void UpdateFinish()
		{
            if (!updating)
                return;

            updating = false;

			liveSplatterCount = 0;
			
			for(int i = 0; i < threadCount; i++)
			{
				finishedEvents[i].WaitOne();
				if(exceptions[i] != null)
				{
					running = false;
					Debug.LogException(exceptions[i]);
					return;
				}
				
				// Fills the mesh for this thread in the current pass's block, at index thread +
				// currentPass * threadCount.
				renderBuffers[i].UpdateMesh (mesh[i + currentPass * threadCount]);
				liveSplatterCount += threadSplatterCount[i];
			}


			// copy these mods to map
			
			foreach(VoxelModification m in mods)
			{
				map.AddModification(m);
			}
			
			mods.Clear();

            // Tops {5, 0, 12} give 12, so next frame the workers scan only slots 0..11.
            maxCurrentParticle = System.Linq.Enumerable.Max(threadParticleTops);

			MaterialPropertyBlock block = new MaterialPropertyBlock ();

            if (renderingMethod == TEParticleSystemRenderMethod.Dx11)
            {
                material.SetFloat("passes", passes);
            }

            // Draws every mesh, starting with the block after the current pass so the oldest pass
            // comes first. With passes 2 and 2 threads, pass 0 fills meshes 0 and 1 and draws 2,
            // 3, 0, 1.
            int i2 = (currentPass + 1) * threadCount;
			for(int i = i2; i < mesh.Length+i2; i++)
			{
				bool shadows = true;
                Graphics.DrawMesh(mesh[i % (passes * threadCount)], Matrix4x4.identity, material, 12, Camera.main, 0, null, shadows, shadows);
			}

			currentPass = (currentPass + 1) % passes;
		}

        public void Update()
		{
			UpdateStart ();
			if(autoFinishUpdate)
			{
				UpdateFinish ();
			}
		}
		
		/// <summary>
		/// Splits slots [0, workSize) into contiguous ranges of workSize / threadCount + 1. With
		/// workSize 10 and 4 threads, split is 3 and the ranges are 0-2, 3-5, 6-8 and 9-9. With
		/// workSize 0, threadEnd is -1 and nothing runs.
		/// </summary>
		void DoParallelUpdate(int num)
		{
			TEParticle p;
            int top = -1;
			float speed;
			int workSize = Mathf.Min(maxParticles, maxCurrentParticle);
			Vector3 velocity;
			int splatterCount = 0;
			renderBuffers[num].Begin(Vector3.zero);
			int split = workSize / threadCount + 1;
			int threadStart = (num) * split;
			int threadEnd = Mathf.Min(threadStart + split - 1, workSize - 1);

			Ray modRay = default(Ray);
			for(int i = threadStart; i <= threadEnd; i++)
			{
				p = particles[i];
				// Dead or expired particles are skipped entirely and are not rendered.
				if(p.lifetime < 0.0f || (p.flags & TEParticleFlag.Alive) == 0)
				{
					continue;
				}
				
				// Static particles skip motion and collision but still age, shrink and render.
				if((p.flags & TEParticleFlag.Static) == 0)
				{
					speed = p.velocity.magnitude;
					// Quadratic drag. With speed 10, drag 0.1 and dt 0.02, the speed becomes 10 -
					// 100 * 0.1 * 0.02 = 9.8.
					speed -= speed * speed * p.drag * deltaTimeCached; 

					velocity = p.velocity;
					velocity.Normalize();

					velocity.x *= speed;
					velocity.y *= speed;
					velocity.z *= speed;

					if((p.flags & TEParticleFlag.NoGravity) == 0)
						velocity.y -= PhysicsHelper.gravity * deltaTimeCached;

					// Each living well pulls the particles within its size toward it.
					for(int w = 0; w < wells.Count; w++)
					{
						// The pull has constant strength gravity * dt toward the well centre and
						// applies only within the well's size, whatever the exact distance.
						Vector3 pull = wells[w].position - p.position;
						if(pull.magnitude <= wells[w].size)
							velocity += pull.normalized * (wells[w].gravity * deltaTimeCached);
					}

					// Counts moving splatter particles that were alive at the start of this step,
					// summed in UpdateFinish into LiveSplatter.
					if((p.flags & TEParticleFlag.Splatter) != 0)
					{
						splatterCount++;
					}

                    // The ray is limited to the distance travelled this step, so only hits
                    // reachable in this frame count.
                    float vmag = velocity.magnitude * deltaTimeCached;
					
					modRay.origin = p.position;
					modRay.direction = velocity;

					float hitDistance;
					Vector3 hitNormal;
					// NoCollisions particles skip the map test entirely.
					if((p.flags & TEParticleFlag.NoCollisions) == 0 && map.IntersectRay(ref modRay, vmag, out hitDistance, out hitNormal, false, (p.flags & TEParticleFlag.CollidesWithProps) == 0, collideMapCeiling))
					{
						// The particle splats, dies, bounces or rests from the hit point.
						p.position = modRay.origin + modRay.direction * hitDistance;
						if((p.flags & TEParticleFlag.Splatter) != 0)
						{
							p.flags &= ~TEParticleFlag.Alive;

							// A zero splatterSize falls back to the particle's own size.
							float radius = p.splatterSize;
							
							if(radius == 0f)
							{
								radius = p.size;
							}
							
							// The flat splat is made a hair past the hit point, inside the voxel the
							// ray entered, so it paints that voxel's face.
							Vector3 inside = p.position + modRay.direction * 0.001f;

							// All workers share mods, so adding is serialised.
							lock(lockmod) {

                                if (GenerationSettings.LowQualitySplatter)
                                {
                                    SplatterShapeAndroid mod = new SplatterShapeAndroid(ref inside, radius, ref hitNormal);
                                    mod.type = VoxelModificationType.Paint;
                                    mod.color = HelperFunctions.ColorToInt(ref p.color);
                                    mods.Add(mod);
                                }
                                else
                                {
                                    SplatterShape mod = new SplatterShape(ref inside, radius, ref hitNormal);
                                    mod.type = VoxelModificationType.Paint;
                                    mod.color = HelperFunctions.ColorToInt(ref p.color);
                                    mods.Add(mod);
                                }
							}
							
							// The splat keeps only horizontal velocity, and the particle is still
							// moved and rendered this frame before its cleared Alive flag takes
							// effect.
							velocity.y = 0.0f;
						}
						else if((p.flags & TEParticleFlag.DestroyOnCollision) != 0)
						{
							p.flags &= ~TEParticleFlag.Alive;
							velocity = Vector3.zero;
						}
						else
						{					
							// Bounces off the surface normal and loses energy twice: once through
							// bounceFactor and once through floorDrag on every axis.
							velocity = Vector3.Reflect(velocity, hitNormal) * PhysicsHelper.bounceFactor;	
							velocity.x *= PhysicsHelper.floorDrag;
							velocity.y *= PhysicsHelper.floorDrag;
							velocity.z *= PhysicsHelper.floorDrag;
							
							// this is a workaround so we don't jitter like crazy
							if(Mathf.Abs(velocity.y) < 1.0f && hitNormal.y != 0.0f)
							{
								p.position += velocity * deltaTimeCached;
								p.flags |= TEParticleFlag.Static;
								velocity.z = velocity.y = velocity.x = 0.0f;
								
							}
						}
					}

					// Runs after any collision too, so a bounced or splatted particle also moves
					// by its new velocity this frame.
					p.position.x += velocity.x * deltaTimeCached;
					p.position.y += velocity.y * deltaTimeCached;
					p.position.z += velocity.z * deltaTimeCached;
					
					p.velocity = velocity;
				}
				
				p.lifetime -= deltaTimeCached;

				// Caps size by remaining life, and only ever shrinks. Lifetime 1 caps it at 0.13,
				// and lifetime -0.3 caps it at 0.
				p.size = Mathf.Min(p.size, (p.lifetime + 0.3f) * 0.1f); // scale the size, so small ones will shrink REAL quick
			
				// Falling below y 0 kills the particle, but it is still rendered this frame.
				if(p.position.y < 0.0f)
				{
					p.flags &= ~TEParticleFlag.Alive;
				}
				
				if(renderingMethod == TEParticleSystemRenderMethod.Dx11)
				{
                    ((ParticleRenderBuffer)renderBuffers[num]).Add(ref p.position, ref p.color, ref p.velocity, p.size);
				}
				else
				{
					// Non-Dx11 buffers get alpha forced to 0 and draw each particle as a cube top
					// face of side size.
					p.color.a = 0;
					renderBuffers[num].AddFace(ref p.position, BlockFace.Top, ref p.color, p.size, p.size, p.size);
				}

				// Records the last rendered index, which becomes top + 1 in threadParticleTops.
				top = i;

			}
			threadSplatterCount[num] = splatterCount;
			threadParticleTops[num] = top + 1;
		}
		
		/// <summary>
		/// The well is aged by UpdateStart each frame and removed once its lifetime reaches 0.
		/// </summary>
		public void Add(TEGravityWell well)
		{
			wells.Add(well);
		}
	}
}
