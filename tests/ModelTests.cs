/*
 * Builds unit models with ModelFactory and ModelRenderer from a red cube asset registered in
 * Resources. It checks the part meshes, the tag transforms, the collider and rigidbody, and colour
 * adjustment. It also checks how the factory's pool hands out clones and reuses destroyed models.
 * Unit registers the asset and returns its name, so each test asks the factory for the model by
 * name.
 */
using System.Linq;
using UnityEngine;
using VoxelEngine.Models;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        static readonly Color32 Red = new Color32(200, 10, 10, 255);

        /// <summary>An 8-voxel cube put in Resources, cut into torso, neck, left hand and a hand tag.</summary>
        static string Unit(string name)
        {
            var asset = TestWorld.Block(name, 8, 8, 8, Red);
            // The bounds are inclusive cell ranges, so the torso covers y 0..3 and the neck y
            // 3..5, overlapping on layer 3.
            asset.parts = new[]
            {
                new VoxelAssetPart { name = "torso_base", bounds = new IntRect(0, 0, 0, 7, 3, 7) },
                new VoxelAssetPart { name = "neck", bounds = new IntRect(2, 3, 2, 5, 5, 5) },
                new VoxelAssetPart { name = "Hand_Left", bounds = new IntRect(0, 6, 0, 1, 7, 1) },
                new VoxelAssetPart { name = "$HandLeft", bounds = new IntRect(0, 7, 0, 0, 7, 0) },
            };
            Resources.Add(name, asset);
            return name;
        }

        static Mesh MeshOf(VoxelModel m, string part)
        {
            return m.parts.First(p => p.transform.name == part).transform.GetComponent<MeshFilter>().sharedMesh;
        }

        [Fact]
        public void CreateUnitModelBuildsPartsTagsAndBody()
        {
            var factory = new ModelFactory(new Material());
            // The second argument of 2 is the scale that the collider and mesh sizes below are
            // checked against.
            var m = factory.CreateUnitModel(Unit("unit-a"), 2f);
            Assert.True(m.model.activeInHierarchy);
            // The neck's bottom layer belongs to the torso listed before it: one 4x2x4 box remains.
            var neck = MeshOf(m, "neck").vertices;
            Assert.Equal(24, neck.Length);
            Assert.Equal(2, neck.Max(v => v.y) - neck.Min(v => v.y));
            // Part meshes carry the asset's red with alpha 0.
            Assert.All(MeshOf(m, "Hand_Left").colors32, c => Assert.Equal(new Color32(200, 10, 10, 0), c));
            Assert.Equal("Hand_Left", m.GetTag("HandLeft").parent.name);
            Assert.Same(m.model.transform.FindChildDeep("Hand_Left"), m.GetTag("HandLeft").parent);
            Assert.Equal(new Vector3(1.75f, 1.75f, 1.75f), m.collider.size);
            Assert.Equal(new Vector3(0, 0.875f, 0), m.collider.center);
            // The body is built with gravity off and a mass of 80.
            Assert.False(m.rigidBody.useGravity);
            Assert.Equal(80, m.rigidBody.mass);

            // An asset without parts is built as one whole part.
            var whole = TestWorld.Block("unit-d", 4, 4, 4, Red);
            whole.parts = null;
            // The static ModelRenderer.CreateUnitModel takes the asset itself rather than a name.
            m = ModelRenderer.CreateUnitModel(whole, new Material());
            Assert.Equal(24, Assert.Single(m.parts).transform.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }

        [Fact]
        public void PoolClonesTheOriginalAndReusesDestroyedModels()
        {
            var factory = new ModelFactory(new Material());
            var a = factory.CreateUnitModel(Unit("unit-b"));
            // The name lookup ignores case, since UNIT-B lands in the same pool as unit-b.
            var b = factory.CreateUnitModel("UNIT-B");
            Assert.NotSame(a.model, b.model);
            // Both are clones beside the hidden original in the pool's root.
            var root = b.model.transform.parent;
            Assert.Equal(root, a.model.transform.parent);
            // The root holds the inactive original at index 0 and the two clones beside it.
            Assert.Equal(3, root.childCount);
            Assert.False(root.GetChild(0).gameObject.activeSelf);
            Assert.Same(b.model.transform.FindChildDeep("Hand_Left"), b.GetTag("HandLeft").parent);
            Assert.Same(b.model.transform.FindChildDeep("neck"), b.parts[1].transform);
            // Clones share the original's part meshes but each gets its own rigidbody.
            Assert.Same(MeshOf(a, "neck"), MeshOf(b, "neck"));
            Assert.NotNull(b.rigidBody);
            Assert.NotSame(a.rigidBody, b.rigidBody);

            // Destroy only deactivates the model. The next request for the same name returns that
            // same object, active again.
            a.Destroy();
            Assert.False(a.model.activeSelf);
            var c = factory.CreateUnitModel("unit-b");
            Assert.Same(a, c);
            Assert.True(c.model.activeInHierarchy);
            Assert.NotSame(b, factory.CreateUnitModel("unit-b"));
        }

        [Fact]
        public void AdjustColorFunctionChangesMeshColours()
        {
            var factory = new ModelFactory(new Material());
            // The fourth argument is applied to every mesh colour; here it swaps red and blue, so
            // (200, 10, 10) reads back as (10, 10, 200).
            var m = factory.CreateUnitModel(Unit("unit-c"), 1f, null, (ref Color32 c) => new Color32(c.b, c.g, c.r, c.a));
            Assert.All(MeshOf(m, "neck").colors32, c => Assert.Equal(new Color32(10, 10, 200, 0), c));
        }
    }
}
