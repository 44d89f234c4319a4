/*
 * A board section that shows text content in a chosen format, with an optional height and its
 * unit. The content starts as an empty string, and the other fields keep their defaults.
 */
namespace Morph.CSContracts.Boards.Text;

public class TextSection : BoardSection
{
    private string _content;

    private Morph.CSContracts.Boards.TextSectionContentFormat _contentFormat;

    /// <summary>
    /// Null means no height is given; HeightUnit still keeps its own value, starting at the enum's
    /// zero value.
    /// </summary>
    private double? _height;

    private Morph.CSContracts.Boards.TextSectionHeightUnit _heightUnit;

    public TextSection()
    {
        _content = String.Empty;
    }

    public string Content
    {
        get
        {
            return _content;
        }
        set
        {
            _content = value;
        }
    }

    public Morph.CSContracts.Boards.TextSectionContentFormat ContentFormat
    {
        get
        {
            return _contentFormat;
        }
        set
        {
            _contentFormat = value;
        }
    }

    public double? Height
    {
        get
        {
            return _height;
        }
        set
        {
            _height = value;
        }
    }

    public Morph.CSContracts.Boards.TextSectionHeightUnit HeightUnit
    {
        get
        {
            return _heightUnit;
        }
        set
        {
            _heightUnit = value;
        }
    }
}
