namespace VoxelEditor
{
    /// <summary>
    /// Information about a specific executable command
    /// </summary>
    public class CommandInfo
    {
    }
}
