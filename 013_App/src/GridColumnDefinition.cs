/*
 * Describes one grid column: its name, header text, binding path, width, text alignment,
 * foreground and sort direction. Each constructor fills these through setters. Where no path is
 * given, the header text is also used as the binding path.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

internal sealed partial class GridColumnDefinition
{
    private double width;
    private Brush foreground;
    private TextAlignment textAlignment;
    private ListSortDirection? sortDirection;
    private string name = string.Empty;
    private string header = string.Empty;
    private string bindingPath = string.Empty;

    public GridColumnDefinition()
    {
        // 80 is the default width, used only by the parameterless and the name-and-header
        // constructors; the others set their own width.
        SetWidth(80d);
    }

    public GridColumnDefinition(string columnName, string columnHeader) : this()
    {
        Name = columnName;
        SetHeader(columnHeader);
        // With no separate path, a column with header "Size" binds to "Size".
        SetBindingPath(columnHeader);
    }

    /// <summary>
    /// This constructor does not chain to this(), so the 80 default is never applied before the
    /// given width.
    /// </summary>
    public GridColumnDefinition(string columnName, string columnHeader, double columnWidth)
    {
        Name = columnName;
        SetHeader(columnHeader);
        SetBindingPath(columnHeader);
        SetWidth(columnWidth);
    }

    public GridColumnDefinition(string columnName, string columnHeader, double columnWidth, TextAlignment alignment)
    {
        Name = columnName;
        SetHeader(columnHeader);
        SetBindingPath(columnHeader);
        SetWidth(columnWidth);
        SetTextAlignment(alignment);
    }

    /// <summary>
    /// This is the only constructor whose binding path can differ from the header.
    /// </summary>
    public GridColumnDefinition(string columnName, string columnHeader, string path, double columnWidth, TextAlignment alignment)
    {
        Name = columnName;
        SetHeader(columnHeader);
        SetBindingPath(path);
        SetWidth(columnWidth);
        SetTextAlignment(alignment);
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }
}
