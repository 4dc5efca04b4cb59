using TileEngine.Generators;
using TileEngine.TileMap;
using UnityEngine;

/// <summary>
/// Builds a random map from the scene's resource managers when the scene starts and draws every
/// chunk of it each frame.
/// </summary>
public class MapController : MonoBehaviour
{
    [SerializeField]
    public VoxelResourceManager voxelResourceManager;
    [SerializeField]
    public TemplateResourceManager templateResourceManager;
    [SerializeField]
    public Material material;
    /// <summary>
    /// True builds a RandomOutdoorMap, false a RandomZombieMap.
    /// </summary>
    [SerializeField]
    public bool outdoor;

    public Map Map { get; private set; }

    public void Start()
    {
        Map = outdoor
            ? RandomOutdoorMap.Create(voxelResourceManager, templateResourceManager)
            : RandomZombieMap.Create(voxelResourceManager, templateResourceManager);
    }

    public void Update()
    {
        // Reading Chunk.Mesh rebuilds the chunks marked dirty.
        foreach (var chunk in Map.Chunks.Enumerate)
            Graphics.DrawMesh(chunk.Mesh, Matrix4x4.identity, material, 0, Camera.main);
    }

    public void OnDestroy()
    {
        Map.Dispose();
    }
}
