/// <summary>
/// Style options of a written table: a style name and four switches, written in this order as the
/// attributes of the table's style element (TableDefinitionFile). Only CreateDefault fills them in.
/// </summary>
internal sealed class ParserOptions
{
    private string label;
    private bool required;
    private bool nullable;
    private bool isDefault;
    private bool hidden;

    private ParserOptions()
    {
    }

    /// <summary>
    /// The options of a new table: the medium table style with row stripes only.
    /// </summary>
    public static ParserOptions CreateDefault()
    {
        return new ParserOptions
        {
            label = "TableStyleMedium2",
            required = false,
            nullable = false,
            isDefault = true,
            hidden = false,
        };
    }

    public string ReadLabel()
    {
        return label;
    }

    public bool ReadRequired()
    {
        return required;
    }

    public bool ReadNullable()
    {
        return nullable;
    }

    public bool ReadDefault()
    {
        return isDefault;
    }

    public bool ReadHidden()
    {
        return hidden;
    }
}
