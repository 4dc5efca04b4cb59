/// <summary>
/// Callback that takes three integer coordinates, x, y and z.
/// </summary>
public delegate void IntRectForEachHandler(int x, int y, int z);
