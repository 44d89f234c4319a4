/*
 * Sets how PDF report text is aligned: left, right, centred or justified.
 */
namespace Morph.CSContracts.PdfReporting
{
    public enum TextAlignmentModel
    {
        Left,
        Right,
        Center,
        Justify
    }
}
