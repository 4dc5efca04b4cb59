/*
 * Builds Unity object hierarchies from a VoxelAsset. CreateModel gives each asset part a child
 * object with its own greedy-meshed Mesh, or turns the part into a named tag when its name starts
 * with "$". CreateUnitModel wraps that result in a scaled, rotated holder, adds a BoxCollider and
 * Rigidbody, and reparents the hand tags onto hand bones. One render buffer and one surface
 * extractor serve every part of a model, and each part's Mesh is filled from the buffer before the
 * next part is extracted.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using VoxelEngine.Renderers;

namespace VoxelEngine.Models
{
    public static class ModelRenderer
    {
        /// <summary>
        /// The hierarchy ends up as outer object, then "$rotate", then CreateModel's root, then the
        /// parts. The returned model's root is switched to the outer object, so the collider, the
        /// rigidbody and the hand search all work at that top level.
        /// </summary>
        public static VoxelModel CreateUnitModel(VoxelAsset asset, Material material, float scale = 1.0f, string animationController = null, AdjustColorFunction adjustment = null)
        {
            var parent = new GameObject(asset.name);

            var modelmat = new GameObject("$rotate");
            modelmat.transform.parent = parent.transform;

            var model = CreateModel(asset, material, animationController, adjustment);
            model.model.transform.parent = modelmat.transform;
            model.SetModel(parent);

            // Dividing by the asset's x size makes the model about scale units wide; for example,
            // scale 1 and dx 20 give s = 0.05. LookRotation(Vector3.back) turns the mesh half a
            // turn about Y.
            var s = scale / asset.dx;
            modelmat.transform.localRotation = Quaternion.LookRotation(Vector3.back);
            modelmat.transform.localScale = Vector3.one * s;

            BoxCollider collider = model.collider = parent.AddComponent<BoxCollider>();
            // The footprint is square, using the larger of the x and z extents, so turning about Y
            // never leaves the mesh outside it. Example: x 0..10, z 0..6 and y 0..20 give size
            // (10, 20, 10) * s and centre (0, 10, 0) * s.
            var size = Mathf.Max(asset.bounds.x2 - asset.bounds.x1, asset.bounds.z2 - asset.bounds.z1);
            collider.size = new Vector3(size, asset.bounds.y2 - asset.bounds.y1, size) * s;
            collider.center =(new Vector3(0, asset.bounds.y1 + asset.bounds.y2, 0) * 0.5f) * s;
            
            // The body responds to forces but ignores gravity and never tips over; the drag of 10
            // damps its motion quickly.
            Rigidbody rigid = model.rigidBody = parent.AddComponent<Rigidbody>();
            rigid.useGravity = false;
            rigid.freezeRotation = true;
            rigid.isKinematic = false;
            rigid.mass = 80;
            rigid.drag = 10;

            tie(model, "HandLeft", "Hand_Left");
            tie(model, "HandRight", "Hand_Right");


            return model;
        }
        /// <summary>
        /// Reparents the transform tagged tagName (matched without regard to case) under the child
        /// called childName. When either is missing, it logs and leaves the hierarchy as it was.
        /// </summary>
        static void tie(VoxelModel model, string tagName, string childName)
        {
            var item = model.GetTag(tagName);
            if (item == null)
            {
                Debug.Log("Item not found: "+tagName);
                return;
            }

            var hand = model.model.transform.FindChildDeep(childName);
            if (hand != null) item.parent = hand;
            else Debug.Log("Hand not found: "+childName);

        }

        public static VoxelModel CreateModel(VoxelAsset asset, Material material, string animationController = null, AdjustColorFunction adjustment = null)
        {
            VoxelModel result = new VoxelModel();

            IRenderBuffer buffer;
            // Bottom faces are rendered (renderBottom true) and no UVs are made; with an
            // adjustment, each face colour passes through it first.
            if (adjustment == null) buffer = new SimpleRenderBuffer(false, true);
            else buffer = new AdjustableSimpleRenderBuffer(adjustment, false, true);
            GreedySurfaceExtractor extractor = new GreedySurfaceExtractor(asset.dx, asset.dy, asset.dz);

            GameObject partObject;
            List<VoxelModelPart> parts = new List<VoxelModelPart>();

            var parent = new GameObject(asset.name);
            parent.transform.position = new Vector3(0, 0, 0);
            result.SetModel(parent);

            // Part names are matched case-insensitively. The arm and torso offsets become the
            // model's forward and up, and the world axes are used when those parts are absent.
            var neckPart = asset.parts?.FirstOrDefault(a => a.name.ToLower() == "neck");
            var torsoBasePart = asset.parts?.FirstOrDefault(a => a.name.ToLower() == "torso_base");
            var leftArmBasePart = asset.parts?.FirstOrDefault(a => a.name.ToLower() == "l_arm_base");
            result.forward = leftArmBasePart == null ? Vector3.forward : leftArmBasePart.centerOffset;
            result.up = torsoBasePart == null ? Vector3.up : torsoBasePart.centerOffset;

            // The anchor point is the centre of the neck part's bounds, or, without a neck, the
            // middle of the x/z footprint at y = 0.
            var realcenter = neckPart == null ? new Vector3(asset.dx, 0, asset.dz) * 0.5f :
                new Vector3((neckPart.bounds.x1 + neckPart.bounds.x2) * 0.5f, (neckPart.bounds.y1 + neckPart.bounds.y2) * 0.5f, (neckPart.bounds.z1 + neckPart.bounds.z2) * 0.5f);

            if (animationController != null)
            {
                result.animator = parent.AddComponent<Animator>();
                result.animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(animationController);
            }

            var assetParts = asset.parts;
            // An asset without parts is treated as one part spanning its whole bounds, so the loop
            // runs at least once.
            if (assetParts == null || assetParts.Length == 0)
                assetParts = new[] { new VoxelAssetPart { bounds = asset.bounds, centerOffset = Vector3.zero, name = asset.name } };
            var children = new List<GameObject>();
            for (int i = 0; i < assetParts.Length; i++)
            {
                VoxelAssetPart p = assetParts[i];

                var partcenter = new Vector3((p.bounds.x2 + p.bounds.x1), (p.bounds.y1 + p.bounds.y2), (p.bounds.z1 + p.bounds.z2)) * 0.5f;
                if (i == 0)
                    parent.name = p.name;

                partObject = new GameObject(p.name);
                partObject.transform.parent = parent.transform;
                // Puts the anchor at the parent's origin. Example: neck bounds x 8..12, y 20..24,
                // z 8..12 give realcenter (10, 22, 10); a part with bounds 0..4, 0..10, 0..4 and
                // zero offset has partcenter (2, 5, 2) and localPosition (-8, -17, -8).
                partObject.transform.localPosition = -realcenter + partcenter + p.centerOffset;

                children.Add(partObject);
                // Only non-"$" parts get a mesh and an entry in result.parts, so result.parts can
                // be shorter than asset.parts and its indices need not match.
                if (!p.name.StartsWith("$"))
                {
                    var data = asset.ToVoxelData(p, true, false);
                    extractor.ExtractSurface(buffer, data, true, p.centerOffset);
                    
                    Mesh m = new Mesh();
                    buffer.UpdateMesh(m);

                    var mf = partObject.AddComponent<MeshFilter>();
                    mf.sharedMesh = m;

                    var mr = partObject.AddComponent<MeshRenderer>();
                    mr.sharedMaterial = material;
                    parts.Add(new VoxelModelPart { transform = partObject.transform, voxeldata = data, center = buffer.Center });
                }
                else
                {
                    // This is a tag
                    result.AddTag(p.name.Substring(1), partObject.transform);
                }
            }

            result.parts = parts.ToArray();
            return result;
        }
    }
}
