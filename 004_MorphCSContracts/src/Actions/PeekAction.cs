/*
 * Holds the settings of an action that takes one value from a column of a second table and adds it
 * to the first table, reading either the last row or a chosen row. The second table is kept both
 * as a linked Table object and as a fallback name, and the Table2 setter also sets the base
 * SecondInput. Validation, the one-line description, name collection, XML reading and saving,
 * cloning and the documentation text all work from the same few settings. The row number is only
 * checked, saved and read when the last row is not used.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Peek")]
[HelpTopic("peek")]
[MiniHelp("Take a single value from another table (e.g. total) and append it as a new column.")]
[ActionCategory("Transform", "Basic")]
[ActionCapability(ActionCapability.MergeData)]
[ActionCapability(ActionCapability.AppendColumn)]
public class PeekAction : ActionBase {
    /// <summary>
    /// Linked second table. While it is null, TableName2 falls back to _tableName2.
    /// </summary>
    private Table _table2;
    private bool _useLastRow;
    private string _columnName2 = string.Empty;
    /// <summary>
    /// Fallback name, returned by TableName2 only while no Table object is linked.
    /// </summary>
    private string _tableName2 = string.Empty;
    /// <summary>
    /// Defaults to row 1, which Description and GenerateDocumentation show as the first row rather
    /// than as a row number.
    /// </summary>
    private TypifiedNumber _rowNumber = new TypifiedNumber(1);

    /// <summary>
    /// Passes 2 and 1 to the base constructor, where the single-table actions in this document pass
    /// 1 and 1.
    /// </summary>
    public PeekAction() : base(2, 1) {}

    public string ColumnName2 {
        get { return _columnName2; }
        set { _columnName2 = value; }
    }

    public bool UseLastRow {
        get { return _useLastRow; }
        set { _useLastRow = value; }
    }

    public TypifiedNumber RowNumber {
        get { return _rowNumber; }
        set { _rowNumber = value; }
    }

    public Table Table2 {
        get { return _table2; }
        // Linking a table also points SecondInput at its Output and copies its name into the
        // fallback. Clearing it only resets SecondInput, so the last copied name stays as the
        // fallback.
        set {
            _table2 = value;
            if (_table2 != null) {
                SecondInput = _table2.Output;
                TableName2 = _table2.Name;
            } else {
                SecondInput = null;
            }
        }
    }

    public string TableName2 {
        // The linked table's own Name wins, so a rename of that table is reflected here without
        // touching the field.
        get { return (_table2 != null)?_table2.Name:_tableName2; }
        set { _tableName2 = value; }
    }

    /// <summary>
    /// Maps the base class's generic second-table members onto Table2 and TableName2.
    /// </summary>
    public override Table SecondTable {
        get { return Table2; }
        set { Table2 = value; }
    }

    public override string SecondTableName {
        get { return TableName2; }
        set { TableName2 = value; }
    }

    public override string SecondTablePropertyName {
        get { return Globals.PropName_Table2; }
    }

    public override string SecondTablePropertyDisplayName {
        get { return nameof(AM.UI.PropertyName_Table2); }
    }

    public override void HandleSecondTableRename(Table table, string newName) {
        // Reacts only when the renamed table is the linked one. The new name goes into the
        // fallback field, because while the table is linked the getter reads the table's own Name.
        if (table == SecondTable) {
            TableName2 = newName;
        }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res) {
        ValidationUtil.ValidateRequiredStringProperty(res, ColumnName2, nameof(AM.UI.PropertyName_Peek_ColumnName2));

        // The column is checked against the second table's dataset only once that input is
        // calculated. Before then a missing column is not reported here.
        if (IsSecondInputCalculated) {
            ValidationUtil.ValidateColumnExistence(res, Table2.Output.Dataset, ColumnName2, Table2.Name);
        }

        // With UseLastRow on, RowNumber is ignored entirely and produces no errors.
        if (!UseLastRow) {
            RowNumber.ValidateProperties(res, nameof(AM.UI.PropertyName_RowNumberOrName), true,
                                         Module.Parameters, FirstInput, 1, null, false,
                                         nameof(AM.UI.PropertyName_RowNumber), null, null);
        }
    }

    public override string Description {
        get {
            if (ArePropertiesValid) {
                string res = AM.UI.OP_Peek;
                if (UseLastRow) {
                    res += AM.UI.OP_TheLastRow;
                } else {
                    // Only a plain number equal to 1 reads as the first row. Other values, such as
                    // 5, give OP_Row followed by "5" formatted with FormatInteger.
                    if ((RowNumber.Type == TypifiedNumberType.Number) && (RowNumber.IntNumberValue == 1)) {
                        res += AM.UI.OP_TheFirstRow;
                    } else {
                        res += (AM.UI.OP_Row + RowNumber.ToString(Globals.FormatInteger));
                    }
                }
                // Returns null instead of text when the properties are invalid.
                res += (AM.UI.OP_From +
                        ContractsUtil.ColumnName(ColumnName2) +
                        AM.UI.OP_InTable +
                        ContractsUtil.TableName(TableName2));
                return res;
            }
            return null;
        }
    }

    public override void CollectParameterNames() {
        RowNumber.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames() {
        // RowNumber can refer to columns, so it adds its names to RefColumnNames. ColumnName2 goes
        // through the base overload.
        RowNumber.CollectColumnNames(RefColumnNames);
        base.CollectColumnNames(ColumnName2);
    }

    public override void ReadOverride(XElement data) {
        ColumnName2 = data.GetXAttributeValue(Globals.AttrNameColumnName2, true);
        // A missing UseLastRow attribute means false. The RowNumber element is read only in that
        // case, matching Save, so otherwise RowNumber keeps its current value.
        UseLastRow = data.GetXAttributeBoolValue(Globals.AttrNameUseLastRow, false);
        if (!UseLastRow) {
            RowNumber.Read(data.Element(Globals.XmlNameRowNumber));
        }
    }

    public override XElement Save(string name) {
        XElement res = base.Save(name);
        // ColumnName2 is left out when empty, while UseLastRow is always written.
        res.AddStringAttributeIfNotEmpty(Globals.AttrNameColumnName2, ColumnName2);
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNameUseLastRow, UseLastRow));
        if (!UseLastRow) {
            res.Add(RowNumber.Save(Globals.XmlNameRowNumber));
        }
        return res;
    }

    public override ActionBase Clone() {
        PeekAction res = base.Clone<PeekAction>();
        res.ColumnName2 = ColumnName2;
        res.UseLastRow = UseLastRow;
        // RowNumber goes through its own Clone rather than being assigned like the plain-valued
        // properties.
        res.RowNumber = RowNumber.Clone();
        return res;
    }

    public override void GenerateDocumentation(Documentation.Step step,
                                               Documentation.Appendices appendices,
                                               DataConnectors.DataConnectorCollection sharedDataConnectors) {
        // Unlike Description, this also words a FirstValue row number, using the column named in
        // RowNumber.Value. The table name is added separately with AddTableName and followed by
        // OP_AsNewColumn.
        string op = AM.UI.OP_Doc_Peek;
        if (UseLastRow) {
            op += AM.UI.OP_TheLastRow;
        } else {
            if ((RowNumber.Type == TypifiedNumberType.Number) && (RowNumber.IntNumberValue == 1)) {
                op += AM.UI.OP_TheFirstRow;
            } else if (RowNumber.Type == TypifiedNumberType.FirstValue) {
                op += (AM.UI.OP_FirstRowFrom +
                            ContractsUtil.ColumnName(RowNumber.Value) +
                            AM.UI.OP_IsGreater);
            } else {
                op += (AM.UI.OP_Doc_Row + RowNumber.ToString(Globals.FormatInteger));
            }
        }
        op += (AM.UI.OP_From +
                ContractsUtil.ColumnName(ColumnName2) +
                AM.UI.OP_InTable);
        step.Description.AddText(op);
        step.Description.AddTableName(TableName2, true);
        step.Description.AddText(AM.UI.OP_AsNewColumn);
    }
}
