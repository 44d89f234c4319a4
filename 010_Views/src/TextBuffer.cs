/// <summary>
/// Abstract holder of a text string, together with the paragraph that owns it and a segment list
/// context, which this class only stores. The parameterless constructor starts with an empty
/// string. Append makes a new string with one more character, and GetLength and ToString report the
/// current text.
/// </summary>
internal abstract class TextBuffer
{
    private Paragraph _owner;
    private TextSegmentList _context;
    private string _chars;

    public TextBuffer()
    {
        this.Text = string.Empty;
    }

    public TextBuffer(string text)
    {
        this.Text = text;
    }

    public TextBuffer(char character)
    {
        this.Text = character.ToString();
    }

    public Paragraph GetOwner() => this._owner;
    public void SetOwner(Paragraph owner) => this._owner = owner;

    public TextSegmentList GetContext() => this._context;
    public void SetContext(TextSegmentList context) => this._context = context;

    public string Text { get => this._chars; set => this._chars = value; }

    public void Append(char c)
    {
        this.Text += c;
    }
    public int GetLength()
    {
        return this.Text.Length;
    }
    public override string ToString()
    {
        return Text;
    }
}
