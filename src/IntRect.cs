using System;
using UnityEngine;

/// <summary>
/// Box of integer cells, with both corners inclusive: x1..x2, y1..y2 and z1..z2.
/// </summary>
[Serializable]
public class IntRect
{
    public int x1, y1, z1, x2, y2, z2;

    public IntRect(int x1, int y1, int z1, int x2, int y2, int z2)
    {
        this.x1 = x1;
        this.y1 = y1;
        this.z1 = z1;
        this.x2 = x2;
        this.y2 = y2;
        this.z2 = z2;
    }

    /// <summary>
    /// Sets all six coordinates to v.
    /// </summary>
    public IntRect(int v) : this(v, v, v, v, v, v)
    {
    }

    /// <summary>
    /// Each corner component is cast to int, which truncates toward zero.
    /// </summary>
    public IntRect(Vector3 a, Vector3 b) : this((int)a.x, (int)a.y, (int)a.z, (int)b.x, (int)b.y, (int)b.z)
    {
    }

    public IntRect(ref IntVector3 min, ref IntVector3 max) : this(min.x, min.y, min.z, max.x, max.y, max.z)
    {
    }

    /// <summary>
    /// Number of cells on x; zero or less when the rect is empty.
    /// </summary>
    public int Dx { get { return x2 - x1 + 1; } }
    public int Dy { get { return y2 - y1 + 1; } }
    public int Dz { get { return z2 - z1 + 1; } }

    public IntRect Clone()
    {
        return new IntRect(x1, y1, z1, x2, y2, z2);
    }

    /// <summary>
    /// Intersects with other in place. The result is not normalised: disjoint rects leave
    /// Dx, Dy or Dz at zero or less.
    /// </summary>
    public void Clip(IntRect other)
    {
        x1 = Math.Max(x1, other.x1);
        y1 = Math.Max(y1, other.y1);
        z1 = Math.Max(z1, other.z1);
        x2 = Math.Min(x2, other.x2);
        y2 = Math.Min(y2, other.y2);
        z2 = Math.Min(z2, other.z2);
    }

    /// <summary>
    /// Grows in place to the smallest rect holding both this and other.
    /// </summary>
    public void Combine(IntRect other)
    {
        x1 = Math.Min(x1, other.x1);
        y1 = Math.Min(y1, other.y1);
        z1 = Math.Min(z1, other.z1);
        x2 = Math.Max(x2, other.x2);
        y2 = Math.Max(y2, other.y2);
        z2 = Math.Max(z2, other.z2);
    }

    /// <summary>
    /// Grows in place so that the cell x, y, z is inside.
    /// </summary>
    public void Expand(int x, int y, int z)
    {
        if (x < x1) x1 = x;
        if (y < y1) y1 = y;
        if (z < z1) z1 = z;
        if (x > x2) x2 = x;
        if (y > y2) y2 = y;
        if (z > z2) z2 = z;
    }

    /// <summary>
    /// Calls handler with the coordinates of every cell inside the rect.
    /// </summary>
    public void ForEach(IntRectForEachHandler handler)
    {
        for (int x = x1; x <= x2; ++x)
            for (int y = y1; y <= y2; ++y)
                for (int z = z1; z <= z2; ++z)
                    handler(x, y, z);
    }

    /// <summary>
    /// Calls handler for every cell, with coordinates relative to x1, y1, z1 (0 to Dx-1 etc.).
    /// </summary>
    public void RelativeForEach(IntRectForEachHandler handler)
    {
        int dx = Dx, dy = Dy, dz = Dz;
        for (int x = 0; x < dx; ++x)
            for (int y = 0; y < dy; ++y)
                for (int z = 0; z < dz; ++z)
                    handler(x, y, z);
    }
}
