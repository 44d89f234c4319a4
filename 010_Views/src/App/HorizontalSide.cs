/*
 * Names the two horizontal sides, left and right, fixed at zero and one.
 */
namespace App
{
    internal enum HorizontalSide
    {
        Left = 0,
        Right = 1,
    }
}
