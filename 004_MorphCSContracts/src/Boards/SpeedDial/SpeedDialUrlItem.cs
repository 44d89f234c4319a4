/*
 * A speed dial entry for a URL with a label, plus the incomplete flag and configuration error
 * text. Url and Label start as empty strings, not null, and the two nullable or boolean fields
 * keep their defaults.
 */
namespace Morph.CSContracts.Boards.SpeedDial;

public class SpeedDialUrlItem : BoardSectionItem, IBoardItemCanBeIncomplete
{
    private string _url;

    private string _label;

    private bool _isIncomplete;

    private string? _configurationError;

    /// <summary>
    /// Both strings start as empty strings, so a fresh item never returns null for Url or Label.
    /// </summary>
    public SpeedDialUrlItem()
    {
        _url = String.Empty;
        _label = String.Empty;
    }

    public string Url
    {
        get
        {
            return _url;
        }
        set
        {
            _url = value;
        }
    }

    public string Label
    {
        get
        {
            return _label;
        }
        set
        {
            _label = value;
        }
    }

    public bool IsIncomplete
    {
        get
        {
            return _isIncomplete;
        }
        set
        {
            _isIncomplete = value;
        }
    }

    public string? ConfigurationError
    {
        get
        {
            return _configurationError;
        }
        set
        {
            _configurationError = value;
        }
    }
}
