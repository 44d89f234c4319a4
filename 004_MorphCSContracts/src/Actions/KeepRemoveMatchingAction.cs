/*
 * Configures a two-input filter that keeps or removes rows of the first input whose values match
 * rows of a second table, pairing columns through MatchingColumns. The Table2 setter links the
 * second table and routes its output into SecondInput. TableName2 keeps a stored name that stands
 * on its own when no table object is linked. InitializeProperties rebuilds the column pairs from
 * both inputs when a second table is present, and validation checks the pairs against the first
 * and second input. Only the mode and column pairs are written to XML.
 */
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
using static MorphUtil;

[DisplayName("Keep/remove matching")]
[HelpTopic("keepremovematching")]
[MiniHelp("Keep or remove only rows with values that exist in another table.")]
[ActionCategory("Transform", "Filters")]
[ActionCapability(ActionCapability.FilterData)]
public class KeepRemoveMatchingAction : ActionBase
{
    private KeepRemoveMatchingMode _mode;
    private Table? _table2;
    private MatchingColumnCollection _matchingColumns = [];
    private string _tableName2 = string.Empty;

    public KeepRemoveMatchingAction() : base(2, 1) { }

    public KeepRemoveMatchingMode Mode
    {
        get => _mode;
        set => _mode = value;
    }

    public MatchingColumnCollection MatchingColumns
    {
        get => _matchingColumns;
        set => _matchingColumns = value;
    }
    public Table? Table2
    {
        get => _table2;
        set
        {
            // Setting a table also copies its name into the stored fallback; clearing it drops
            // SecondInput but keeps the last stored name.
            _table2 = value;
            if (_table2 is not null)
            {
                SecondInput = _table2.Output;
                TableName2 = _table2.Name;
            }
            else
                SecondInput = null;
        }
    }
    public string TableName2
    {
        // A linked table's current name wins over the stored one, so a rename is seen at once; the
        // stored value is used only while no table is linked.
        get => _table2?.Name ?? _tableName2;
        set => _tableName2 = value;
    }

    public override Table? SecondTable
    {
        get => Table2;
        set => Table2 = value;
    }
    public override string SecondTableName
    {
        get => TableName2;
        set => TableName2 = value;
    }
    public override string SecondTablePropertyName => nameof(Table2);
    /// <summary>
    /// Only a rename of the table this action links updates the stored name; renames of other
    /// tables are ignored.
    /// </summary>
    public override void HandleSecondTableRename(Table table, string newName)
    {
        if (table == SecondTable)
            TableName2 = newName;
    }

    public override string ImageNameSuffix => 
        Mode == KeepRemoveMatchingMode.Remove ? S_RemoveMatching_KR : base.ImageNameSuffix;

    public override void InitializeProperties(Table? table)
    {
        base.InitializeProperties(table);
        // Column pairs are rebuilt from both inputs only when a second table is linked; otherwise
        // the existing pairs are kept.
        if (SecondTable is not null)
            MatchingColumns = InitializeMatchingColumns(FirstInput, SecondTable.Output);
    }
    protected override void ValidatePropertiesOverride(ErrorCollection res) =>
        MatchingColumns.ValidateProperties(res, FirstInput, SecondInput, S_Column);

    public override string? Description
    {
        get
        {
            if (!ArePropertiesValid)
                return null;
            string mode = Mode == KeepRemoveMatchingMode.Keep ? "Keep" : "Remove";
            // A single pair names both columns and the table, while two or more pairs give only a
            // column count.
            return MatchingColumns.Count == 1 ?
                $"{mode} rows where {ColumnName(MatchingColumns[0].Name1)} = {ColumnName(MatchingColumns[0].Name2)} in table {ContractsUtil.TableName(TableName2)}" :
                $"{mode} rows where {ContractsUtil.QuantityString(MatchingColumns.Count, S_Column)} in table {ContractsUtil.TableName(TableName2)}";
        }
    }
    public override void CollectColumnNames()
    {
        // Names from both sides of each pair are collected: the first from the data set and the
        // second from the other table.
        CollectColumnNames(MatchingColumns.Select(m => m.Name1));
        CollectColumnNames(MatchingColumns.Select(m => m.Name2));
    }

    public override void ReadOverride(XElement data)
    {
        Mode = data.GetXAttributeEnumValue(S_Mode, KeepRemoveMatchingMode.Keep);
        MatchingColumns.Read(data.Element(S_MatchingColumns));
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(XmlUtil.CreateAttribute(S_Mode, Mode), MatchingColumns.Save(S_MatchingColumns));
        return res;
    }

    public override ActionBase Clone()
    {
        KeepRemoveMatchingAction res = Clone<KeepRemoveMatchingAction>();
        res.Mode = Mode;
        res.MatchingColumns = MatchingColumns.Clone();
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        string TITLE1 = Mode == KeepRemoveMatchingMode.Keep ? "Keep" : "Remove";
        step.Description.AddText(TITLE1 + " rows that exist ");
        step.Description.AddTableName(SecondTableName, true);
        if (Mode == KeepRemoveMatchingMode.Keep)
            step.Description.AddText(":");
        else
            step.Description.AddText("");
        // A two-column table lists each pair, with the data-set column on the left and the second
        // table's column on the right.
        Documentation.Table tbl = new(2);
        tbl.AddRow("Column in data set", "Column in table " + SecondTableName);
        foreach (NamePair np in MatchingColumns)
            tbl.AddRow(ColumnName(np.Name1), ColumnName(np.Name2));
        step.Items.Add(tbl);
    }
}
