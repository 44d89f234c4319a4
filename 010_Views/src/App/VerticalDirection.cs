/*
 * Two vertical directions, up and down, fixed at zero and one.
 */
namespace App
{
    internal enum VerticalDirection
    {
        Up = 0,
        Down = 1,
    }
}
