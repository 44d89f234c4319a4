/// <summary>
/// The accessors of the fields the constructor sets and OnRender reads.
/// </summary>
internal sealed partial class HorizontalLineAdorner
{
    public bool GetDrawAtEnd() => drawAtEnd;

    public void SetDrawAtEnd(bool value) => drawAtEnd = value;

    public double? GetLineHeight() => lineHeight;

    public void SetLineHeight(double? value) => lineHeight = value;
}
