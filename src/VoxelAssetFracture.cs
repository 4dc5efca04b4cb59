using System;
using UnityEngine;

/// <summary>
/// Fractured part data for VoxelAsset
/// </summary>
[Serializable]
public class VoxelAssetFracture
{
    /// <summary>
    /// Bounds of one fracture piece, in the asset's voxel coordinates.
    /// </summary>
    [SerializeField, HideInInspector]
    public string fracturer;

    [SerializeField, HideInInspector]
    public IntRect bounds;
}
