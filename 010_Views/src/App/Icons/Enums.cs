/*
 * Two internal enums with two values each: an edge (Left or Right) and a vertical direction (Up or
 * Down).
 */
namespace App.Icons
{
#pragma warning disable IDE1006 // Naming Styles
    internal enum DockedEdge
#pragma warning restore IDE1006 // Naming Styles
    {
        Left,
        Right
    }

#pragma warning disable IDE1006 // Naming Styles
    internal enum VerticalDirection
#pragma warning restore IDE1006 // Naming Styles
    {
        Up,
        Down
    }
}
