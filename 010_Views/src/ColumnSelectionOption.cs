/*
 * Plain holder pairing a column name with a TableMetadataSelection and a
 * TableMetadataSelectionMode; the constructor sets all three, and each can be changed afterwards.
 */
using Morph.DataServices.Profiling;
using Morph.FSContracts.Profiling.Views;

internal sealed class ColumnSelectionOption
{
    // Fields

    private TableMetadataSelection selection;
    private TableMetadataSelectionMode selectionMode;
    /// <summary>
    /// Starts as empty rather than null, but the constructor assigns whatever name is passed,
    /// including null.
    /// </summary>
    private string name = string.Empty;

    // Constructors

    public ColumnSelectionOption(string name, TableMetadataSelection selection, TableMetadataSelectionMode selMode)
    {
        ColumnName = name;
        SetSelection(selection);
        SetSelectionMode(selMode);
    }

    // Instance methods

    public string ColumnName
    {
        get => name;
        set => name = value;
    }

    public TableMetadataSelection GetSelection() => selection;

    public void SetSelection(TableMetadataSelection value) => selection = value;
    
    public TableMetadataSelectionMode GetSelectionMode() => selectionMode;

    public void SetSelectionMode(TableMetadataSelectionMode value) => selectionMode = value;
}
