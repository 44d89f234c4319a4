using Xunit;

namespace Morph.Tests.Desktop;

// The code editor's document (010 TextDocument) keeps wrapped rows and the caret's paragraph offset in step.
public class TextDocumentEditTests
{
    [Fact]
    public void Typing_on_a_wrapped_row_rewraps_the_paragraph_and_keeps_the_caret_after_the_text()
    {
        var document = new TextDocument("abc def");
        document.SetIsWrapped(true);
        document.SetWrapWidth(4);
        document.ApplyWrapWidth();
        Assert.Equal(new[] { "abc ", "def" }, new[] { document.GetSegmentText(0), document.GetSegmentText(1) });

        // Row 1, column 1 is after the "d" of the second row: offset 5 of the paragraph.
        var caret = new CaretLocator(document, 1, 1);
        caret.ComputeCaretOffset();
        document.InsertText("X", caret);

        Assert.Equal("abc dXef", document.ToString());
        Assert.Equal(6, caret.GetCaretOffset());
        Assert.Equal((1, 2), (caret.GetRowIndex(), caret.GetColumnIndex()));
    }
}
