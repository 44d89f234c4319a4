/*
 * A tabbed editor panel that remembers the last selected tab through a static field, so a new
 * panel reopens it. It fills its parameters and page-setup controls from the panel's data. Apply,
 * revert and the leave-confirmation act on pending parameter edits only while the general tab is
 * selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Parameters;

namespace Editors
{
  /// <summary>
  /// TabTemplate.xaml 的交互逻辑
  /// </summary>
  internal sealed partial class TabTemplate : EditorPanel
  {
    /// <summary>
    /// Static, so all instances share one value.
    /// </summary>
    private static int _previousSelected;

    public TabTemplate()
    {
      this.InitializeComponent();
      //记录之前的选择
      pageTabs.SelectedIndex = GetSavedTabIndex();
    }

    public static int GetSavedTabIndex()
    {
      return _previousSelected;
    }

    public static void SaveTabIndex(int value)
    {
      _previousSelected = value;
    }

    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      SaveTabIndex(pageTabs.SelectedIndex);
    }

    public override void Refresh()
    {
      this.parametersControl.Refresh(this.GetData().Module);
      this.pageSetupPanel.SetParameters(this.GetData());
      this.pageSetupPanel.SetPageSetup(this.GetData().Module.Report.PageSetup);
    }

    public bool IsGeneralTabSelected()
    {
      return this.pageTabs.SelectedItem == this.generalTab;
    }

    public override bool HasLineAtBottom
    {
      get
      {
        return true;
      }
    }

    public override bool? AllowSelectionChange(bool forward)
    {
      // A null result means there are no pending edits to confirm.
      if (IsGeneralTabSelected() && this.parametersControl.HasPropertyChanges)
      {
        return ApplyRevertDialog.ConfirmChanges(this, forward);
      }
      return null;
    }

    public override bool Apply()
    {
      // Off the general tab there is nothing to apply, so this reports success.
      return !IsGeneralTabSelected() || this.parametersControl.Apply();
    }

    public override void Revert(bool all = true)
    {
      if (IsGeneralTabSelected())
      {
        this.parametersControl.Revert(all);
      }
    }

    private void PageSetupTabPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var allowSelectionChange = AllowSelectionChange(false);
      // With null the tab switches and the click proceeds normally. With true the tab switches and
      // the click is consumed. With false the click is swallowed and the current tab stays.
      if (allowSelectionChange == null || allowSelectionChange == true)
      {
        this.pageTabs.SelectedItem = (TabItem)sender;
      }
      if (allowSelectionChange != null)
      {
        e.Handled = true;
      }
    }
  }
}
