/*
 * Holds the settings of an action that reshapes its single input table into a matrix. The settings
 * are a labels column, a data column, an optional aggregation, the order of the generated columns
 * and whether data formatting is kept. Both column names are required, and they are checked
 * against the input once it is calculated. The aggregation is only written, read and described
 * when UseAggregation is on. Column order and formatting appear only in the XML and the
 * documentation text, not in the one-line Description.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Pivot")]
[HelpTopic("pivot")]
[MiniHelp("Create a matrix table from a straight table.")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.Pivot)]
public class PivotAction : ActionBase {
    private string _labelsColumnName = string.Empty;
    private string _dataColumnName = string.Empty;
    private bool _useAggregation;
    /// <summary>
    /// Meaningful only while _useAggregation is true. Otherwise it is neither saved nor read,
    /// though Clone still copies it.
    /// </summary>
    private PivotAggregation _aggregation;
    /// <summary>
    /// GenerateDocumentation treats Sorted as sorted and any other value as order of appearance.
    /// </summary>
    private PivotColumnOrder _columnOrder;
    private bool _preserveFormatting;

    /// <summary>
    /// Passes 1 and 1 to the base constructor, as the other single-table actions here do.
    /// </summary>
    public PivotAction() : base(1, 1) {}

    public string LabelsColumnName {
        get { return _labelsColumnName; }
        set { _labelsColumnName = value; }
    }

    public string DataColumnName {
        get { return _dataColumnName; }
        set { _dataColumnName = value; }
    }

    public bool UseAggregation {
        get { return _useAggregation; }
        set { _useAggregation = value; }
    }

    public PivotAggregation Aggregation {
        get { return _aggregation; }
        set { _aggregation = value; }
    }

    public PivotColumnOrder ColumnOrder {
        get { return _columnOrder; }
        set { _columnOrder = value; }
    }

    public bool PreserveFormatting {
        get { return _preserveFormatting; }
        set { _preserveFormatting = value; }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res) {
        ValidationUtil.ValidateRequiredStringProperty(res, LabelsColumnName, nameof(AM.UI.PropertyName_PivotOn));
        ValidationUtil.ValidateRequiredStringProperty(res, DataColumnName, nameof(AM.UI.PropertyName_Values));
        // Both columns are looked up in the first input's dataset only after that input is
        // calculated. Until then only emptiness is reported.
        if (IsFirstInputCalculated) {
            ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, LabelsColumnName);
            ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, DataColumnName);
        }
    }

    public override string Description {
        get {
            // Returns null when invalid. Otherwise it joins the labels column, OP_FormingColumns,
            // an optional aggregation part and the data column, ending with OP_Pivot_InTable.
            if (ArePropertiesValid) {
                string res = AM.UI.OP_MakePivotTable;
                // An empty column name is shown as a placeholder text instead of an empty quoted
                // name.
                res += (ContractsUtil.ColumnName((String.IsNullOrEmpty(LabelsColumnName) ? AM.UI.PlaceholderColumnName18 : LabelsColumnName)) +
                              AM.UI.OP_FormingColumns);
                if (UseAggregation) {
                    // Adds the enum description of Aggregation followed by OP_Brackets, between
                    // the labels column and the data column.
                    res += (EnumUtil.GetEnumDescription(Aggregation) +
                                  AM.UI.OP_Brackets);
                }
                res += (ContractsUtil.ColumnName((String.IsNullOrEmpty(DataColumnName) ? AM.UI.PlaceholderColumnName19 : DataColumnName)) +
                              AM.UI.OP_Pivot_InTable);
                return res;
            }
            return null;
        }
    }

    public override void CollectColumnNames() {
        // Both column names are reported to the base in a single call.
        CollectColumnNames(LabelsColumnName, DataColumnName);
    }

    public override void ReadOverride(XElement data) {
        LabelsColumnName = data.GetXAttributeValue(Globals.AttrNameLabelsColumnName, true);
        DataColumnName = data.GetXAttributeValue(Globals.AttrNameDataColumnName, true);
        // A missing UseAggregation attribute means true, unlike the false defaults elsewhere. With
        // it on, Aggregation falls back to Sum. With it off, Aggregation keeps whatever value the
        // instance already held.
        UseAggregation = data.GetXAttributeBoolValue(Globals.AttrNameUseAggregation, true);
        if (UseAggregation) {
            Aggregation = data.GetXAttributeEnumValue<PivotAggregation>(Globals.AttrNameAggregation, PivotAggregation.Sum);
        }
        // ColumnOrder defaults to Sorted and PreserveFormatting to false when their attributes are
        // absent.
        ColumnOrder = data.GetXAttributeEnumValue<PivotColumnOrder>(Globals.AttrNameColumnOrder, PivotColumnOrder.Sorted);
        PreserveFormatting = data.GetXAttributeBoolValue(Globals.AttrNamePreserveFormatting, false);
    }

    public override XElement Save(string name) {
        XElement res = base.Save(name);
        // Empty column names are omitted, and UseAggregation, ColumnOrder and PreserveFormatting
        // are always written.
        res.AddStringAttributeIfNotEmpty(Globals.AttrNameLabelsColumnName, LabelsColumnName);
        res.AddStringAttributeIfNotEmpty(Globals.AttrNameDataColumnName, DataColumnName);
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNameUseAggregation, UseAggregation));
        // Aggregation is written only when it is used, mirroring ReadOverride.
        if (UseAggregation) res.Add(XmlUtil.CreateAttribute(Globals.AttrNameAggregation, Aggregation));
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNameColumnOrder, ColumnOrder));
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNamePreserveFormatting, PreserveFormatting));
        return res;
    }

    public override ActionBase Clone() {
        // All six settings are copied, including Aggregation even while aggregation is off.
        PivotAction res = base.Clone<PivotAction>();
        res.LabelsColumnName = LabelsColumnName;
        res.DataColumnName = DataColumnName;
        res.UseAggregation = UseAggregation;
        res.Aggregation = Aggregation;
        res.ColumnOrder = ColumnOrder;
        res.PreserveFormatting = PreserveFormatting;
        return res;
    }

    public override void GenerateDocumentation(Documentation.Step step,
                                               Documentation.Appendices appendices,
                                               DataConnectors.DataConnectorCollection sharedDataConnectors) {
        step.Description.AddText(AM.UI.OP_MakePivotTable);
        // Uses placeholders 16 and 17 for empty names, where Description uses 18 and 19.
        step.Description.AddText(String.IsNullOrEmpty(LabelsColumnName) ?
            AM.UI.PlaceholderColumnName16 :
            ContractsUtil.ColumnName(LabelsColumnName));
        // Aggregation text is appended to OP_FormingColumns in one piece. Without aggregation,
        // OP_FormingColumns is added alone.
        if (UseAggregation) {
            step.Description.AddText(AM.UI.OP_FormingColumns +
                                     EnumUtil.GetEnumDescription(Aggregation) +
                                     AM.UI.OP_Brackets);
        } else {
            step.Description.AddText(AM.UI.OP_FormingColumns);
        }
        step.Description.AddText(String.IsNullOrEmpty(DataColumnName) ?
            AM.UI.PlaceholderColumnName17 :
                                     ContractsUtil.ColumnName(DataColumnName));
        step.Description.AddText(AM.UI.OP_Doc_Pivot_InTable);
        if (ColumnOrder == PivotColumnOrder.Sorted) {
            step.Description.AddText(AM.UI.OP_WithColumnsSorted);
        } else {
            step.Description.AddText(AM.UI.OP_WithColumnsInOrderOfAppearance);
        }
        if (PreserveFormatting) {
            step.Description.AddText(AM.UI.OP_PreservingDataFormatting);
        }
    }
}
