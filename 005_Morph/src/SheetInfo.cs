/*
 * Describes one workbook sheet, built from a definition and a sheet relation that must agree on
 * the sheet name. The name, sheet id and state text come from definition fields, and the relation
 * id comes from the relation. State maps the stored text to a SheetState value.
 */
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Excel.Import.Model;

/// <summary>
/// Describes a sheet of a workbook.
/// </summary>
internal sealed class SheetInfo : CatalogDefinition, ISheetInfo
{
    private readonly string name;

    private readonly string relationId;

    private readonly int sheetId;

    private readonly bool isVisible;

    private readonly string state;

    public SheetInfo(ColumnDefinition definition, SheetRelation relation, bool isVisible)
    {
        // The definition's DataType must equal the relation's sheet name; otherwise construction
        // fails.
        if (definition.DataType != relation.GetSheetName())
        {
            throw new SystemFailureException(StringResolver.Lookup(-1523375709));
        }

        this.name = definition.ColumnName;
        this.relationId = relation.GetRelationId();
        this.sheetId = definition.ColumnWidth;
        this.isVisible = isVisible;
        this.state = definition.Role;
    }

    public string Name() => this.name;

    public string RelationId() => this.relationId;

    public int SheetId() => this.sheetId;

    public bool IsVisible() => this.isVisible;

    public SheetState State()
    {
        {
            string value = this.state;
            // Null, empty or one resolved string means Visible, and two other resolved strings
            // mean Hidden and VeryHidden. Any other text throws, and the raw state is appended to
            // the message.
            if (string.IsNullOrEmpty(value) || value == StringResolver.Lookup(-1523375764))
            {
                return SheetState.Visible;
            }

            if (value == StringResolver.Lookup(-1523369565))
            {
                return SheetState.Hidden;
            }

            if (value == StringResolver.Lookup(-1523369580))
            {
                return SheetState.VeryHidden;
            }

            throw new SystemFailureException(StringResolver.Lookup(-1523375778) + this.state);
        }
    }
}
