/*
 * Keeps a hidden template VoxelModel under a "$Models" scene object and hands out clones of it.
 * Instantiate reuses returned models from a stack before it clones again, and VoxelModel.Destroy
 * sends a pooled clone back here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelEngine.Models
{
    public class PooledVoxelModel
    {
        Stack<VoxelModel> pool;
        VoxelModel original;
        GameObject root;

        public PooledVoxelModel(VoxelModel source)
        {
            var parent = GameObject.Find("$Models");
            if (parent == null)
                parent = new GameObject("$Models");

            root = new GameObject(source.model.name);
            root.transform.parent = parent.transform;

            original = source;
            original.model.SetActive(false);
            original.model.transform.parent = root.transform;
            pool = new Stack<VoxelModel>();
        }

        public VoxelModel Instantiate()
        {
            VoxelModel result;
            if (pool.Count > 0)
                result = pool.Pop();
            else
            {
                result = original.Clone();
                result.pool = this;
                result.model.transform.parent = root.transform;
            }

            // Switching off and on makes each handed-out model pass through a disable and an
            // enable, including a fresh clone that Clone already activated.
            result.SetActive(false);
            result.SetActive(true);

            return result;
        }

        public void Destroy(VoxelModel model)
        {
            model.model.SetActive(false);
            pool.Push(model);
        }
    }
}
