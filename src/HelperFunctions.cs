using UnityEngine;

/// <summary>
/// Colour packing for voxel data, plus transform lookup. A stored colour is
/// (r | g &lt;&lt; 8 | b &lt;&lt; 16) + 1, so that 0 means an empty voxel; bits 24 and up hold flags.
/// </summary>
public static class HelperFunctions
{
    /// <summary>
    /// Undoes the +1 and unpacks r, g and b; flag bits 24 and up are ignored and alpha is 255.
    /// </summary>
    public static Color32 IntToColor(int value)
    {
        value -= 1;
        return new Color32((byte)(value & 0xff), (byte)((value >> 8) & 0xff), (byte)((value >> 16) & 0xff), 255);
    }

    /// <summary>
    /// Packs r, g and b and adds 1; alpha is dropped and no flag bits are set, so pure white is
    /// stored as the nearest colour below it.
    /// </summary>
    public static int ColorToInt(ref Color32 color)
    {
        return Mathf.Min(color.r | (color.g << 8) | (color.b << 16), 0xFFFFFE) + 1;
    }

    public static int ToInt(Color32 color)
    {
        return ColorToInt(ref color);
    }

    /// <summary>
    /// Depth-first search of the children (not transform itself) for the first one called name;
    /// null if none is.
    /// </summary>
    public static Transform FindChildDeep(this Transform transform, string name)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
                return child;
            Transform found = child.FindChildDeep(name);
            if (found != null)
                return found;
        }
        return null;
    }
}
