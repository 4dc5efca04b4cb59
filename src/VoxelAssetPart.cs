using System;
using UnityEngine;

/// <summary>
/// Part data for a VoxelAsset file.
/// </summary>
[Serializable]
public class VoxelAssetPart
{
    /// <summary>
    /// Name of the part, eg "block", "shade" or whatever model reference wants.
    /// </summary>
    [SerializeField, HideInInspector]
    public string name;

    /// <summary>
    /// Bounds for part data in source VoxelAsset.
    /// </summary>
    [SerializeField, HideInInspector]
    public IntRect bounds;

    /// <summary>
    /// Part offset from 0,0,0 expected from asset (0,0,0).
    /// </summary>
    [SerializeField, HideInInspector]
    public Vector3 centerOffset;
}
