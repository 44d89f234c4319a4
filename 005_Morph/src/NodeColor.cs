/// <summary>
/// Colour of a red-black tree node; the values are the colour flag of a compound file directory entry.
/// </summary>
internal enum NodeColor : byte
{
    Red = 0,
    Black = 1
}
