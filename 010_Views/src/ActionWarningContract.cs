/*
 * Records an action's warning-mode change as a navigation command. The constructor stores one
 * named item holding the old and new mode, and Description prefixes a resolved resource text to
 * the target action's display name and location.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;

/// <summary>
/// Command describing a change of the warning mode of an action.
/// </summary>
internal sealed class ActionWarningContract : NavigationCommand
{
    public ActionWarningContract(ActionBase action, WarningMode oldMode, WarningMode newMode)
        : base(action)
    {
        NamedItemCollection items = new NamedItemCollection(action);
        items.AddItem(ResourceStrings.ResolveString(548436029), oldMode, newMode);
        AssignItems(items);
    }

    public override string Description
    {
        get
        {
            return ResourceStrings.ResolveString(548436011) + ((ActionBase)GetTarget()).DisplayNameAndLocation;
        }
    }
}
