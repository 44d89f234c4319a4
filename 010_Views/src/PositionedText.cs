/// <summary>
/// Holds a piece of text and the line and column where it sits. None of the values are checked, so
/// any int is accepted, including a negative one, and the text starts empty.
/// </summary>
internal sealed class PositionedText
{
    // Methods

    public int GetLineNumber() {
        return _lineNumber;
    }

    public void SetLineNumber(int value) {
        _lineNumber = value;
    }

    public int GetColumnNumber() {
        return _columnNumber;
    }

    public void SetColumnNumber(int value) {
        _columnNumber = value;
    }

    public string Text {
        get
        {
            return _text;
        }
        set
        {
            _text = value;
        }
    } 

    // Fields

    private int _lineNumber;
    private int _columnNumber;
    private string _text = string.Empty;
}
