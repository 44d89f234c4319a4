/*
 * Builds a vertical image toggle button whose context menu offers recent files, several action
 * submenus, reset and run. The constructor creates seven items, adds them in a fixed order and
 * fills the four action submenus once from ActionIcons. The recent-files list and the run item's
 * enabled state are refreshed each time the menu opens, because they depend on state that changes
 * after construction. Reset and run are the only items with click handlers, and both delegate to
 * MainMenuPage.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
  internal sealed class ExplorerMenu : ImageToggleButton
  {
    private IconMenuItem _recentFilesItem;
    private IconMenuItem _dataActionsItem;
    private IconMenuItem _dataActionsAltItem;
    private IconMenuItem _resetItem;
    private IconMenuItem _fileActionsItem;
    private IconMenuItem _otherActionsItem;
    private IconMenuItem _runItem;

    public ExplorerMenu()
    {
      Image = AppServices.GetImage(StringTable.Lookup(1419664616));
      Label = StringTable.Lookup(1419664514);
      SetOrientation(Orientation.Vertical);
      ItemSpacing = 4;
      SetImageOffset(2);
      SetIconOffset(3);
      // The handler is attached before the items exist; the fields are assigned before the
      // constructor returns, so they are set by the time the menu can open.
      GetContextMenu().Opened += (sender, e) =>
      {
        MainMenuPage.PopulateRecentFiles(_recentFilesItem.Items);
        // The run item's state is rechecked on every open, so it follows the session's current
        // ability to run the workflow.
        _runItem.IsEnabled = AppServices.GetSession().CanRunWorkflow();
      };

      _recentFilesItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664531), AppServices.GetImage(StringTable.Lookup(1419664550)), null, null, null);
      _dataActionsItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664568), AppServices.GetImage(StringTable.Lookup(1419664718)), null, null, null);
      _dataActionsAltItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664741), AppServices.GetImage(StringTable.Lookup(1419664641)), null, null, null);
      _resetItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664675), AppServices.GetImage(StringTable.Lookup(1419664697)), null, null, ResetItem_Click);
      _fileActionsItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664857), AppServices.GetImage(StringTable.Lookup(1419664894)), null, null, null);
      _otherActionsItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664793), AppServices.GetImage(StringTable.Lookup(1419664813)), null, null, null);
      _runItem = ControlFactory.CreateMenuItem(StringTable.Lookup(1419664966), AppServices.GetImage(StringTable.Lookup(1419664995)), null, null, RunItem_Click);

      // The order of these Add calls is the order in which the items appear in the menu.
      GetContextMenu().Items.Add(_recentFilesItem);
      GetContextMenu().Items.Add(_dataActionsItem);
      GetContextMenu().Items.Add(_dataActionsAltItem);
      GetContextMenu().Items.Add(_resetItem);
      GetContextMenu().Items.Add(_fileActionsItem);
      GetContextMenu().Items.Add(_otherActionsItem);
      GetContextMenu().Items.Add(_runItem);

      // Each action submenu is filled only once, here, so action lists that change later are not
      // picked up.
      MainMenuPage.PopulateMenu(_dataActionsItem.Items, ActionIcons.GetDataActions(), false);
      // Both data submenus get the same data actions; the final true flag is the only difference
      // between them.
      MainMenuPage.PopulateMenu(_dataActionsAltItem.Items, ActionIcons.GetDataActions(), true);
      MainMenuPage.PopulateMenu(_fileActionsItem.Items, ActionIcons.GetFileActions(), false);
      MainMenuPage.PopulateMenu(_otherActionsItem.Items, ActionIcons.GetOtherActions(), false);
    }

    private void ResetItem_Click(object sender, RoutedEventArgs e)
    {
      MainMenuPage.ResetWorkspace();
    }

    private void RunItem_Click(object sender, RoutedEventArgs e)
    {
      MainMenuPage.RunWorkflow();
    }
  }
}
