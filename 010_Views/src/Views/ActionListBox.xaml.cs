/*
 * Code-behind for a list box of actions that reacts to mouse and click events on each item's
 * buttons. Each button's Tag holds the ActionListItem, and its Mapping is handed to
 * ActionMappingHelper. Hovering an item shows its action button, and leaving hides it again. The
 * help button opens action help only when the mapping's ibo() text is not empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph;
using Morph.Capabilities;
using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class ActionListBox : ListBox
{
    public ActionListBox()
    {
        this.InitializeComponent();
    }

    private void OnHelpButtonClick(object sender, RoutedEventArgs e)
    {
        // The cast throws if the button's Tag is not an ActionListItem.
        ActionListItem item = (ActionListItem)((ImageButton)sender).Tag;

        if (!string.IsNullOrEmpty(item.Mapping.ibo()))
        {
            // ohb() runs before the help is opened.
            ActionMappingHelper.ohb();
            Global.OpenActionHelp(item.Mapping.ibo());
        }
        // Marked handled even when no help exists, so the click does not bubble further up the
        // tree.
        e.Handled = true;
    }

    private void OnActionButtonMouseEnter(object sender, MouseEventArgs e)
    {
        ImageButton button = (ImageButton)sender;
        ActionListItem item = (ActionListItem)button.Tag;

        // The nearest Grid ancestor of the button is passed with the button, so the helper gets
        // both the container and the control.
        Grid grid = WpfUtil.FindParentByType<Grid>(button);
        ActionMappingHelper.ogz(item.Mapping, grid, button, MappingMode.Automatic);
    }

    private void OnItemMouseEnter(object sender, MouseEventArgs e)
    {
        // Both named elements must exist in the item template; a missing ActionButton makes the
        // Tag read below throw.
        Grid nameGrid = WpfUtil.FindElementByName<Grid>((ListBoxItem)sender, "ActionName");
        ImageButton button = WpfUtil.FindElementByName<ImageButton>((ListBoxItem)sender, "ActionButton");

        ActionListItem item = (ActionListItem)button.Tag;
        // The button stays visible only until OnItemMouseLeave hides it.
        WpfUtil.SetVisibility(true, button);

        // oha() with the name grid runs only when hpo() returns its default value; any other value
        // calls ohb() instead.
        if (Global.Configuration.WorkflowEditorConfiguration.hpo() == default)
        {
            ActionMappingHelper.oha(item.Mapping, nameGrid, null, MappingMode.Automatic);
        }
        else
        {
            ActionMappingHelper.ohb();
        }
        e.Handled = true;
    }

    private void OnItemMouseLeave(object sender, MouseEventArgs e)
    {
        ImageButton button = WpfUtil.FindElementByName<ImageButton>((ListBoxItem)sender, "ActionButton");
        WpfUtil.SetVisibility(false, button);
        e.Handled = true;
    }
}
