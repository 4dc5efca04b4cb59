/*
 * Serializable record of one tile inside a template cell, holding its name, facing, mirror,
 * resource facing and scale, offset and group id as CopyToMap reads them.
 */
using System;
using TileEngine;
using UnityEngine;

[Serializable]
public class TemplateTile
{
    [SerializeField]
    public Vector3 offset;
    
    [SerializeField]
    public float scale;
    
    [SerializeField]
    public string tile;
    
    [SerializeField]
    public TileFacing facing;

    [SerializeField]
    public TileMirror mirror;

    [SerializeField]
    public TileFacing resourceFacing;
    
    [SerializeField]
    public float resourceScale;
    
    [SerializeField]
    public int groupId;
}
