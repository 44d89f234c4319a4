using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace Views;
internal sealed class FacetMenuHost : ImageToggleButton
{
	private ContextMenu _menu;
	public FacetMenuHost()
	{
		// Assigning through the property hooks Closed on the first menu; setting a new menu later
		// moves the hook from the old menu to the new one.
		Menu = new ContextMenu();
	}
	private void OnMenuClosed(object sender, EventArgs e)
	{
		ResetCheckedIfNotHovered();
	}
	public override void HandleChecked()
	{
		// The menu opens only when it is not already open, and any CancelRequested handler can
		// stop it.
		if (_menu != null && !_menu.IsOpen)
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs();
			OnCancelRequested(cancelEventArgs);
			if (!cancelEventArgs.Cancel)
			{
				_menu.PlacementTarget = this;
				_menu.Placement = PlacementMode.Bottom;
				_menu.IsOpen = true;
			}
		}
	}
	public override void HandleUnchecked()
	{
		if (_menu != null && _menu.IsOpen)
		{
			_menu.IsOpen = false;
		}
	}
	public ContextMenu Menu
	{
		get
		{
			return _menu;
		}
		set
		{
			// A replaced menu loses the Closed handler, and a null value clears the menu.
			if (_menu != null) _menu.Closed -= OnMenuClosed;
			_menu = value;
			if (_menu != null) _menu.Closed += OnMenuClosed;
		}
	}
}
