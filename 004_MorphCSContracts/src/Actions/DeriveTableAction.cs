/*
 * Describes a step that takes another table of the module as its input, either always or only when
 * an execution condition holds. The source is kept two ways: as a Table reference that feeds
 * FirstInput, and as the SourceTableName string. That string is saved, read back and later
 * resolved to a table by ReadReferences once the module is known. Renames reach the stored name
 * through HandleSourceTableRename. The condition is validated, collected, saved and read only
 * while IsConditional is set, and IsConditionFailed selects the image suffix.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Emit.ActionEmitters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Represents action "Derive table"
/// </summary>
[DisplayName("Derive table")]
[HelpTopic("derive")]
[MiniHelp("Derive a new table from an existing table unconditionally or conditionally.")]
[ActionCapability(ActionCapability.DeriveTable)]
public class DeriveTableAction : ActionBase, IActionWithExecutionCondition
{
    /// <summary>
    /// Backing field for SourceTable; assigning through the property also updates FirstInput and,
    /// for a non-null table, SourceTableName.
    /// </summary>
    private Table sourceTable;

    #region Constructors

    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DeriveTableAction() : base(1,1)
    {
        // Every new instance starts with IsEdited set, including those made through the table
        // constructor, which chains to this one.
        IsEdited = true;
    }

    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DeriveTableAction(Table sourceTable) : this()
    {
        // Goes through the property setter, so FirstInput and SourceTableName are filled from the
        // given table.
        SourceTable = sourceTable;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the name of the source table
    /// </summary>
    public string SourceTableName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a whether to copy input according to a condition
    /// </summary>
    public bool IsConditional { get; set; }

    /// <summary>
    /// Gets or sets the condition
    /// </summary>
    public ExecutionCondition ExecutionCondition { get; set; } = new ExecutionCondition(ExecutionConditionType.TableNotEmpty);

    /// <summary>
    /// Gets or sets a whether the condition is failed
    /// </summary>
    public bool IsConditionFailed { get; set; }

    /// <summary>
    /// Gets or sets the first table
    /// </summary>
    public Table SourceTable
    {
        get { return sourceTable;}
        set
        {
            sourceTable = value;
            // A null table clears FirstInput but keeps the last SourceTableName, so the name can
            // still be saved and later resolved by ReadReferences.
            if ( sourceTable != null )
            {
                FirstInput = sourceTable.Output;
                SourceTableName = sourceTable.Name;
            }
            else
            {
                    FirstInput = null;
            }
        }
    }

    /// <inheritdoc />
    public override string SecondTablePropertyDisplayName => FR.Common_FromTable;

    #endregion

    #region Dependency handling

    public void HandleSourceTableRename(Table table, string newName)
    {
        // The match is by reference, so only the table currently attached is followed; another
        // table with the same name is ignored.
        if ( ReferenceEquals(table, SourceTable) )
        {
            SourceTableName = newName;
        }
    }
    #endregion

    #region Validation

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // An unconditional derive has nothing to validate, so a condition kept from an earlier
        // edit is not checked.
        if ( IsConditional )
        {
            ExecutionCondition.ValidateProperties(res);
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
                // Example: the description text plus the source name formatted as a table name.
                // When the step is conditional, the condition's description follows, built with
                // FR.Common_Else and an empty second argument.
                string str = $"{FR.DeriveTableAction_Description}{SourceTableName.TableName()}";
                if ( IsConditional )
                {
                    str += ExecutionCondition.GetDescription(FR.Common_Else, string.Empty);
                }
                return str;
            }
            return null;
        }
    }

    /// <inheritdoc />
    public override string ImageNameSuffix
    {
        get
        {
            // The special suffixes apply only to a conditional step with a valid output. A failed
            // condition gives SUFFIX_SKIPPED_IF_IF_CLAUSE and a passed one gives
            // SUFFIX_SKIPPED_IF_IF_CLAUSE_INVERTED; every other case uses the base suffix.
            if ( IsOutputValid && IsConditional )
            {
                if ( IsConditionFailed )
                {
                    return Constants.SUFFIX_SKIPPED_IF_IF_CLAUSE;
                }
                return Constants.SUFFIX_SKIPPED_IF_IF_CLAUSE_INVERTED;
            }
            return base.ImageNameSuffix;
        }
    }

    #region Inheritance

    /// <inheritdoc />
    public override void CollectParameterNames()
    {
        if ( IsConditional )
        {
            ExecutionCondition.CollectParameterNames(RefParameterNames);
        }
    }

    /// <inheritdoc />
    public override void CollectColumnNames()
    {
        if ( IsConditional )
        {
            ExecutionCondition.CollectColumnNames(RefColumnNames);
        }
    }
    #endregion

    #region References

    public override void ReadReferences()
    {
        // Without a module there is nothing to search, so SourceTable stays as it was and only the
        // stored name is kept.
        if (Module is not null)
        {
            SourceTable = Module.FindTableByName(SourceTableName);
        }
    }
    #endregion

    #region Xml Serialization

    /// <inheritdoc />
    public override void ReadOverride(XElement data)
    {
        SourceTableName = data.GetXAttributeValue(Constants.DERIVE_TABLE_ATTR, true);
        IsConditional = data.GetXAttributeBoolValue(Constants.IS_CONDITIONAL, false);
        // The condition element is read only when the flag is set; otherwise ExecutionCondition
        // keeps its current value, which is TableNotEmpty on a new instance.
        if ( IsConditional )
        {
            ExecutionCondition.Read(data.Element(Constants.CONDITION));
        }
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // The source name and the conditional flag are always written. The stored name is used
        // when no source table is attached.
        res.Add(Util.XmlUtil.CreateAttribute(Constants.DERIVE_TABLE_ATTR, SourceTable?.Name ?? SourceTableName),
                Util.XmlUtil.CreateAttribute(Constants.IS_CONDITIONAL, IsConditional));
        // Written only when conditional, which pairs with ReadOverride reading it only when the
        // flag is true.
        if ( IsConditional )
        {
            res.Add(ExecutionCondition.Save(Constants.CONDITION));
        }
        return res;
    }

    #endregion

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        // The copy gets the source name, the flag and its own ExecutionCondition instance;
        // SourceTable is not assigned here.
        DeriveTableAction res = Clone<DeriveTableAction>();
        res.SourceTableName = SourceTableName;
        res.IsConditional = IsConditional;
        res.ExecutionCondition = ExecutionCondition.Clone();
        return res;
    }

    #region Documentation

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        if ( IsConditional )
        {
            step.Description.AddText(FR.DeriveTableAction_Description);
            step.Description.AddTableName(SourceTableName);
            string str = FR.Common_ifNot;
            string empty = string.Empty;
            // The two emptiness types each get a single phrase followed by the if-not text. The
            // two row-condition types name all or any of the rows, then choose a false phrase by
            // ExecuteIfTableIsEmpty. Any other type adds an empty string.
            switch ( ExecutionCondition.ConditionType )
            {
                case ExecutionConditionType.TableEmpty:
                    empty = empty + FR.DeriveTableAction_ConditionTableEmpty + str;
                    break;
                case ExecutionConditionType.TableNotEmpty:
                    empty = empty + FR.DeriveTableAction_ConditionTableNotEmpty + str;
                    break;
                case ExecutionConditionType.ConditionAllRows:
                case ExecutionConditionType.ConditionAnyRow:
                    empty = empty + FR.DeriveTableAction_ConditionAnyAllRows + ((ExecutionCondition.ConditionType == ExecutionConditionType.ConditionAllRows) ? FR.Common_All : FR.Common_Any) + FR.Common_OfTheRows + str + FR.DeriveTableAction_ConditionIsTrue;
                    empty += (!ExecutionCondition.ExecuteIfTableIsEmpty) ? FR.DeriveTableAction_ConditionIsFalseNotEmpty : FR.DeriveTableAction_ConditionIsFalse;
                    break;
            }
            step.Description.AddText(empty);
            // The condition expression is added as its own paragraph only when one is present.
            if ( ExecutionCondition.HasCondition )
            {
                step.Items.Add(new Paragraph(new ExpressionText(ExecutionCondition.Condition, false)));
            }
        }
        else
        {
            // In the unconditional case the text is the source table name followed by the
            // and-create words.
            step.Description.AddText(FR.DeriveTableAction_Description);
            step.Description.AddTableName(SourceTableName);
            step.Description.AddText($" {FR.Common_And} {FR.Common_create}");
        }
    }
    #endregion
}
