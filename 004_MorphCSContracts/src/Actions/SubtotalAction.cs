using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Column total or group subtotals added as a new column.
/// </summary>
[DisplayName("Total/subtotals")]
[HelpTopic("subtotal")]
[MiniHelp("Column total or group subtotals added as a new column.")]
[ActionCategory("Transform", new[] { "Advanced" })]
[ActionCapability(ActionCapability.AggregateData)]
[ActionCapability(ActionCapability.AddColumn)]
public class SubtotalAction : ActionBase, IActionWithInitializableColumn
{
    string _newColumnName = string.Empty;
    string _targetColumnName = string.Empty;
    // Mode has no initializer and starts at the enum's default value. ReadOverride falls back to
    // TotalMode.Sum when the attribute is missing.
    TotalMode _mode;
    bool _subtotalInsideGroups;
    StringCollection _groupColumns = new StringCollection();

    /// <summary>
    /// Initializes a new instance of the <see cref="SubtotalAction"/> class.
    /// </summary>
    public SubtotalAction()
        : base(
            1,
            1
        ) { }

    /// <summary>
    /// Gets or sets the name of the new column.
    /// </summary>
    /// <value>The name of the new column.</value>
    public string NewColumnName { get => _newColumnName; set => _newColumnName = value; }

    /// <summary>
    /// Gets or sets the name of the target column.
    /// </summary>
    /// <value>The name of the target column.</value>
    public string TargetColumnName
    {
        get => _targetColumnName;
        set => _targetColumnName = value;
    }

    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    /// <value>The mode.</value>
    public TotalMode Mode { get => _mode; set => _mode = value; }

    /// <summary>
    /// Gets or sets a value indicating whether [subtotal inside groups].
    /// </summary>
    /// <value><c>true</c> if [subtotal inside groups]; otherwise, <c>false</c>.</value>
    public bool SubtotalInsideGroups
    {
        get => _subtotalInsideGroups;
        set => _subtotalInsideGroups = value;
    }

    /// <summary>
    /// Gets or sets the group columns.
    /// </summary>
    /// <value>The group columns.</value>
    public StringCollection GroupColumns { get => _groupColumns; set => _groupColumns = value; }

    /// <summary>
    /// Initializes the column name.
    /// </summary>
    /// <param name="columnName">
    /// Primary column name of the loader connector.
    /// </param>
    public void InitializeColumnName(string columnName)
    {
        // Only an empty target column is filled in. Unlike the split-text action, this does not
        // set IsEdited.
        if (string.IsNullOrEmpty(TargetColumnName))
        {
            TargetColumnName = columnName;
        }
    }

    /// <summary>
    /// Validates the properties specific for derived class.
    /// </summary>
    /// <param name="res">Error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        ValidationUtil.ValidateRequiredStringProperty(
            res,
            NewColumnName,
            ActionContracts.SubtotalNewColumnNameDisplayName
        );

        ValidationUtil.ValidateRequiredStringProperty(
            res,
            TargetColumnName,
            ActionContracts.SubtotalTargetColumnNameDisplayName
        );

        // The new column name must be both non-empty and a valid column name.
        ValidationUtil.ValidateColumnName(
            res,
            NewColumnName,
            ActionContracts.NewColumnNameDisplayName
        );

        // Grouping with no group columns is an error. When grouping is off, the group list is
        // ignored.
        if (SubtotalInsideGroups && !GroupColumns.Any())
        {
            res.Add(ActionContracts.SubtotalGroupColumnsEmptyList);
        }

        // Existence checks need a calculated first input. The new column is created by this
        // action, so its existence is not checked.
        if (IsFirstInputCalculated)
        {
            ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName);

            if (SubtotalInsideGroups)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
            }
        }
    }

    /// <summary>
    /// Gets the description of the current instance of the action.
    /// </summary>
    /// <value>The description.</value>
    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                return $"Sum {ContractsUtil.ColumnName(NewColumnName)} column {(SubtotalInsideGroups ? "inside" : "outside")} of groups {Mode.GetEnumDescription().ToLower()} of column {ContractsUtil.ColumnName(TargetColumnName)}";
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Collect names of all columns, which are referenced in the action.
    /// New name is considered as referenced.
    /// </summary>
    public override void CollectColumnNames()
    {
        // The new column name is collected along with the target column. Group columns count only
        // when grouping is on.
        List<string> cols = new List<string>() { NewColumnName, TargetColumnName };

        if (SubtotalInsideGroups)
        {
            cols.AddRange(GroupColumns);
        }

        CollectColumnNames(cols);
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    public override void ReadOverride(XElement data)
    {
        NewColumnName = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrNewColumnName)!;
        TargetColumnName = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrTargetColumnName)!;
        Mode = XmlUtil.GetXAttributeEnumValue(
            data,
            XmlContracts.AttrMode,
            TotalMode.Sum
        );
        SubtotalInsideGroups = XmlUtil.GetXAttributeBoolValue(
            data,
            XmlContracts.AttrSubtotalInsideGroups,
            false
        );

        // Group columns are read only when grouping is on. Otherwise the list keeps whatever it
        // held before the read.
        if (SubtotalInsideGroups)
        {
            GroupColumns.Read(data.Element(XmlContracts.Element_GroupColumns)!);
        }
    }

    /// <summary>
    /// Saves as XML element using the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Resulting Xml element.</returns>
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);

        // Empty names are not written as attributes at all.
        data.AddStringAttributeIfNotEmpty(XmlContracts.AttrNewColumnName, NewColumnName);
        data.AddStringAttributeIfNotEmpty(XmlContracts.AttrTargetColumnName, TargetColumnName);
        data.Add(
            XmlUtil.CreateAttribute(XmlContracts.AttrMode, Mode),
            XmlUtil.CreateAttribute(XmlContracts.AttrSubtotalInsideGroups, SubtotalInsideGroups)
        );

        // Group columns are saved only when grouping is on, so a list kept while grouping is off
        // is lost on save.
        if (SubtotalInsideGroups)
        {
            data.Add(GroupColumns.Save(XmlContracts.Element_GroupColumns));
        }

        return data;
    }

    /// <summary>
    /// Creates a deep copy of the action.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
        var res = base.Clone<SubtotalAction>();

        res.NewColumnName = NewColumnName;
        res.TargetColumnName = TargetColumnName;
        res.Mode = Mode;
        res.SubtotalInsideGroups = SubtotalInsideGroups;
        // The list is cloned so that edits to the copy's groups do not change the original.
        res.GroupColumns = GroupColumns.Clone();

        return res;
    }

    /// <summary>
    /// Generates the documentation.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="appendices">The appendices.</param>
    /// <param name="sharedDataConnectors">The shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        Paragraph par = step.Description;
        par.AddText($"Sum {ContractsUtil.ColumnName(NewColumnName)}");
        par.AddText($" column {(SubtotalInsideGroups ? "inside" : "outside")}");
        par.AddText($" of groups {Mode.GetEnumDescription().ToLower()} of column {ContractsUtil.ColumnName(TargetColumnName)}");
        // When grouping is off, this appends a single space and no list follows.
        par.AddText($" {(SubtotalInsideGroups ? "grouped by:" : string.Empty)}");

        if (SubtotalInsideGroups)
        {
            step.Items.Add(new List(ListType.Unordered, GroupColumns.ToColumnNames()));
        }
    }
}
