/*
 * Holds the display settings of one list column: its caption, the field whose value is shown, the
 * field used for sorting, width, foreground brush, text alignment and an optional sort direction.
 * It only stores state. The constructors that take a single field use it as both the value field
 * and the sort field; only the five-argument constructor takes a separate sort field.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Describes a list column: its caption, bound fields, width and look.
/// </summary>
internal sealed class ColumnSpec
{
    /// <summary>
    /// Null until SetForeground is called, since no constructor sets it.
    /// </summary>
    private Brush foreground;
    private TextAlignment textAlignment;
    /// <summary>
    /// Null means no sort direction is set.
    /// </summary>
    private ListSortDirection? sortDirection;
    private string valueField = string.Empty;
    private string sortField = string.Empty;

    public ColumnSpec()
    {
        // The 80 default applies only to this constructor and to the two-argument one that chains
        // to it.
        Width = 80d;
    }

    public ColumnSpec(string name, string field) : this()
    {
        Name = name;
        SetValueField(field);
        SetSortField(field);
    }

    /// <summary>
    /// Does not chain to the parameterless constructor, so Width is only the value passed in.
    /// </summary>
    public ColumnSpec(string name, string field, double width)
    {
        Name = name;
        SetValueField(field);
        SetSortField(field);
        Width = width;
    }

    public ColumnSpec(string name, string field, double width, TextAlignment alignment)
    {
        Name = name;
        SetValueField(field);
        SetSortField(field);
        Width = width;
        SetTextAlignment(alignment);
    }

    public ColumnSpec(string name, string field, string sortBy, double width, TextAlignment alignment)
    {
        Name = name;
        SetValueField(field);
        SetSortField(sortBy);
        Width = width;
        SetTextAlignment(alignment);
    }

    public string Name { get; set; } = string.Empty;

    public string GetValueField()
    {
        return valueField;
    }

    public void SetValueField(string value)
    {
        valueField = value;
    }

    public string GetSortField()
    {
        return sortField;
    }

    public void SetSortField(string value)
    {
        sortField = value;
    }

    public double Width { get; set; }

    public Brush GetForeground()
    {
        return foreground;
    }

    public void SetForeground(Brush value)
    {
        foreground = value;
    }

    public TextAlignment GetTextAlignment()
    {
        return textAlignment;
    }

    public void SetTextAlignment(TextAlignment value)
    {
        textAlignment = value;
    }

    public ListSortDirection? GetSortDirection()
    {
        return sortDirection;
    }

    public void SetSortDirection(ListSortDirection? value)
    {
        sortDirection = value;
    }
}
