/*
 * Declares two sides, Left and Right, numbered 0 and 1.
 */
namespace Editors
{
    internal enum DockSide
    {
        Left = 0,
        Right = 1
    }
}
