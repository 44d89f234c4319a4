/*
 * Format of a text section's content: plain text, Markdown or HTML, numbered 0 to 2.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum TextSectionContentFormat
    {
        [Description("Plain text")]
        PlainText = 0,
        [Description("Markdown")]
        Markdown = 1,
        [Description("HTML")]
        Html = 2
    }
}
