using System;
using UnityEngine;

namespace Assets.Scripts.TileEngine
{
    /// <summary>
    /// Stored template: a dx by dy by dz grid of cells, indexed x + y*dx + z*dx*dy.
    /// </summary>
    public class TemplateAsset : ScriptableObject
    {
        public int dx;
        public int dy;
        public int dz;

        public TemplateCell[] cells;
    }

    /// <summary>
    /// The tiles placed in one template cell.
    /// </summary>
    [Serializable]
    public class TemplateCell
    {
        public TemplateTile[] tiles;
    }

    /// <summary>
    /// Named entry in TemplateResourceManager's list.
    /// </summary>
    [Serializable]
    public class TemplateResource
    {
        public string name;
        public TemplateAsset asset;
    }
}
