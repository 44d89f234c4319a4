/*
 * Configures an action that keeps or removes a listed set of columns, depending on Mode. A
 * non-empty column list is always required. Column existence against the calculated input is
 * checked in Keep mode, and in Remove mode unless FailIfColumnsNotFound is turned off, which lets
 * Remove skip columns that are absent. That flag is only saved, read and documented in Remove
 * mode.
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

[DisplayName("Keep/remove columns")]
[HelpTopic("keepremovecolumns")]
[MiniHelp("Keep or remove selected columns.")]
[ActionCategory("Transform", "Basic")]
[ActionCapability(ActionCapability.KeepColumns)]
[ActionCapability(ActionCapability.RemoveColumns)]
public class KeepRemoveColumnsAction : ActionBase
{
    private KeepRemoveColumnsMode _mode;
    private StringCollection _columnNames = [];
    private bool _failIfColumnsNotFound = true;

    public KeepRemoveColumnsAction() : base(1, 1)
    {
    }
    public KeepRemoveColumnsAction(KeepRemoveColumnsMode mode) : this() => Mode = mode;

    public KeepRemoveColumnsMode Mode
    {
        get => _mode;
        set => _mode = value;
    }
    public StringCollection ColumnNames
    {
        get => _columnNames;
        set => _columnNames = value;
    }
    public bool FailIfColumnsNotFound 
    { 
        get => _failIfColumnsNotFound;
        set => _failIfColumnsNotFound = value;
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        if (!ColumnNames.Any())
            res.Add(S_MustSpecifyColums);
        // Only Remove mode can opt out: Keep always validates, while Remove validates only when
        // FailIfColumnsNotFound is true.
        bool validate = Mode != KeepRemoveColumnsMode.Remove || FailIfColumnsNotFound;
        if (IsFirstInputCalculated && validate)
            ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
    }
    /// <summary>
    /// Names at most two columns and counts the rest. For example, five columns give the first two
    /// names followed by " and 3 more".
    /// </summary>
    public override string? Description => 
        ArePropertiesValid ? $"{Mode} {ColumnName(ColumnNames[0])}" + 
            (ColumnNames.Count > 1 ? ", " + ColumnName(ColumnNames[1]) : string.Empty) +
            (ColumnNames.Count > 2 ? $" and {ColumnNames.Count - 2} more" : null) : null;
    public override string ImageNameSuffix =>
        Mode == KeepRemoveColumnsMode.Remove ? S_RemoveMatching_KR : string.Empty;
    public override void CollectColumnNames() => base.CollectColumnNames(ColumnNames);

    public override void ReadOverride(XElement data)
    {
        Mode = data.GetXAttributeEnumValue(S_Mode, KeepRemoveColumnsMode.Keep);
        ColumnNames.Read(data.Element(S_ColumnNames));
        // Outside Remove mode the flag is not read and keeps its current value, which is true for
        // a new instance.
        if (Mode == KeepRemoveColumnsMode.Remove)
            FailIfColumnsNotFound = data.GetXAttributeBoolValue(S_FailIfColumnsNotFound, true);
    }
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // Mode and the column list are always written; the failure flag follows only for Remove,
        // mirroring ReadOverride.
        res.Add(XmlUtil.CreateAttribute(S_Mode, Mode), ColumnNames.Save(S_ColumnNames));
        if (Mode == KeepRemoveColumnsMode.Remove)
            res.Add(XmlUtil.CreateAttribute(S_FailIfColumnsNotFound, FailIfColumnsNotFound));
        return res;
    }
    public override ActionBase Clone()
    {
        KeepRemoveColumnsAction res = Clone<KeepRemoveColumnsAction>();
        res.Mode = Mode;
        res.ColumnNames = ColumnNames.Clone();
        res.FailIfColumnsNotFound = FailIfColumnsNotFound;
        return res;
    }
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText($"{Mode} {ContractsUtil.QuantityString(ColumnNames.Count, S_Column)}:");
        step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
        // The extra paragraph appears only when Remove mode tolerates missing columns, matching
        // the validation rule.
        if (Mode == KeepRemoveColumnsMode.Remove && !FailIfColumnsNotFound)
            step.Items.Add(new Paragraph("It is no error if a specified column is not found."));
    }
}
