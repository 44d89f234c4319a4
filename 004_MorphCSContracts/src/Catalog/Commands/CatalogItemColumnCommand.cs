using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Catalog.Commands;

/// <summary>
///     Defines a command that is associated with a column.
/// </summary>
public class CatalogItemColumnCommand : CatalogItemCommandBase
{
    /// <summary>
    /// Each instance gets its own comma separator, so changing one command's separator never
    /// affects another command.
    /// </summary>
    private TextSeparator _columnValuesSeparator = new(TextSeparatorType.Comma);

    public CatalogItemColumnCommand()
    {
    }

    public override string TypeName => "Column";

    public TextSeparator ColumnValuesSeparator
    {
        get => _columnValuesSeparator;
        set => _columnValuesSeparator = value;
    }

    /// <summary>
    ///     Clones the current instance to produce a new instance.
    /// </summary>
    public override CatalogItemCommandBase Clone()
    {
        // The base copy skips Id, EntityTypeCode and ParentDirId, so the clone keeps its own new
        // Id and null for the other two.
        CatalogItemColumnCommand clone = Clone<CatalogItemColumnCommand>();
        // The separator is cloned so the copy and the original do not share one separator object.
        clone.ColumnValuesSeparator = ColumnValuesSeparator.Clone();
        return clone;
    }
}
