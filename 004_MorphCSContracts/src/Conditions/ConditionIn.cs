/*
 * Models a test of whether a column value is in a list. The list comes either from cells stored in
 * the condition or from a named parameter, as ListType selects. That choice runs through every
 * member. Read and Save persist either the parameter name and no-values option as attributes, or
 * the cells as a "Values" child element. Parameter collection and validation act only for the
 * parameter form, Equals compares only the active form's fields, and the cell checks apply only to
 * the stored cells. The value data type has its own field, which HandleColumnChange refreshes from
 * the column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents an "in" condition, used when comparing a column against a list of values,
/// or a parameter.
/// </summary>
public partial class ConditionIn 
    : ConditionBase 
{
    /// <summary>
    /// Written by GenerateDocumentation when the stored list is empty and the condition is not
    /// negated.
    /// </summary>
    public const string UnspecifiedListLiteral = "<unspecified list of values>";

    #region Constructor

    public ConditionIn()
    {
        // Both are non-null from the start, whichever ListType is chosen later.
        this.values = new CellSet();
        this.theParameterName = string.Empty;
    }

    #endregion
    #region Properties

    private ConditionListType listType;

    /// <summary>
    /// How and where the list of values is sourced. Either directly from a list of values 
    /// supplied in the condition itself, or from a parameter.
    /// </summary>
    public ConditionListType ListType
    {
        get { return listType; }
        set { listType = value; }
    }

    private CellSet values;

    /// <summary>
    /// The list of values - used when ListType is not "Parameter".
    /// </summary>
    /// <remarks>Can be empty. Must not be null.</remarks>
    public CellSet Values
    {
        get { return values; }
        set { values = value; }
    }

    private string theParameterName;

    /// <summary>
    /// The name of the list parameter - is used when ListType is "Parameter".
    /// </summary>
    /// <remarks>Can be String.Empty if ListType is not ConditionListType.Parameter</remarks>
    public string ParameterName
    {
        get { return theParameterName; }
        set { theParameterName = value; }
    }

    private ConditionInParameterWithNoValuesOption parameterWithNoValuesOption;

    /// <summary>
    /// What to do when evaluating this condition, when the source of the "list" is a parameter
    /// that has no values selected. ConditionIsFalse is the default (IN returns false).
    /// </summary>
    public ConditionInParameterWithNoValuesOption ParameterWithNoValuesOption
    {
        get { return parameterWithNoValuesOption; }
        set { parameterWithNoValuesOption = value; }
    }

    /// <summary>
    /// Builds a condition over stored cells; the no-values option is set even though only the
    /// parameter form reads it.
    /// </summary>
    public static ConditionIn CreateFromCells(List<Cell> cells)
    {
        return new ConditionIn
        {
            ListType = ConditionListType.List,
            Values = new CellSet(cells),
            ParameterWithNoValuesOption = ConditionInParameterWithNoValuesOption.ConditionIsFalse
        };
    }

    #endregion
    #region Base class overrides

    public override void Read(XElement data)
    {
        // list_type defaults to List when absent. Only the active form's data is read, so the
        // other form's fields keep their current values.
        ListType = XmlUtil.GetXAttributeEnumValue<ConditionListType>(data, "list_type", ConditionListType.List);

        if (ListType == ConditionListType.Parameter)
        {
            ParameterName = XmlUtil.GetXAttributeValue(data, "parameter_name", true)!;
            ParameterWithNoValuesOption = XmlUtil.GetXAttributeEnumValue<ConditionInParameterWithNoValuesOption>(data, "parameter_with_no_values_option", ConditionInParameterWithNoValuesOption.ConditionIsFalse);
        }
        else
            Values.Read(data.Element("Values")!);
    }

    public override XElement Save(string name)
    {
        XElement element = base.Save(name);

        // list_type is always written, followed by the data for one form only, mirroring Read.
        element.Add(XmlUtil.CreateAttribute("list_type", ListType));

        if (ListType == ConditionListType.Parameter)
        {
            element.Add(
                XmlUtil.CreateAttribute("parameter_name", ParameterName),
                XmlUtil.CreateAttribute("parameter_with_no_values_option", ParameterWithNoValuesOption)
            );
        }
        else
            element.Add(Values.Save("Values"));

        return element;
    }

    public override void CollectParameterNames(List<string> names)
    {
        // Only the parameter form contributes a name, and no duplicate check is made here.
        if (ListType == ConditionListType.Parameter)
            names.Add(ParameterName);
    }

    public override void Validate(
        ErrorCollection res, 
        ParameterCollection parameters, 
        MetaDataset metaDataset)
    {
        // Label handed to the error types to identify this condition.
        string identifier = "Condition '" + DisplayNameWithColumn;

        // Checks run in order and stop at the first failure: a blank name, then a name missing
        // from parameters, then a parameter that is not a MultipleChoiceParameter. The stored-list
        // form adds no errors.
        if (ListType == ConditionListType.Parameter)
        {
            if (string.IsNullOrWhiteSpace(this.ParameterName))
            {
                res.AddError(new MissingPropertyValueError("Parameter", identifier));
                return;
            }

            ParameterBase? p = parameters.FindByName(this.ParameterName);
            if (p == null)
            {
                res.AddError(new MissingParameterError(this.ParameterName, "Parameter", identifier));
                return;
            }

            if (p is not MultipleChoiceParameter)
            {
                res.AddError(new Error(
                    $"Parameter {ContractsUtil.ParameterName(this.ParameterName)} cannot be used in the comparison "
                    + $"as its Type = 'Parameter'"
                ));
                return;
            }

        }
    }

    public override void HandleColumnChange()
    {
        // Skipped when no column is set or its type is Other, which keeps the previous data type.
        if (Column != null
            && Column.Type != DbColumnType.Other)
        {
            ValueDataType = GetValueDataTypeForColumn();
        }
    }

    private ConditionValueDataType valueDataType;

    public override ConditionValueDataType ValueDataType
    {
        get
        {
            return this.valueDataType;
        }
        set
        {
            this.valueDataType = value;
        }
    }

    public override bool IsCompatible(DbColumnType type)
    {
        // The parameter form and the Other data type pass at once; otherwise every stored cell
        // must pass isCellCompatible for the stored data type.
        if (this.ListType != ConditionListType.Parameter
            && this.ValueDataType != ConditionValueDataType.Other)
        {
            foreach (Cell cell in this.Values)
            {
                if (!isCellCompatible(cell, this.ValueDataType))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Number accepts number or empty cells. Date and DateTime accept number or empty cells for
    /// List, and text too for Manual. Any other combination passes, so a text cell fails for a
    /// List-type Date condition but passes for Manual.
    /// </summary>
    private bool isCellCompatible(Cell cell, ConditionValueDataType dataType)
    {
        if (dataType == ConditionValueDataType.Number)
            return cell.IsNumber || cell.IsNothing;
        else if (HelperUtil.IsOneOf(
            dataType,
            ConditionValueDataType.Date,
            ConditionValueDataType.DateTime))
        {
            if (this.ListType == ConditionListType.List)
                return cell.IsNumber || cell.IsNothing;
            else if (this.ListType == ConditionListType.Manual)
                return cell.IsNumber || cell.IsText || cell.IsNothing;
        }
        return true;
    }

    public override string DisplayName
    {
        get
        {
            // For example, a stored list of three cells shows "IN list of values (3 items)".
            if (this.ListType == ConditionListType.Parameter)
                return "IN parameter '" + ParameterName + "'";

            return $"IN list of values ({this.Count} items)";
        }
    }

    public override string Warning
    {
        get
        {
            if (this.ValueDataType == ConditionValueDataType.DateTime)
                return "A diagram run-time engine may round a timestamp to just date";
            return string.Empty;
        }
    }

    /// <summary>
    /// Reported as multi-valued for both the parameter and the stored-list forms.
    /// </summary>
    public override bool HasMultipleValues => true;

    public override ConditionBase Clone()
    {
        // Unlike Equals, the clone also copies ValueDataType, and it clones the cells rather than
        // sharing the set.
        return new ConditionIn
        {
            ListType = ListType,
            Values = Values.Clone(),
            ParameterName = ParameterName,
            ParameterWithNoValuesOption = ParameterWithNoValuesOption,
            ValueDataType = ValueDataType
        };
    }

    public override bool Equals(ConditionBase other)
    {
        ConditionIn? cond = other as ConditionIn;
        if (cond == null)
            return false;

        if (ListType != cond.ListType)
            return false;

        // The parameter form compares the name and the no-values option; the list form compares
        // cells pairwise in order.
        if (ListType == ConditionListType.Parameter)
        {
            return ParameterName == cond.ParameterName
                && ParameterWithNoValuesOption == cond.ParameterWithNoValuesOption;
        }
        else
            return Values.SequenceEqual(cond.Values);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        if (ListType == ConditionListType.Parameter)
        {
            if (isNegated)
                sb.Append($"NOT IN parameter '{ParameterName}'");
            else
                sb.Append($"IN parameter '{ParameterName}'");
        }
        else
        {
            // The first cell gets IS [NOT], and later cells are joined with OR, or with AND NOT
            // when negated. Cells "a" and 5 on a number column give IS "a" OR 5; negated, they
            // give IS NOT "a" AND NOT 5.
            if (Values.Any())
            {
                int i = 0;
                foreach (Cell value in Values)
                {
                    if (i == 0)
                    {
                        sb.Append("IS ");
                        if (isNegated)
                            sb.Append("NOT ");
                    }
                    else
                    {
                        // On 2nd and subsequent items, use OR, or AND NOT when negated
                        if (isNegated)
                            sb.Append(" AND NOT ");
                        else
                            sb.Append(" OR ");
                    }

                    if (value.IsText)
                    {
                        // Text cells are quoted, and empty text becomes a bare pair of double
                        // quotes.
                        string textValue = ((Cell.Text)value).Item;
                        if (string.IsNullOrEmpty(textValue))
                            sb.Append("\"\"");
                        else
                            sb.Append(StringUtil.InDoubleQuotes(textValue));
                    }
                    else if (value.IsNumber)
                    {
                        decimal numericValue = ((Cell.Number)value).Item;
                        // Numbers on Date and DateTime columns are formatted as dates, with
                        // milliseconds for DateTime; Column is expected to be set here.
                        if (Column!.Type == DbColumnType.Date)
                        {
                            sb.Append(ContractsUtil.FormatNumberAsDate(numericValue, "yyyy-MM-dd", null));
                        }
                        else if (Column!.Type == DbColumnType.DateTime)
                        {
                            sb.Append(ContractsUtil.FormatNumberAsDate(numericValue, "yyyy-MM-dd HH:mm:ss.fff", null));
                        }
                        else
                            sb.Append(numericValue);
                    }
                    else if (value.IsNothing)
                    {
                        sb.Append("NULL");
                    }
                    else
                    {
                        // Any other kind of cell is appended through StringBuilder.Append(object),
                        // which uses its ToString text.
                        sb.Append(value);
                    }

                    i++;
                }
            }
            else if (isNegated)
            {
                // A negated empty list gets fixed text instead of the unspecified marker.
                sb.Append("NOT IN <list of values>");
            }
            else
            {
                // A special marker that the UI can interpret as there being no
                // valid values
                sb.Append(UnspecifiedListLiteral);
            }
        }
    }

    /// <summary>
    /// Counts the stored cells, even in the parameter form.
    /// </summary>
    public int Count => Values.Count;
    #endregion
}
