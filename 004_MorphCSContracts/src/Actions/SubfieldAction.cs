using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Split text values delimited by a separator into multiple rows.
/// </summary>
[DisplayName("Split delimited text into rows")]
[HelpTopic("subfield")]
[MiniHelp("Split text values delimited by a separator into multiple rows.")]
[ActionCategory("Transform", new[] { "Advanced" })]
[ActionCapability(ActionCapability.SplitText)]
public class SubfieldAction
    : ActionBase,
        IActionWithInitializableColumn
{
    string _columnName = string.Empty;
    TextSeparator _separator = new TextSeparator();
    bool _ignoreQuoting;

    /// <summary>
    /// Initializes a new instance of the <see cref="SubfieldAction"/> class.
    /// </summary>
    public SubfieldAction()
        : base(1, 1) { }

    /// <summary>
    /// Gets or sets the name of the column.
    /// </summary>
    /// <value>Name of the column.</value>
    public string ColumnName { get => _columnName; set => _columnName = value; }

    /// <summary>
    /// Gets or sets the separator.
    /// </summary>
    /// <value>The separator.</value>
    public TextSeparator Separator { get => _separator; set => _separator = value; }

    /// <summary>
    /// Gets or sets a value indicating whether to ignore quoting.
    /// </summary>
    /// <value><c>true</c> if [ignore quoting]; otherwise, <c>false</c>.</value>
    public bool IgnoreQuoting { get => _ignoreQuoting; set => _ignoreQuoting = value; }

    /// <summary>
    /// Initializes the column name.
    /// </summary>
    /// <param name="columnName">
    /// Primary column name of the loader connector.
    /// </param>
    public void InitializeColumnName(string columnName)
    {
        // Only an empty column name is filled in, so a name the user already chose is never
        // overwritten. IsEdited is set only when this default is applied.
        if (string.IsNullOrEmpty(ColumnName))
        {
            ColumnName = columnName;
            IsEdited = true;
        }
    }

    /// <summary>
    /// Validates the properties specific for derived class.
    /// </summary>
    /// <param name="res">Error messages.</param>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Only the column name and separator are checked. Whether the column exists in the input
        // is not validated here.
        ValidationUtil.ValidateRequiredStringProperty(
            res,
            ColumnName,
            ActionContracts.SubfieldColumnName
        );

        // The separator is validated with an empty display name.
        Separator.ValidateProperties(res, string.Empty);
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
                return $"Split text in column {Util.ContractsUtil.ColumnName(ColumnName)} into rows.";
            }
            else
            {
                // No description is shown while any property is invalid.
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
        CollectColumnNames(ColumnName);
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    public override void ReadOverride(XElement data)
    {
        ColumnName = XmlUtil.GetXAttributeValue(data, XmlContracts.AttrColumnName)!;
        // The separator element is expected to be present. Save always writes it.
        Separator.Read(data.Element(XmlContracts.Element_Separator)!);
        // When the attribute is absent, IgnoreQuoting is false, so quoting is honoured.
        IgnoreQuoting = XmlUtil.GetXAttributeBoolValue(data, XmlContracts.AttrIgnoreQuoting, false);
    }

    /// <summary>
    /// Saves as XML element using the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Resulting Xml element.</returns>
    public override XElement Save(string name)
    {
        XElement data = base.Save(name);

        data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrColumnName, ColumnName));
        data.Add(Separator.Save(XmlContracts.Element_Separator));
        data.Add(XmlUtil.CreateAttribute(XmlContracts.AttrIgnoreQuoting, IgnoreQuoting));

        return data;
    }

    /// <summary>
    /// Creates a deep copy of the action.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
        var res = base.Clone<SubfieldAction>();

        res.ColumnName = ColumnName;
        // The separator is cloned so that the copy and the original do not share one mutable
        // instance.
        res.Separator = Separator.Clone();
        res.IgnoreQuoting = IgnoreQuoting;

        return res;
    }

    /// <summary>
    /// Generates the documentation.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="appendices">The appendices.</param>
    /// <param name="sharedDataConnectors">The shared data connectors.</param>
    public override void GenerateDocumentation(
        Documentation.Step step,
        Documentation.Appendices appendices,
        DataConnectorCollection sharedDataConnectors
    )
    {
        step.Description.AddText(
            $"Split text in column {Util.ContractsUtil.ColumnName(ColumnName)} into rows delimited by {Separator.GenerateDocumentation(true)}."
        );

        // The quoting note is added to the documentation only when quoting is ignored.
        if (IgnoreQuoting)
        {
            step.Description.AddText($" Ignore quoting.");
        }
    }
}
