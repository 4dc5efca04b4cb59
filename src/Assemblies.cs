using System;

/// <summary>
/// Trust flags that StringDecoder combines.
/// </summary>
[Flags]
public enum Assemblies
{
    Untrustworthy = 1,
    Bad = 2,
    Awful = 4,
    Important = 8,
}
