/*
 * Configures a filter action that keeps only duplicate rows, compared either across every column
 * or across a chosen list of columns. CompareAllColumns decides which. When it is false, the
 * column list is required, is checked against the input's columns once that input has been
 * calculated, and is written to and read from XML. When it is true, validation, saving and
 * documentation ignore the list.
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

[DisplayName("Keep duplicates")]
[HelpTopic("keepduplicates")]
[MiniHelp("Keep only duplicate rows based on all or selected columns.")]
[ActionCategory("Transform", "Filters")]
[ActionCapability(ActionCapability.FilterData)]
public class KeepDuplicatesAction : ActionBase
{
    private bool _compareAllColumns = true;
    private StringCollection _columnNames = [];

    /// <summary>
    /// The parameterless constructor marks the action as edited and compares all columns. The list
    /// constructor switches to the given columns and does not set IsEdited.
    /// </summary>
    public KeepDuplicatesAction() : base(1, 1) =>
        IsEdited = true;
    public KeepDuplicatesAction(StringCollection columns) : base(1, 1)
    {
        CompareAllColumns = false;
        ColumnNames = columns;
    }

    public bool CompareAllColumns
    {
        get => _compareAllColumns;
        set => _compareAllColumns = value;
    }

    public StringCollection ColumnNames
    {
        get => _columnNames;
        set => _columnNames = value;
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        if (!CompareAllColumns)
        {
            if (!ColumnNames.Any())
                res.Add(S_MustSpecifyColums);
            // Column existence can only be checked once the first input's dataset is known; before
            // that, only the empty-list rule applies.
            if (IsFirstInputCalculated)
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
        }
    }
    public override string? Description => 
        ArePropertiesValid ? (CompareAllColumns ? "Compare all columns" :
        "Compare " + ContractsUtil.QuantityString(ColumnNames.Count, S_Column)) : null;
    public override void CollectColumnNames() => base.CollectColumnNames(ColumnNames);

    public override void ReadOverride(XElement data)
    {
        CompareAllColumns = data.GetXAttributeBoolValue(S_CompareAllColumns, true);
        // A saved action with CompareAllColumns false but no column element keeps its current,
        // possibly empty, list, which validation then reports.
        if (!CompareAllColumns && data.Element(S_ColumnNames) is not null)
            ColumnNames.Read(data.Element(S_ColumnNames));
    }
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(XmlUtil.CreateAttribute(S_CompareAllColumns, CompareAllColumns));
        if (!CompareAllColumns)
            res.Add(ColumnNames.Save(S_ColumnNames));
        return res;
    }
    public override ActionBase Clone()
    {
        KeepDuplicatesAction res = Clone<KeepDuplicatesAction>();
        res.CompareAllColumns = CompareAllColumns;
        res.ColumnNames = ColumnNames.Clone();
        return res;
    }
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText("Keep duplicate values " + (CompareAllColumns ? "across all columns" : "across the following columns:"));
        if (!CompareAllColumns)
            step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
    }
}
