using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Views;

internal struct FieldDefinition
{
    private string key;
    private bool isRequired;
    private string description;
    private string format;

    public FieldDefinition(string key, bool isRequired, string description, string format)
    {
        // Zeroes every field first, as a struct constructor must assign all fields before calling
        // instance methods.
        this = default(FieldDefinition);
        SetKey(key);
        SetIsRequired(isRequired);
        SetDescription(description);
        SetFormat(format);
    }

    public readonly string GetKey() => key;
    public void SetKey(string value) => key = value;

    public readonly bool GetIsRequired() => isRequired;
    public void SetIsRequired(bool value) => isRequired = value;

    public readonly string GetDescription() => description;
    public void SetDescription(string value) => description = value;

    public readonly string GetFormat() => format;
    public void SetFormat(string value) => format = value;
}

internal abstract class ReportPanelBase : UserControl
{
    private ReportTableEditor pageContext;
    private Table table;
    private ReportViewBase view;

    public abstract string Title { get; }

    public abstract string MiniHelp { get; }

    protected ReportPanelBase()
    {
    }

    public ReportTableEditor GetPageContext()
    {
        return pageContext;
    }

    public void SetPageContext(ReportTableEditor value)
    {
        pageContext = value;
    }

    /// <summary>
    /// Provide a hook for inheriting classes to respond to a change in the view.
    /// </summary>
    public virtual void OnViewChanged()
    {
    }

    public Table Table
    {
        get => table;
        private set => table = value;
    }

    /// <summary>
    /// A hook for inheriting classes to respond to a change in the underlying table object.
    /// </summary>
    /// <param name="table">The new value of the table property.</param>
    public virtual void TableChanged(Table table)
    {
        // Overrides should call this base method, or the Table property keeps its old value.
        Table = table;
    }

    /// <summary>
    /// The report table editor's call when its table changed: the panel is hooked up to the new table.
    /// </summary>
    public void ShowPropertiesImpl(Table table) => DataSource_HookupTable(table);

    /// <summary>
    /// Hooks the panel up to a table (TableChanged, under the name the table view panel overrides to refresh its
    /// status and column list).
    /// </summary>
    public virtual void DataSource_HookupTable(Table value) => TableChanged(value);

    /// <summary>
    /// The view backing a report's output.
    /// </summary>
    public ReportViewBase View
    {
        get => view;
        // Assigning a view also replaces Table with the view's table before OnViewChanged runs; a
        // null view throws here.
        set
        {
            view = value;
            Table = view.Table;
            OnViewChanged();
        }
    }
}
