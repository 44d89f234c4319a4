using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

using static ContractsUtil;
using static StringConstantsResources;

[DisplayName("Label columns")]
[HelpTopic("labelcolumns")]
[MiniHelp("Make column names from one or more top rows.")]
[ActionCategory("Transform", "Excel", "Advanced")]
[ActionCapability(ActionCapability.LabelColumns)]
public class LabelColumnsAction : ActionBase
{
    /// <summary>
    /// Defaults are one header row, a space separator and renaming every column.
    /// </summary>
    private int _rowCount = 1;
    private TextSeparator _separator = new(TextSeparatorType.Space);
    private bool _renameAllColumns = true;
    private StringCollection _columnNames = [];

    public LabelColumnsAction() : base(1, 1) => IsEdited = true;

    public int RowCount
    {
        get => _rowCount;
        set => _rowCount = value;
    }
    public TextSeparator Separator
    {
        get => _separator;
        set => _separator = value;
    }
    public bool RenameAllColumns
    {
        get => _renameAllColumns;
        set => _renameAllColumns = value;
    }
    public StringCollection ColumnNames
    {
        get => _columnNames;
        set => _columnNames = value;
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // RowCount must lie between 1 and 10, with both ends allowed.
        if (!Morph.CSContracts.Util.NumberUtil.IsBetween(RowCount, 1, 10, true, true))
            res.AddError(new InvalidPropertyValueError("RowCount", "Row count must be 1 to 10"));
        Separator.ValidateProperties(res, string.Empty);
        // A column list is required only when renaming a subset of columns.
        if (!RenameAllColumns)
        {
            if (!ColumnNames.Any())
                res.Add(S_MustSpecifyColums);
        }
    }
    public override string? Description =>
        ArePropertiesValid ? "Make column names from " + 
      QuantityString(RowCount, S_Row) : null;
    public override void ReadOverride(XElement data)
    {
        // The attribute names "rowcount" and "allcolumns" must match the literals written in Save.
        RowCount = data.GetXAttributeIntValue("rowcount", 0);
        Separator.Read(data.Element(S_TextSeparator));
        RenameAllColumns = data.GetXAttributeBoolValue("allcolumns", true);
        // The column list is read only in subset mode and only if its element exists.
        if (!RenameAllColumns)
        {
            if (data.Element(S_ColumnNames) is not null)
                ColumnNames.Read(data.Element(S_ColumnNames));
        }
    }
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(XmlUtil.CreateAttribute("rowcount", RowCount), Separator.Save(S_TextSeparator),
        XmlUtil.CreateAttribute("allcolumns", RenameAllColumns));
        // Columns are written only in subset mode, whereas Clone copies them in either mode.
        if (!RenameAllColumns)
            res.Add(ColumnNames.Save(S_ColumnNames));
        return res;
    }
    public override ActionBase Clone()
    {
        LabelColumnsAction res = Clone<LabelColumnsAction>();
        res.RowCount = RowCount;
        res.Separator = Separator.Clone();
        res.RenameAllColumns = RenameAllColumns;
        res.ColumnNames = ColumnNames.Clone();
        return res;
    }
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        // For example, with RowCount 2 and all columns renamed, this reads "Rename all columns
        // from " followed by QuantityString(2, S_Row) and a full stop. In subset mode it ends with
        // a colon and the column list follows.
        step.Description.AddText("Rename " + (RenameAllColumns ? "all columns" : "the following columns") +
        " from " + QuantityString(RowCount, S_Row) + (RenameAllColumns ? "." : ":"));
        if (!RenameAllColumns)
            step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
        step.AddParagraph("Join text from multiple cells with " +
        Separator.GenerateDocumentation(true) + " separator.");
    }
}
