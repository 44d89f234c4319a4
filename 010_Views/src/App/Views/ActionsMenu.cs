/*
 * Builds a two-column drop-down menu of seven action entries and refreshes its state-dependent
 * parts each time it opens. The constructor creates the entries and fills four submenus once from
 * the ActionImageProvider lists. It also wires two click handlers that delegate to ActionsPanel.
 * The connector submenu and the paste entry's enabled state are recomputed in DropDown_Opened
 * instead, so they match the current window and clipboard whenever the menu is shown.
 */
namespace App.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.Util;

    internal sealed class ActionsMenu : MenuItemBase
    {
        private readonly ActionMenuItem _connectorsItem;
        private readonly ActionMenuItem _actionsItem;
        private readonly ActionMenuItem _extendedActionsItem;
        private readonly ActionMenuItem _commandItem;
        private readonly ActionMenuItem _extraActionsItem;
        private readonly ActionMenuItem _otherActionsItem;
        private readonly ActionMenuItem _pasteItem;

        public ActionsMenu()
        {
            // In design mode the constructor stops here, so the item fields stay null; the Opened
            // handler is not attached either, so DropDown_Opened never runs against them.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            Image = AppContext.GetImage("ActionsMenuIcon");
            Text = "ActionsMenuText";
            ItemsOrientation = Orientation.Vertical;
            ColumnCount = 2;
            SetRowCount(3);

            DropDown.Opened += DropDown_Opened;

            _connectorsItem = ControlFactory.CreateMenuItem("ActionsMenuItem1", ImageLoader.Load("ActionsMenuItem1Image"), null, null, null);
            _actionsItem = ControlFactory.CreateMenuItem("ActionsMenuItem2", ImageLoader.Load("ActionsMenuItem2Image"), null, null, null);
            _extendedActionsItem = ControlFactory.CreateMenuItem("ActionsMenuItem3", ImageLoader.Load("ActionsMenuItem3Image"), null, null, null);
            _commandItem = ControlFactory.CreateMenuItem(
                "ActionsMenuItem4",
                ImageLoader.Load("ActionsMenuItem4Image"),
                null,
                null,
                (sender, e) => ActionsPanel.RunCommand());
            _extraActionsItem = ControlFactory.CreateMenuItem("ActionsMenuItem5", ImageLoader.Load("ActionsMenuItem5Image"), null, null, null);
            _otherActionsItem = ControlFactory.CreateMenuItem("ActionsMenuItem6", ImageLoader.Load("ActionsMenuItem6Image"), null, null, null);
            _pasteItem = ControlFactory.CreateMenuItem("ActionsMenuItem7", ImageLoader.Load("ActionsMenuItem7Image"), null, null, PasteItem_Click);

            DropDown.Items.Add(_connectorsItem);
            DropDown.Items.Add(_actionsItem);
            DropDown.Items.Add(_extendedActionsItem);
            DropDown.Items.Add(_commandItem);
            DropDown.Items.Add(_extraActionsItem);
            DropDown.Items.Add(_otherActionsItem);
            DropDown.Items.Add(_pasteItem);

            // The actions and extended-actions submenus get the same main-actions list; only the
            // final boolean passed to FillActionMenu (false here, true below) tells them apart.
            ActionsPanel.FillActionMenu(_actionsItem.Items, ActionImageProvider.GetMainActions(), false);
            ActionsPanel.FillActionMenu(_extendedActionsItem.Items, ActionImageProvider.GetMainActions(), true);
            ActionsPanel.FillActionMenu(_extraActionsItem.Items, ActionImageProvider.GetExtraActions(), false);
            ActionsPanel.FillActionMenu(_otherActionsItem.Items, ActionImageProvider.GetOtherActions(), false);
        }

        private void PasteItem_Click(object sender, RoutedEventArgs e)
        {
            ActionsPanel.PasteFromClipboard();
        }

        private void DropDown_Opened(object sender, RoutedEventArgs e)
        {
            // The connector submenu is refilled on every open rather than once in the constructor,
            // using the window that currently hosts this menu.
            ActionsPanel.FillConnectorMenu(_connectorsItem.Items, Window.GetWindow(this));
            // The paste entry is enabled only if the main view reports text on the clipboard at
            // the moment of opening; its click handler does not check again.
            _pasteItem.IsEnabled = AppContext.GetMainView().ClipboardHasText();
        }
    }
}
