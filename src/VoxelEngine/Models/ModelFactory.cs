/*
 * Caches one PooledVoxelModel per asset name, unit flag, scale and animation controller. It loads
 * and builds the model on first request and hands out instances of the cached model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelEngine.Renderers;
using TileEngine;

namespace VoxelEngine.Models
{
	public class ModelFactory
	{
		private Material _material;
		private Dictionary<string, PooledVoxelModel> _pooledModels;
		public ModelFactory (Material material)
		{
			_material = material;
			_pooledModels = new Dictionary<string, PooledVoxelModel>();
		}

		public VoxelModel CreateUnitModel(string assetName, float scale = 1f, string animationcontroller = null, AdjustColorFunction adjustment=null)
		{
			PooledVoxelModel model = GetPooledModel(assetName, true, scale, animationcontroller, adjustment);
			
			return model.Instantiate();
		}

		private PooledVoxelModel GetPooledModel(string name, bool isUnitModel, float scale, string animationcontroller, AdjustColorFunction adjustment)
		{
			PooledVoxelModel pm;

			// The key is the lowercased name, "unit" for unit models, the scale and the lowercased
			// controller; Tree as a unit at scale 1 with no controller gives treeunit1. The
			// adjustment is not part of the key, so a later call with another adjustment gets the
			// model built with the first.
			if (_pooledModels.TryGetValue(name.ToLowerInvariant()+(isUnitModel?"unit":"")+scale+(animationcontroller ?? "").ToLowerInvariant(), out pm))
			{
				return pm;
			}
			else
			{
				// Not in dictionary
				VoxelAsset asset = Resources.Load<VoxelAsset>(name);
				VoxelModel vm;
				if (isUnitModel)
					vm = ModelRenderer.CreateUnitModel (asset, _material, scale, animationcontroller, adjustment);
				else
					vm = ModelRenderer.CreateModel (asset, _material, animationcontroller, adjustment);
				pm = _pooledModels[name.ToLowerInvariant()+(isUnitModel?"unit":"")+scale+(animationcontroller ?? "").ToLowerInvariant()] = new PooledVoxelModel(vm);
				
				return pm;
			}
		}
	}
}
