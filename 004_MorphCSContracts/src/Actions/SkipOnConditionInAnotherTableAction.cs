/*
 * Configures a skip step whose condition is checked against a table other than the one running.
 * The chosen table's output becomes the second input, and its name is kept for display and
 * persistence. The base class reaches both through the SecondTable and SecondTableName overrides.
 * When the condition holds, either the next action or the rest of the current table is skipped,
 * depending on Mode, which also picks the wording in Description and the generated documentation.
 */
using System;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Skip on condition in another table")]
[HelpTopic("skiponconditioninanothertable")]
[MiniHelp("Skip the next action or the rest of the actions in the current table if the condition is true for another table.")]
[ActionCategory("Workflow", "Internal")]
[ActionCapability(ActionCapability.IfThen)]
[ActionCapability(ActionCapability.ManageWorkflow)]
[ActionCapability(ActionCapability.Formula)]
public class SkipOnConditionInAnotherTableAction : SkipOnConditionAction
{
    /// <summary>
    /// Live reference to the other table; while set, its name takes precedence over the stored
    /// _otherTableName.
    /// </summary>
    private Table? _otherTable;
    /// <summary>
    /// Fallback name used while no Table object is attached, for example when only the name has
    /// been assigned.
    /// </summary>
    private string _otherTableName = string.Empty;

    public SkipOnConditionInAnotherTableAction() : base(2)
    {
    }

    public Table? OtherTable
    {
        get
        {
            return _otherTable;
        }

        // Assigning a table also wires its Output as SecondInput and records its name, so the name
        // survives if the reference is later cleared; assigning null clears SecondInput but keeps
        // the last recorded name.
        set
        {
            _otherTable = value;

            if (_otherTable is not null)
            {
                SecondInput = _otherTable.Output;
                OtherTableName = _otherTable.Name;
            }
            else
            {
                SecondInput = null;
            }
        }
    }

    public string OtherTableName
    {
        // The live table's name wins over the stored one, so a renamed table is reported under its
        // current name without anyone calling the setter.
        get
        {
            if (_otherTable is not null)
            {
                return _otherTable.Name;
            }

            return _otherTableName;
        }

        set
        {
            _otherTableName = value;
        }
    }

    /// <summary>
    /// Base-class hooks map onto OtherTable and OtherTableName, so generic code that edits the
    /// second table goes through the same setter logic.
    /// </summary>
    public override Table? SecondTable
    {
        get
        {
            return OtherTable;
        }

        set
        {
            OtherTable = value;
        }
    }

    public override string SecondTableName
    {
        get
        {
            return OtherTableName;
        }

        set
        {
            OtherTableName = value;
        }
    }

    public override string SecondTablePropertyName
    {
        get
        {
            return nameof(OtherTable);
        }
    }

    public override string SecondTablePropertyDisplayName
    {
        get
        {
            return "Table";
        }
    }

    /// <summary>
    /// Only the stored name changes, and only when the renamed table is the one this action
    /// references; renames of other tables are ignored.
    /// </summary>
    public override void HandleSecondTableRename(Table table, string newName)
    {
        if (table == SecondTable)
        {
            OtherTableName = newName;
        }
    }

    /// <summary>
    /// Only the condition is validated here; the table reference is not checked by this override.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        ExecutionCondition.ValidateProperties(res);
    }

    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                if (Mode == SkipOnConditionMode.SkipRest)
                {
                    return ExecutionCondition.GetDescription("Skip the table if");
                }
                else
                {
                    return ExecutionCondition.GetDescription("Skip the next action if");
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Mode and DatasetOption are value copies, while the condition is cloned so edits to the copy
    /// do not reach the original.
    /// </summary>
    public override ActionBase Clone()
    {
        var clone = base.Clone<SkipOnConditionInAnotherTableAction>();
        clone.Mode = Mode;
        clone.ExecutionCondition = ExecutionCondition.Clone();
        clone.DatasetOption = DatasetOption;

        return clone;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        // The skip wording chosen from Mode is handed, together with OtherTableName, to the
        // condition's own documentation writer, and the dataset option is described in a separate
        // paragraph.
        var skipMode = Mode == SkipOnConditionMode.SkipRest ? "will skip the processing of the table" : "will skip the next action";
        ExecutionCondition.GenerateDocumentation(step, skipMode, "if", "does not exist", OtherTableName);
        step.AddParagraph("The condition is evaluated with the " + EnumUtil.GetEnumDescription(DatasetOption).ToLower() + ".");
    }
}
