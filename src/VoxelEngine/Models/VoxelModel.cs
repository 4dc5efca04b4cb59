/*
 * Holds a Unity object hierarchy with handles to its physics and animation components, its
 * per-part voxel data and a case-insensitive map of tag transforms. Clone copies the hierarchy
 * with GameObject.Instantiate and then finds tags and parts again in the copy by transform name.
 * Destroy hands a pooled model back to its PooledVoxelModel and does nothing for any other model.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VoxelEngine.Models
{
    // This class defines a unity model that is made of many smaller parts. These smaller parts are
    // defined as VoxelModelPart. Each VoxelModelPart is standalone, and this class merely puts all 
    // of them together to form a whole.
    public class VoxelModel
    {
        public Rigidbody rigidBody;
        public BoxCollider collider;
        public Animator animator;

        public VoxelModelPart[] parts;
        public Vector3 forward, up;
        Dictionary<string, Transform> tags;

        GameObject unityModel;
        public GameObject model
        {
            get { return unityModel; }
        }

        internal void SetModel(GameObject value)
        {
            unityModel = value;
        }

        public Transform transform { get { return model.transform; } }

        /// <summary>
        /// Set by PooledVoxelModel on the clones it makes; Clone does not copy it, so Destroy does
        /// nothing while it is null.
        /// </summary>
        internal PooledVoxelModel pool;

        public VoxelModel()
        {
            tags = new Dictionary<string, Transform>();
        }

        public void SetActive(bool value)
        {
            model.SetActive(value);
        }

        /// <summary>
        /// Keys are lowercased, so names that differ only in case share one entry and a later call
        /// replaces the earlier transform.
        /// </summary>
        public void AddTag(string name, Transform transform)
        {
            tags[name.ToLower()] = transform;
        }

        public Transform GetTag(string name)
        {
            Transform value;
            if (tags.TryGetValue(name.ToLower(), out value))
                return value;
            return null;
        }
            
        public VoxelModel Clone()
        {
            var modelCopy = new VoxelModel();
            modelCopy.SetModel((GameObject)GameObject.Instantiate(model));
            modelCopy.model.name = model.name;
            modelCopy.model.SetActive(true);

            // Tags and parts are looked up by transform name in the copy, so each needs a name
            // that picks it out in the hierarchy for the clone to point at the right object.
            foreach (var kvp in tags)
            {
                modelCopy.AddTag(kvp.Key, modelCopy.model.transform.FindChildDeep(kvp.Value.name));
            }

            modelCopy.animator = modelCopy.model.GetComponentInChildren<Animator>();
            modelCopy.collider = modelCopy.model.GetComponent<BoxCollider>();
            modelCopy.rigidBody = modelCopy.model.GetComponent<Rigidbody>();
            // Forcing sleep makes the copy start at rest.
            if (modelCopy.rigidBody != null) modelCopy.rigidBody.Sleep();
            
            modelCopy.forward = forward;
            modelCopy.up = up;
            modelCopy.parts = new VoxelModelPart[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
            {
                modelCopy.parts[i] = new VoxelModelPart
                {
                    voxeldata = parts[i].voxeldata,
                    transform = modelCopy.model.transform.FindChildDeep(parts[i].transform.name),
                    center = parts[i].center
                };
            }

            return modelCopy;
        }

        public void Destroy()
        {
            if (pool != null)
            {
                pool.Destroy(this);
            }
        }
    }

    public class VoxelModelPart
    {
        public Transform transform;
        public VoxelData voxeldata;
        public Vector3 center;
    }
}
