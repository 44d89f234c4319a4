/*
 * Builds a navigation command with one boolean item created from !value and value. Its description
 * picks one of two texts by the item's updated value, then appends the target action's display
 * name and location.
 */
using System;
using Morph.CSContracts.Actions;

internal sealed class NegatedActionDescriptor : NavigationCommand
{
	public NegatedActionDescriptor(ActionBase action, bool value)
		: base(action)
	{
		var items = new NamedItemCollection(action);
		items.AddItem(ResourceStrings.ResolveString(548612678), !value, value);
		this.AssignItems(items);
	}

	public override string Description =>
		(Convert.ToBoolean(this.Items[0].GetUpdatedValue())
			? ResourceStrings.ResolveString(548612810)
			: ResourceStrings.ResolveString(548612824))
		+ ResourceStrings.ResolveString(548435989)
		+ ((ActionBase)this.GetTarget()).DisplayNameAndLocation;
}
