/*
 * Defines the two sides, Left and Right; Left is zero and the default value.
 */
namespace Views;

internal enum DockSide
{
    Left,
    Right
}
