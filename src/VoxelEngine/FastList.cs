using System.Collections.Generic;

namespace VoxelEngine
{
    /// <summary>
    /// List used by the render buffers; ToArrayCopy returns a new array of the items.
    /// </summary>
    public class FastList<T> : List<T>
    {
        public T[] ToArrayCopy()
        {
            return ToArray();
        }
    }
}
