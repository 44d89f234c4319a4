/*
 * Shows a list of action items and drives a shared side-bar flyout from hover and help-button
 * events on each item. Entering an item reveals its help button and, depending on the configured
 * hover tooltip mode, shows or hides the flyout for the item's mapping. Leaving the item hides the
 * button again. Hovering the help button shows the flyout after a delay, and clicking the button
 * hides the flyout and opens help for the item's category.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Capabilities;
using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class ActionListBox : ListBox
{
	public ActionListBox()
	{
		InitializeComponent();
	}

	private void OnHelpButtonClick(object sender, RoutedEventArgs e)
	{
		// Each help button's Tag holds its ActionListItem, and the cast relies on that.
		ActionListItem actionListItem = (ActionListItem)((ImageButton)sender).Tag;
		if (!string.IsNullOrEmpty(actionListItem.Mapping.GetCategory()))
		{
			ExpandSideBarFlyout.Hide();
			Morph.Global.OpenActionHelp(actionListItem.Mapping.GetCategory());
		}
		// Marked handled even when the category is empty, so the click does not bubble on to the
		// list box.
		e.Handled = true;
	}

	private void OnHelpButtonMouseEnter(object sender, MouseEventArgs e)
	{
		ImageButton imageButton = (ImageButton)sender;
		ActionListItem actionListItem = (ActionListItem)imageButton.Tag;
		Grid grid = WpfUtil.FindParentByType<Grid>(imageButton);
		ExpandSideBarFlyout.ShowDelayedAsync(actionListItem.Mapping, grid, imageButton, ArrowPlacement.Right);
	}

	private void OnItemMouseEnter(object sender, MouseEventArgs e)
	{
		Grid body = WpfUtil.FindElementByName<Grid>((ListBoxItem)sender, "body");
		ImageButton helpButton = WpfUtil.FindElementByName<ImageButton>((ListBoxItem)sender, "helpButton");
		ActionListItem actionListItem = (ActionListItem)helpButton.Tag;
		WpfUtil.SetVisibility(true, new UIElement[1] { helpButton });
		// In mode 0 the flyout opens at once, anchored to the item body. Any other mode hides it,
		// so only the help button's delayed hover shows it.
		if (Morph.Global.Configuration.WorkflowEditorConfiguration.GetHoverTooltipMode() == 0)
		{
			ExpandSideBarFlyout.Show(actionListItem.Mapping, body, null, ArrowPlacement.Right);
		}
		else
		{
			ExpandSideBarFlyout.Hide();
		}
		e.Handled = true;
	}

	private void OnItemMouseLeave(object sender, MouseEventArgs e)
	{
		ImageButton helpButton = WpfUtil.FindElementByName<ImageButton>((ListBoxItem)sender, "helpButton");
		WpfUtil.SetVisibility(false, new UIElement[1] { helpButton });
		e.Handled = true;
	}
}
