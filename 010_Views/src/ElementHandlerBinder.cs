/*
 * Extends ControlGroup's event binding so that each ContextMenuHost among the group's controls
 * also sends its Clicked event to OnControlClicked, and detaches that handler on unbind.
 */
using Morph.CSContracts.Util;
using System.Windows;

internal sealed partial class ElementHandlerBinder : ControlGroup
{
	protected override void BindControlEvents()
	{
		base.BindControlEvents();
		// The loop is skipped when the control list is null or empty.
		if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
		{
			foreach (UIElement element in GetControls())
			{
				// Other element types keep only the base class bindings.
				if (element is Views.ContextMenuHost host)
				{
					host.Clicked += OnControlClicked;
				}
			}
		}
	}

	public override void UnbindControlEvents()
	{
		base.UnbindControlEvents();
		if (!CollectionUtil.IsListNullOrEmpty(GetControls()))
		{
			foreach (UIElement element in GetControls())
			{
				if (element is Views.ContextMenuHost host)
				{
					host.Clicked -= OnControlClicked;
				}
			}
		}
	}
}
