/*
 * Describes a step that spreads a totals column proportionally to a weights column, with a second
 * input labelled as the weights table and optional grouping by matching columns. The weights table
 * is tracked both as a Table reference that feeds SecondInput and as a stored name used while no
 * table is attached. Renames keep that name current, and InitializeProperties seeds the matching
 * pairs from both inputs. The matching pairs are validated, collected, saved and read only in
 * MatchingColumns grouping mode.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Emit.ActionEmitters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;


/// <summary>
/// Represents action "Distribute total"
/// </summary>
[DisplayName("Distribute total")]
[HelpTopic("distributetotal")]
[MiniHelp("Break down a total/subtotal proportionally to a group of numbers (weights).")]
[ActionCategory("Transform", "Advanced")]
[ActionCapability(ActionCapability.AddColumn)]
public class DistributeTotalAction : ActionBase
{
    /// <summary>
    /// Attached weights table; assigning it through SecondTable also sets SecondInput.
    /// </summary>
    private Table secondTable;
    /// <summary>
    /// Stored weights table name, returned by SecondTableName only while secondTable is null.
    /// </summary>
    private string secondTableName = string.Empty;

    #region Constructors

    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DistributeTotalAction() : base(2,1)
    { }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the name of the totals column.
    /// </summary>
    public string TotalsColumnName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the weights column.
    /// </summary>
    public string WeightsColumnName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the grouping mode.
    /// </summary>
    public DistributeTotalGroupingMode GroupingMode { get; set; }

    /// <summary>
    /// Gets or sets a collection of matching columns if grouping mode is MatchingColumns.
    /// </summary>
    public MatchingColumnCollection MatchingColumns { get; set; } = new MatchingColumnCollection();

    /// <inheritdoc />
    public override Table SecondTable
    {
        get
        {
            return this.secondTable;
        }
        set
        {
            this.secondTable = value;
            // A non-null table copies its name into the stored field, so the name survives if the
            // table is later detached. Null clears SecondInput and leaves the name untouched.
            if ( this.secondTable != null )
            {
                SecondInput = this.secondTable.Output;
                SecondTableName = this.secondTable.Name;
                return;
            }
            SecondInput = null;
        }
    }

    /// <inheritdoc />
    public override string SecondTableName
    {
        get
        {
            // The attached table's current name takes priority; the stored field is the fallback.
            if ( this.secondTable != null )
            {
                return this.secondTable.Name;
            }
            return this.secondTableName;
        }
        set
        {
            this.secondTableName = value;
        }
    }

    /// <inheritdoc />
    public override string SecondTablePropertyDisplayName => FR.Common_WeightsTable;

    public override void HandleSecondTableRename(Table table, string newName)
    {
        // Only the attached table is matched, by reference; the stored name is updated so it
        // agrees with the renamed table.
        if ( ReferenceEquals(table, SecondTable) )
        {
            SecondTableName = newName;
        }
    }

    #endregion

    #region Initialization

    public override void InitializeProperties(Table table)
    {
        base.InitializeProperties(table);
        // Matching pairs are seeded from both inputs only once a weights table is attached. This
        // replaces any existing MatchingColumns.
        if ( SecondTable != null )
        {
            MatchingColumns = MorphUtil.InitializeMatchingColumns(FirstInput, SecondTable.Output);
        }
    }
    #endregion

    #region Validation
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Both column names are required in every grouping mode.
        ValidationUtil.ValidateRequiredStringProperty(res, TotalsColumnName, FR.Common_TotalsColumnName);
        ValidationUtil.ValidateRequiredStringProperty(res, WeightsColumnName, FR.DistributeTotalAction_WeightsColumnName);
        // Key pairs are checked against both inputs only in MatchingColumns mode; in other modes
        // the collection is ignored even if it holds pairs.
        if ( GroupingMode == DistributeTotalGroupingMode.MatchingColumns )
        {
            MatchingColumns.ValidateProperties(res, FirstInput, SecondInput, FR.Common_MatchingColumns);
        }
    }
    #endregion

    /// <inheritdoc />
    public override string Description
    {
        get
        {
            if ( ArePropertiesValid )
            {
                // Example: the description text, the totals column name, the using-weights text, a
                // space and the weights column name; null while properties are invalid.
                return $"{FR.DistributeTotalAction_Description}{TotalsColumnName.ColumnName()}{FR.DistributeTotalAction_DescriptionUsingWeights} {WeightsColumnName.ColumnName()}";
            }
            return null;
        }
    }

    #region Inheritance

    /// <inheritdoc />
    public override void CollectColumnNames()
    {
        // The two fixed columns are always collected. In matching mode both sides of every pair
        // are added too: Name1 from the first input and Name2 from the weights table.
        CollectColumnNames(new string[2] { TotalsColumnName, WeightsColumnName });
        if ( GroupingMode == DistributeTotalGroupingMode.MatchingColumns )
        {
            CollectColumnNames(MatchingColumns.Select(n => n.Name1));
            CollectColumnNames(MatchingColumns.Select(n => n.Name2));
        }
    }
    #endregion

    #region Xml Serialization

    /// <inheritdoc />
    public override void ReadOverride(XElement data)
    {
        TotalsColumnName = data.GetXAttributeValue("TotalsColumnName", true);
        WeightsColumnName = data.GetXAttributeValue("WeightsColumnName", true);
        // A missing GroupingMode falls back to NoGrouping, and matching pairs are read only in
        // MatchingColumns mode, mirroring Save.
        GroupingMode = data.GetXAttributeEnumValue("GroupingMode", DistributeTotalGroupingMode.NoGrouping);
        if ( GroupingMode == DistributeTotalGroupingMode.MatchingColumns )
        {
            MatchingColumns.Read(data.Element(Constants.MATCHING_COLUMNS));
        }
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // Empty names are left out of the XML rather than written as empty attributes.
        res.AddStringAttributeIfNotEmpty("TotalsColumnName", TotalsColumnName);
        res.AddStringAttributeIfNotEmpty("WeightsColumnName", WeightsColumnName);
        res.Add(Util.XmlUtil.CreateAttribute("GroupingMode", GroupingMode));
        if ( GroupingMode == DistributeTotalGroupingMode.MatchingColumns )
        {
            res.Add(MatchingColumns.Save(Constants.MATCHING_COLUMNS));
        }
        return res;
    }

    #endregion

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        DistributeTotalAction res = Clone<DistributeTotalAction>();
        res.TotalsColumnName = TotalsColumnName;
        res.WeightsColumnName = WeightsColumnName;
        res.GroupingMode = GroupingMode;
        // MatchingColumns is cloned even when grouping is off, so the copy keeps any pairs set
        // earlier; the weights table reference is not assigned here.
        res.MatchingColumns = MatchingColumns.Clone();
        return res;
    }

    #region Documentation

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
    {
        // The text reads: description, totals column, the FR.Common_In word, the weights table
        // name, then the using-weights phrase with the weights column and the proportionally
        // phrase.
        step.Description.AddText( FR.DistributeTotalAction_Description +TotalsColumnName.ColumnName() + FR.Common_In);
        step.Description.AddTableName(SecondTableName);
        step.Description.AddText(FR.DistributeTotalAction_DescriptionUsingWeights+WeightsColumnName.ColumnName()+ FR.DistributeTotalAction_DescriptionProportionally);
        if (GroupingMode == DistributeTotalGroupingMode.MatchingColumns)
        {
            step.AddParagraph(FR.Common_ApplyingGroupingBy);
            Documentation.Table table = new Documentation.Table(2);
            // The header names the weights table in the second column, and each row lists Name1
            // and then Name2 of a pair.
            table.AddRow(FR.Common_EasyMorphField, FR.Common_EasyMorphTable + SecondTableName);
            foreach ( NamePair ns in MatchingColumns )
            {
                table.AddRow(ns.Name1.ColumnName(), ns.Name2.ColumnName());
            }
            step.Items.Add(table);
        }
    }
    #endregion
}
