/*
 * Text wrapping choice: automatic, wrap everything, or wrap nothing.
 */
namespace Morph.CSContracts
{
    public enum WrapTextMode
    {
        Auto = 0,
        Everything = 1,
        Nothing = 2
    }
}
