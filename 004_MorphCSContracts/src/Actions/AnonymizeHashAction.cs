using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Anonymizes selected columns deterministically. The action places a hash of the values
/// in the specified columns into a new column.
/// </summary>
[DisplayName("Anonymize/Hash")]
[HelpTopic("anonymizehash")]
[MiniHelp("Deterministically hash selected columns.")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.AnonymizeData)]
public class AnonymizeHashAction : ActionBase
{
    /*
     * Private vars
     */
    private string _newColumnName = string.Empty;
    private ColumnPositionRule _position = new(false);
    private string _salt = string.Empty;
    private bool _useSalt;
    private bool _anonymizeEmptyValues;
    private StringCollection _columnNames = new();


    public AnonymizeHashAction()
        : base(1, 1)
    {
    }

    public string NewColumnName
    {
        get => _newColumnName;
        set => _newColumnName = value;
    }

    public ColumnPositionRule Position
    {
        get => _position;
        set => _position = value;
    }

    public bool UseSalt
    {
        get => _useSalt;
        set => _useSalt = value;
    }

    public string Salt
    {
        get => _salt;
        set => _salt = value;
    }

    public bool AnonymizeEmptyValues
    {
        get => _anonymizeEmptyValues;
        set => _anonymizeEmptyValues = value;
    }

    public StringCollection ColumnNames
    {
        get => _columnNames;
        set => _columnNames = value;
    }

    /// <summary>
    /// Method that needs to be overriden by each concrete destination
    /// action to check the properties specific for that action.
    /// </summary>
    /// <param name="res"></param>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // The new column name must be present and must also pass column-name rules.
        ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New Column", false);
        ValidationUtil.ValidateColumnName(res, NewColumnName, "New Column");
        Position.ValidateProperties(res);

        // A salt is required only while UseSalt is set; when it is off, the stored Salt value is
        // not checked.
        if (UseSalt) ValidationUtil.ValidateRequiredStringProperty(res, Salt, "Salt", false);

        // Null and empty lists are both reported, so at least one source column is required.
        if (CollectionUtil.IsListNullOrEmpty(ColumnNames)) res.Add("No column names have been specified");

        // Column existence can only be checked once the input dataset has been calculated; before
        // that, unknown names are not reported.
        if (IsFirstInputCalculated)
            ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
    }

    /// <summary>
    /// Gets the description of the action.
    /// </summary>
    /// <value></value>
    public override string? Description =>
        ArePropertiesValid
            ? $"{ContractsUtil.QuantityString(ColumnNames.Count, "column")} hashed and placed in {ContractsUtil.ColumnName(NewColumnName)}"
            : null;

    /// <summary>
    /// This method should be implemented by all the actions that care
    /// about including certain column names. This metadata is needed by file
    /// based actions that need to know what columnn names to preserve
    /// when other column names are renamed.
    /// </summary>
    public override void CollectColumnNames()
    {
        // Collects the output column, the column the position rule refers to, and every hashed
        // source column, so these names are preserved when other columns are renamed.
        CollectColumnNames([NewColumnName]);
        Position.CollectColumnNames(RefColumnNames);

        // The guard lets an action with no selected columns still report its other names.
        if (!CollectionUtil.IsListNullOrEmpty(ColumnNames)) CollectColumnNames(ColumnNames);
    }


    /// <summary>
    /// Reads the properties of the action from a given element. This should be overriden
    /// by each specific destination action to read the specific destination settings.
    /// </summary>
    /// <param name="data"></param>
    public override void ReadOverride(XElement data)
    {
        NewColumnName = data.GetXAttributeValue("NewColumnName", true);
        Position.Read(data.Element("Position"));
        UseSalt = data.GetXAttributeBoolValue("UseSalt", false);
        // The salt is read only when UseSalt is set, which matches Save writing it only in that
        // case; otherwise Salt keeps its current value.
        if (UseSalt) Salt = data.SecretValue("Salt", "Salt");
        AnonymizeEmptyValues = data.GetXAttributeBoolValue("AnonymizeEmptyValues", false);
        ColumnNames.Read(data.Element("ColumnNames"));
    }


    /// <summary>
    /// Saves the properties of the action to an Xml element.
    /// </summary>
    /// <param name="name"></param>
    public override XElement Save(string name)
    {
        var res = base.Save(name);

        // An empty name is written as no attribute at all.
        res.AddStringAttributeIfNotEmpty("NewColumnName", NewColumnName);
        res.Add(Position.Save("Position"), XmlUtil.CreateAttribute("UseSalt", UseSalt));
        // The salt is stored through the secret helper under the same names Read uses, and only
        // while UseSalt is on, so a salt entered and then switched off is not persisted.
        if (UseSalt) res.SecretValue("Salt", Salt, "Salt");

        res.Add(
            XmlUtil.CreateAttribute("AnonymizeEmptyValues", AnonymizeEmptyValues),
            ColumnNames.Save("ColumnNames")
        );

        return res;
    }


    /// <summary>
    /// Returns a deep copy of this ActionBase object.
    /// </summary>
    /// <returns></returns>
    public override ActionBase Clone()
    {
        var res = Clone<AnonymizeHashAction>();

        res.NewColumnName = NewColumnName;
        // Position and ColumnNames are cloned rather than shared, so editing the copy leaves this
        // action unchanged.
        res.Position = Position.Clone();
        res.UseSalt = UseSalt;
        // Salt is copied even when UseSalt is off, so a clone that turns salting back on gets the
        // same salt.
        res.Salt = Salt;
        res.AnonymizeEmptyValues = AnonymizeEmptyValues;
        res.ColumnNames = ColumnNames.Clone();

        return res;
    }

    /// <summary>
    /// Generates action specific documentation.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText($"Hash column(s) and place hash to {ContractsUtil.ColumnName(NewColumnName)}.");
        step.Description.AddText(Position.GenerateDocumentation("new column", "."));

        if (UseSalt) step.Description.AddText("A salt is used when generating hash.");
        if (AnonymizeEmptyValues) step.Description.AddText("Empty values are also anonymized.");

        step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
    }
}
