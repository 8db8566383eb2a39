/// <summary>
/// A pair of integer offsets along X and Z.
/// </summary>
public struct Offset
{
    public int offsetX;
    public int offsetZ;
}
