/*
 * Defines two vertical directions, Up and Down; Up is zero and the default.
 */
namespace Views;

internal enum MoveDirection
{
    Up,
    Down
}
