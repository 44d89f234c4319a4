using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Update project execution status.
/// </summary>
[DisplayName("Status")]
[HelpTopic("status")]
[MiniHelp("Update project execution status.")]
[ActionCategory("Workflow", new[] { "Internal" })]
[ActionCapability(ActionCapability.UpdateWorkflowStatus)]
public class StatusAction : ActionBase
{
    // Mode decides which settings are validated, read, saved and documented. Text goes with Text
    // mode, Expression with Expression mode, and ColumnName plus RowNumber with any other mode.
    // Fields of the inactive modes stay in memory but are not written by Save, so a save/read
    // round trip drops them.
    StatusMode _mode = StatusMode.Text;
    string _text = string.Empty;
    string _expression = string.Empty;
    string _columnName = string.Empty;
    TypifiedNumber _rowNumber = new TypifiedNumber(1);
    bool _showNotification;

    /// <summary>
    /// Initializes a new instance of the <see cref="StatusAction"/> class.
    /// </summary>
    public StatusAction()
        : base(1, 1) { }

    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    /// <value>The mode.</value>
    public StatusMode Mode { get => _mode; set => _mode = value; }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text { get => _text; set => _text = value; }

    /// <summary>
    /// Gets or sets the expression.
    /// </summary>
    /// <value>The expression.</value>
    public string Expression { get => _expression; set => _expression = value; }

    /// <summary>
    /// Gets or sets the name of the column.
    /// </summary>
    /// <value>Name of the column.</value>
    public string ColumnName { get => _columnName; set => _columnName = value; }

    /// <summary>
    /// Gets or sets the row number.
    /// </summary>
    /// <value>The row number.</value>
    public TypifiedNumber RowNumber { get => _rowNumber; set => _rowNumber = value; }

    /// <summary>
    /// Gets or sets a value indicating whether [show notification].
    /// </summary>
    /// <value><c>true</c> if [show notification]; otherwise, <c>false</c>.</value>
    public bool ShowNotification { get => _showNotification; set => _showNotification = value; }

    /// <summary>
    /// Validates the properties specific for derived class.
    /// </summary>
    /// <param name="res">Error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Lower bound for the row number: rows are counted from 1, so 0 or a negative value is
        // reported as an error.
        int rowNumber = 1;

        switch (Mode)
        {
            case StatusMode.Text:
                ValidationUtil.ValidateRequiredStringProperty(
                    res,
                    Text,
                    ActionContracts.StatusTextDisplayName
                );
                break;
            case StatusMode.Expression:
                ValidationUtil.ValidateRequiredStringProperty(
                    res,
                    Expression,
                    ActionContracts.StatusExprDisplayName
                );
                break;
            // Every mode other than Text and Expression is treated as the cell-value mode here,
            // and the same holds in ReadOverride, Save and GenerateDocumentation.
            default:
                ValidationUtil.ValidateRequiredStringProperty(
                    res,
                    ColumnName,
                    ActionContracts.StatusColumnNameDisplayName
                );
                RowNumber.ValidateProperties(
                    res,
                    ActionContracts.StatusRowNumberDisplayName,
                    isRequired: true,
                    Module.Parameters,
                    FirstInput,
                    minValue: rowNumber
                );
                // The column can only be checked against the first input's dataset once that input
                // is calculated. Before then only a non-empty name is required.
                if (IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
                }
                break;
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
                switch (Mode)
                {
                    case StatusMode.Text:
                        // Text is placed between two resource strings to form the sentence.
                        return ActionContracts.StatusTextText + Text + ActionContracts.StatusText2Text;
                    case StatusMode.Expression:
                        return ActionContracts.StatusExprText;
                    default:
                        return ActionContracts.StatusColumnText;
                }
            }
            else
            {
                // No description is shown while any property is invalid.
                return null;
            }
        }
    }

    /// <summary>
    /// Collects the names of the parameters, which are referenced
    /// in any of the properties of the current action.
    /// </summary>
    public override void CollectParameterNames()
    {
        // Text mode references no parameters.
        switch (Mode)
        {
            case StatusMode.Expression:
                RefParameterNames.AddRange(FormulaModule.CollectParamNames(Expression));
                break;
            case StatusMode.CellValue:
                RowNumber.CollectParameterNames(RefParameterNames);
                break;
        }
    }

    /// <summary>
    /// Collect names of all columns, which are referenced in the action.
    /// New name is considered as referenced.
    /// </summary>
    public override void CollectColumnNames()
    {
        // Only the cell-value mode reads from a column. RowNumber may name a column too, because
        // outside FirstValue its Value is treated as a column name.
        if (Mode == StatusMode.CellValue)
        {
            CollectColumnNames(ColumnName);
            RowNumber.CollectColumnNames(RefColumnNames);
        }
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    public override void ReadOverride(XElement data)
    {
        // Mode is read first because it decides which attributes and elements follow. A missing
        // attribute falls back to Text.
        Mode = XmlUtil.GetXAttributeEnumValue(
            data,
            XmlContracts.AttrMode,
            StatusMode.Text
        );

        switch (Mode)
        {
            case StatusMode.Text:
                Text = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrText)!;
                break;
            case StatusMode.Expression:
                Expression = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrExpression)!;
                break;
            default:
                ColumnName = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrColumnName)!;
                // This mode expects the row-number element to be present. Save always writes it
                // for this mode.
                RowNumber.Read(data.Element(XmlContracts.Element_RowNumber)!);
                break;
        }

        // The notification flag is read in every mode. It is false when the attribute is absent.
        ShowNotification = XmlUtil.GetXAttributeBoolValue(
            data,
            XmlContracts.AttrNotification,
            false
        );
    }

    /// <summary>
    /// Saves as XML element using the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Resulting Xml element.</returns>
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);

        // Attributes are written in the same mode-driven layout that ReadOverride expects.
        data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrMode, Mode));

        switch (Mode)
        {
            case StatusMode.Text:
                data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrText, Text));
                break;
            case StatusMode.Expression:
                data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrExpression, Expression));
                break;
            default:
                data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrColumnName, ColumnName));
                data.Add(RowNumber.Save(XmlContracts.Element_RowNumber));
                break;
        }

        data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrNotification, ShowNotification));

        return data;
    }

    /// <summary>
    /// Creates a deep copy of the action.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
        var res = base.Clone<StatusAction>();

        res.Mode = Mode;
        res.Text = Text;
        res.Expression = Expression;
        res.ColumnName = ColumnName;
        // RowNumber is cloned so that editing the copy leaves the original unchanged. The strings
        // can be shared as they are.
        res.RowNumber = RowNumber.Clone();
        res.ShowNotification = ShowNotification;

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
        switch (Mode)
        {
            case StatusMode.Text:
                step.Description.AddText(ActionContracts.StatusTextText + Text + ActionContracts.StatusText2Text);
                break;
            case StatusMode.Expression:
                step.Description.AddText(ActionContracts.StatusExprDocText);
                step.Items.Add(new Paragraph(new ExpressionText(Expression)));
                break;
            default:
                step.Description.AddText(ActionContracts.StatusTextColText + ContractsUtil.ColumnName(ColumnName) + ActionContracts.StatusTextCol2Text);

                // FirstValue means RowNumber holds a literal row number. Any other type means its
                // Value is a column name and is rendered as one.
                if (RowNumber.Type == TypifiedNumberType.FirstValue)
                {
                    step.Description.AddText(ActionContracts.StatusText4Text + RowNumber.ToString(ActionContracts.StatusCellText) + ActionContracts.StatusText3Text);
                }
                else
                {
                    step.Description.AddText(ActionContracts.StatusText5Text + ContractsUtil.ColumnName(RowNumber.Value) + ActionContracts.StatusText3Text);
                }

                break;
        }

        // The notification sentence is appended after the mode-specific text in every mode.
        if (ShowNotification)
        {
            step.Description.AddText(ActionContracts.StatusNotification);
        }
    }
}
