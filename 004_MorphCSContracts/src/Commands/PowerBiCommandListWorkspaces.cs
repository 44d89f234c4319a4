/*
 * Describes a Power BI command that lists workspaces and has no settings. It relies on the base
 * class's empty hooks and on a base Save that returns null.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.ListWorkspaces)]
[HelpTopic("powerbicommand-listworkspaces")]
public class PowerBiCommandListWorkspaces : PowerBiCommandBase
{
    public PowerBiCommandListWorkspaces(PowerBiCommandAction action)
        : base(action)
    {

    }

    public override string GetDescription()
    {
        return $@"List Power BI workspaces.";
    }

    /// <summary>
    /// With no state to copy, a clone is just a new instance bound to the given action.
    /// </summary>
    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        return new PowerBiCommandListWorkspaces(action);
    }

    public override void GenerateDocumentation(Step step)
    {
        step.Description.AddText($@"List Power BI workspaces.");
    }
}
