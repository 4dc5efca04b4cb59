/*
 * Drives TEParticleSystem and VEParticleSystem over small floor maps. It checks gravity, drag and
 * gravity wells, bouncing, coming to rest, collision flags, pooling, splatter painting tile
 * voxels, and vertex counts of the meshes drawn. The constructor fixes Time.deltaTime at Dt for
 * the TE updates. VE tests instead advance Time.timeSinceLevelLoad by Dt before each StartUpdate
 * and FinishUpdate pair. Private meshes and worker meshes are read by reflection, and each test
 * stops its systems, and where splatter was used ResourceUpdater, at the end.
 */
using System.Linq;
using System.Reflection;
using TileEngine.Particles;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.TileEngine.Generators;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    public class ParticleTests
    {
        // Voxel centres of a 16-voxel tile: x = cell + (i + 0.5) / 16, y = (j + 0.75) / 16.
        const float X1 = 1.53125f, X0 = 0.53125f, Z = 1.53125f, Top = 0.984375f, Dt = 0.05f;

        public ParticleTests()
        {
            new GameObject().AddComponent<Camera>();
            Time.deltaTime = Dt;
        }

        /// <summary>3x2x3 map whose floor cells each hold a 16^3 block.</summary>
        static Map World()
        {
            var manager = TestWorld.Manager(TestWorld.Block("pfloor", 16, 16, 16, new Color32(10, 20, 30, 255)));
            return TestWorld.Floor(3, 2, 3, manager.GetResource("pfloor"));
        }

        static TEParticleSystem StartTE(Map map, TEParticleSystemRenderMethod method, int max)
        {
            // threadCount is static and is set before each system is built.
            TEParticleSystem.threadCount = 2;
            var system = new TEParticleSystem(method, max);
            system.Start(map);
            return system;
        }

        static TEParticle Emit(TEParticleSystem system, float x, float y, Vector3 velocity, TEParticleFlag flags = 0, float drag = 0)
        {
            // Create hands out a slot, which Emit then fills. Only slots given the Alive flag here
            // take part in updates.
            var p = system.Create();
            p.flags = TEParticleFlag.Alive | flags;
            p.lifetime = 5;
            p.size = 0.1f;
            p.drag = drag;
            p.color = new Color32(200, 0, 0, 255);
            p.position = new Vector3(x, y, Z);
            p.velocity = velocity;
            return p;
        }

        static void Frames(TEParticleSystem system, int n)
        {
            for (int i = 0; i < n; i++)
                system.Update();
        }

        static Mesh[] Meshes(object owner, string field)
        {
            // Reads a private instance field of the owner, expected to be a Mesh array.
            return (Mesh[])owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static Mesh[] WorkerMeshes(VEParticleSystem system)
        {
            // Each worker object of the VE system holds its own private mesh field.
            var workers = (object[])typeof(VEParticleSystem).GetField("_workers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            return workers.Select(w => (Mesh)w.GetType().GetField("mesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w)).ToArray();
        }

        // After the tile's remesh, a splat of (200, 0, 0) at (X0, Z) has painted the top voxel under it
        // 70/30 over (10, 20, 30), or plain with LowQualitySplatter (set back off here); one 0.7 away
        // keeps its colour. The tile's data is flattened as the remesh does.
        static void AssertSplatPainted(Tile tile, bool lowQuality)
        {
            GenerationSettings.LowQualitySplatter = false;
            // Painting and remeshing finish outside the update call, so this polls for up to 5000
            // ms until the tile's resource has mesh data and its chunk is dirty.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => tile.resource.meshData != null && tile.cell.chunk.dirty, 5000));
            var copy = new ArrayVoxelData(16, 16, 16);
            ((ModifiedVoxelData)tile.resource.voxelData).CopyTo(copy);
            // The 70/30 mix gives 0.7*200 + 0.3*10 = 143, 0.3*20 = 6 and 0.3*30 = 9. Voxel (8, 15,
            // 8) is the top voxel under X0 and Z.
            Assert.Equal(HelperFunctions.ToInt(lowQuality ? new Color32(200, 0, 0, 255) : new Color32(143, 6, 9, 255)), copy.GetData(8, 15, 8));
            Assert.Equal(HelperFunctions.ToInt(new Color32(10, 20, 30, 255)), copy.GetData(0, 15, 0));
        }

        [Theory]
        [InlineData(TEParticleSystemRenderMethod.Cube, 20, false)]
        [InlineData(TEParticleSystemRenderMethod.Billboard, 4, false)]
        [InlineData(TEParticleSystemRenderMethod.Dx11, 1, true)]
        public void TEParticlesFallBounceRestAndSplatterPaintsTheMap(TEParticleSystemRenderMethod method, int verticesPerParticle, bool lowQuality)
        {
            GenerationSettings.LowQualitySplatter = lowQuality;
            // Registers the material under the path the Dx11 method loads it from.
            Resources.Add("Effects/TEParticleDx11/TEParticles", new Material());
            var map = World();
            var system = StartTE(map, method, 8);
            // One particle starts just above the top surface, one is thrown down at 6 per second
            // in the next cell, and a splatter particle drops from y 2 in cell 0.
            var rest = Emit(system, X1, 1.1f, Vector3.zero);
            var bounce = Emit(system, X1 + 1, 2f, new Vector3(0, -6, 0));
            var splatter = Emit(system, X0, 2f, Vector3.zero, TEParticleFlag.Splatter);

            Frames(system, 1);
            // After one frame the velocity is already -9.8 * Dt = -0.49, and the position has
            // moved by that velocity times Dt: 1.1 - 0.0245 = 1.0755.
            Assert.Equal(1.1f - 9.8f * Dt * Dt, rest.position.y, 4);
            Assert.Equal(-9.8f * Dt, rest.velocity.y, 4);
            Assert.Equal(1, system.LiveSplatter);

            Frames(system, 3);
            Assert.True(bounce.velocity.y > 0 && bounce.position.y > Top);
            Assert.Equal(TEParticleFlag.Alive | TEParticleFlag.Static, rest.flags);
            float restY = rest.position.y;

            Frames(system, 8);
            Assert.Equal(restY, rest.position.y);
            // Once Static, the resting particle stays fixed, somewhere within 0.2 above the top
            // voxel row.
            Assert.True(restY > Top && restY < Top + 0.2f);
            Assert.Equal(TEParticleFlag.None, splatter.flags & TEParticleFlag.Alive);
            // The splatter stops at y 1, the top of the floor cell, and dies there.
            Assert.Equal(1f, splatter.position.y, 4);
            Assert.Equal(0, system.LiveSplatter);
            AssertSplatPainted(map[0, 0, 1][0], lowQuality);
            // The neighbouring tile still uses its shared resource, so only the tile that was hit
            // gets its own copy of the data.
            Assert.Same(map[1, 0, 1][0].sharedResource, map[1, 0, 1][0].resource);
            // Two live particles remain. Each takes 20 vertices as a cube, 4 as a billboard and 1
            // with Dx11.
            Assert.Equal(2 * verticesPerParticle, Meshes(system, "mesh").Sum(m => m.vertexCount));

            system.running = false;
            ResourceUpdater.Stop();
        }

        [Fact]
        public void ParticlesFallingOntoATileStopAtItsSurface()
        {
            // 12-voxel slabs, surface at y 1: a step that ends in the top voxel is a hit.
            var slab = TestWorld.Manager(TestWorld.Block("slab", 12, 12, 12, new Color32(10, 20, 30, 255))).GetResource("slab");
            var map = TestWorld.Floor(2, 2, 2, slab);
            var te = StartTE(map, TEParticleSystemRenderMethod.Cube, 4);
            var land = Emit(te, 1.3f, 1.7f, Vector3.zero);
            var destroy = Emit(te, 0.3f, 1.7f, Vector3.zero, TEParticleFlag.DestroyOnCollision);
            Time.timeSinceLevelLoad = 0;
            var ve = new VEParticleSystem();
            ve.Initialize(map, 4);
            ve.Add((ref Particle p) => { p.lifetime = 5; p.size = 0.1f; p.position = new Vector3(1.3f, 1.7f, Z); });
            for (int i = 0; i < 40; i++)
            {
                Time.timeSinceLevelLoad += Dt;
                te.Update();
                ve.StartUpdate();
                ve.FinishUpdate();
            }
            Assert.Equal(TEParticleFlag.Alive | TEParticleFlag.Static, land.flags);
            Assert.InRange(land.position.y, 1f, 1f + 1 / 12f);
            Assert.Equal(TEParticleFlag.None, destroy.flags & TEParticleFlag.Alive);
            Assert.InRange(destroy.position.y, 1f, 1.7f);
            Assert.InRange(WorkerMeshes(ve).SelectMany(m => m.vertices).First().y, 1f - 1 / 12f, 1f + 1 / 12f);
            te.running = false;
            ve.Disable();
        }

        [Fact]
        public void TEFlagsDragAndEverySlotMovedOncePerFrame()
        {
            var map = World();
            var system = StartTE(map, TEParticleSystemRenderMethod.Cube, 9);
            // In the empty upper layer, flying sideways without gravity: each slot moves by v * dt once.
            var flying = Enumerable.Range(0, 5).Select(i => Emit(system, 0.5f, 3f, new Vector3(2, 0, 0), TEParticleFlag.NoGravity)).ToArray();
            var dragged = Emit(system, 0.5f, 3f, new Vector3(2, 0, 0), TEParticleFlag.NoGravity, 0.5f);
            var destroy = Emit(system, X1, 1.2f, Vector3.zero, TEParticleFlag.DestroyOnCollision);
            var through = Emit(system, X1 + 1, 1.2f, Vector3.zero, TEParticleFlag.NoCollisions);
            // A living well pulls the particles within its size toward it; the flying ones are beyond it.
            var pulled = Emit(system, 2.5f, 3.5f, Vector3.zero, TEParticleFlag.NoGravity);
            // The well at y 4 pulls the particle 0.5 below it, within its size of 1. The flying
            // particles are more than 2 away.
            system.Add(new TEGravityWell { position = new Vector3(2.5f, 4f, Z), gravity = 10, lifetime = 1, size = 1 });

            Frames(system, 1);
            Assert.All(flying, p => Assert.Equal(0.5f + 2 * Dt, p.position.x, 4));
            Assert.All(flying, p => Assert.Equal(3f, p.position.y));
            // Quadratic drag: speed loses speed^2 * drag * dt.
            Assert.Equal(2 - 4 * 0.5f * Dt, dragged.velocity.x, 4);
            // The pull is applied like gravity: velocity 10 * Dt = 0.5 and position 3.5 + 0.025.
            Assert.Equal(10 * Dt, pulled.velocity.y, 4);
            Assert.Equal(3.5f + 10 * Dt * Dt, pulled.position.y, 4);

            Frames(system, 12);
            // On collision the particle dies above y 0.5, while the one without collisions falls
            // through below y 0 and is also gone by frame 13.
            Assert.Equal(TEParticleFlag.None, destroy.flags & TEParticleFlag.Alive);
            Assert.True(destroy.position.y > 0.5f);
            Assert.Equal(TEParticleFlag.None, through.flags & TEParticleFlag.Alive);
            Assert.True(through.position.y < 0);
            // Only splatter modifies voxels, so the tile hit by the collision particle keeps its
            // plain data.
            Assert.IsNotType<ModifiedVoxelData>(map[1, 0, 1][0].resource.voxelData);

            system.running = false;
        }

        [Fact]
        public void TEPoolGrowsAndShrinks()
        {
            var system = StartTE(World(), TEParticleSystemRenderMethod.Billboard, 2);
            var a = Emit(system, 0.5f, 3f, Vector3.zero, TEParticleFlag.NoGravity);
            var b = Emit(system, 1.5f, 3f, Vector3.zero, TEParticleFlag.NoGravity);
            // A full pool hands out its oldest slot again.
            Assert.Same(a, Emit(system, 0.5f, 3f, Vector3.zero, TEParticleFlag.NoGravity));

            // Growing the pool to 4 adds fresh slots: four distinct particles, drawn at 4
            // billboard vertices each.
            system.SetMaxParticles(TEParticleSystemRenderMethod.Billboard, 4);
            var c = Emit(system, 2.5f, 3f, Vector3.zero, TEParticleFlag.NoGravity);
            var d = Emit(system, 2.5f, 3f, Vector3.zero, TEParticleFlag.NoGravity);
            Assert.Equal(4, new[] { a, b, c, d }.Distinct().Count());
            Frames(system, 1);
            Assert.Equal(4 * 4, Meshes(system, "mesh").Sum(m => m.vertexCount));

            // Shrinking to 1 draws one particle, and Create keeps returning that single slot. Even
            // at 0, Create still returns a slot.
            system.SetMaxParticles(TEParticleSystemRenderMethod.Billboard, 1);
            Frames(system, 1);
            Assert.Equal(4, Meshes(system, "mesh").Sum(m => m.vertexCount));
            Assert.Same(system.Create(), system.Create());

            system.SetMaxParticles(TEParticleSystemRenderMethod.Billboard, 0);
            Assert.Same(system.Create(), system.Create());
            Assert.Equal(0, system.MaxParticles);
            system.running = false;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VEParticlesMoveRestDrawAndSplatterPaints(bool lowQuality)
        {
            GenerationSettings.LowQualitySplatter = lowQuality;
            var map = World();
            Time.timeSinceLevelLoad = 0;
            var system = new VEParticleSystem();
            system.Initialize(map, 8);
            // A particle resting above X1, a splatter particle dropping above X0, and a particle
            // without gravity at X1 + 1 in the upper layer.
            system.Add((ref Particle p) => { p.lifetime = 5; p.size = 0.1f; p.position = new Vector3(X1, 1.1f, Z); });
            system.Add((ref Particle p) => { p.lifetime = 5; p.size = 0.1f; p.position = new Vector3(X0, 2f, Z); p.color = new Color32(200, 0, 0, 255); p.flags |= ParticleFlags.IsSplatter; });
            system.Add((ref Particle p) => { p.lifetime = 5; p.size = 0.1f; p.position = new Vector3(X1 + 1, 3f, Z); p.flags |= ParticleFlags.NoGravity; });
            float[] ys = new float[12];
            for (int i = 0; i < ys.Length; i++)
            {
                Time.timeSinceLevelLoad += Dt;
                system.StartUpdate();
                system.FinishUpdate();
                if (i == 0)
                    Assert.Equal(1, system.LiveSplatter);
                // The vertices of a VE particle sit at its position, so the first vertex at x X1
                // gives that particle's height for the frame.
                ys[i] = WorkerMeshes(system).SelectMany(m => m.vertices).First(v => v.x == X1).y;
            }
            // Falls under gravity (its acceleration, zero at first, takes effect from the second frame).
            Assert.True(ys[2] < ys[1] && ys[1] < 1.1f);
            // Come to rest on the tile and stay there.
            Assert.True(ys[11] > Top && ys[11] < Top + 0.2f);
            Assert.Equal(ys[6], ys[11]);
            // After the splatter dies, two particles remain at four vertices each, and the one
            // without gravity is still at its starting point.
            Assert.Equal(8, WorkerMeshes(system).Sum(m => m.vertexCount));
            Assert.Contains(new Vector3(X1 + 1, 3f, Z), WorkerMeshes(system).SelectMany(m => m.vertices));
            Assert.Equal(0, system.LiveSplatter);
            AssertSplatPainted(map[0, 0, 1][0], lowQuality);

            system.Disable();
            // After Disable, an Add still runs its initialiser at the next StartUpdate, and the
            // system reports it is not busy.
            bool called = false;
            system.Add((ref Particle p) => called = true);
            system.StartUpdate();
            Assert.True(called);
            Assert.False(system.IsBusy);
            ResourceUpdater.Stop();
        }

        [Fact]
        public void ConvertToParticlesEmitsTheHitVoxels()
        {
            var map = World();
            var system = new VEParticleSystem();
            system.Initialize(map, 256);
            // This cube spans 1.35..1.65 on x and z and 0.75..1.05 on y. Voxel x centres 1 + (i +
            // 0.5) / 16 fall inside for i 6..9 (1.40625..1.59375), and y centres (j + 0.75) / 16
            // fall inside for j 12..15 (0.796875..0.984375).
            var shape = new CubeShape(new Bounds(new Vector3(1.5f, 0.9f, 1.5f), new Vector3(0.3f, 0.3f, 0.3f)));
            var positions = new System.Collections.Generic.List<Vector3>();
            map.ConvertToParticles(system, shape, 0, (ref Particle p) =>
            {
                // Each emitted particle takes the voxel's colour with alpha 1 and only the IsAlive
                // flag.
                Assert.Equal(new Color32(10, 20, 30, 1), p.color);
                Assert.Equal(ParticleFlags.IsAlive, p.flags);
                positions.Add(p.position);
            });
            // Voxels 6..9 on x and z, 12..15 on y have their centres inside the cube.
            var tile = map[1, 0, 1][0];
            var expected = from x in Enumerable.Range(6, 4) from y in Enumerable.Range(12, 4) from z in Enumerable.Range(6, 4) select tile.VoxelToWorld(x, y, z);
            Assert.Equal(expected.OrderBy(v => v.ToString()), positions.OrderBy(v => v.ToString()));

            Time.timeSinceLevelLoad += Dt;
            system.StartUpdate();
            system.FinishUpdate();
            // The 64 emitted particles are drawn at four vertices each.
            Assert.Equal(64 * 4, WorkerMeshes(system).Sum(m => m.vertexCount));
            system.Disable();
        }
    }
}
