namespace VoxelEditor
{
    /// <summary>
    /// Model tree to arrange voxel structures and modifiers together editing voxels
    /// </summary>
    public class ModelTree : VoxelEngine.VoxelEditor.Scenes.ModelTreeNode
    {
    }
}
