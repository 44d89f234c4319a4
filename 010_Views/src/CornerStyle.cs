/// <summary>
/// Which corners of a ColorSwatchButton are rounded: all of them, the left ones or the right ones (so that
/// swatches can be joined in a row).
/// </summary>
internal enum CornerStyle
{
    All,
    Left,
    Right
}
