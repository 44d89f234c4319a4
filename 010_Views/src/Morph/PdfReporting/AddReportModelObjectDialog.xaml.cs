/*
 * Modal dialog for picking one model object from a grouped, searchable ModelObjectList. The static
 * ShowDialog sets the items, groups and preselected item, and the Loaded handler passes them to
 * the list. OK stays disabled until an item is selected, and OK or a double-click accepts. The
 * chosen item is written back through the ref parameter only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AnalysisPanel;
using Morph.Controls;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.PdfReporting
{
  /// <summary>
  /// Interaction logic for AddReportModelObjectDialog.xaml
  /// </summary>
  internal partial class AddReportModelObjectDialog: DialogBase
  {
    public AddReportModelObjectDialog()
    {
      InitializeComponent();
    }

    public List<ModelObject> Items { get; set; }
    public ModelObject SelectedItem { get; set; }
    public IList<Group> Groups { get; set; }


    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      ResizeMode = ResizeMode.CanResizeWithGrip;
      SizeToContent = SizeToContent.Manual;
    }


    private void window_Loaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);

      // Done on Loaded rather than in the constructor because ShowDialog's object initializer sets
      // these properties after construction; no group name is passed, so the list opens on its
      // first filter entry.
      lvwList.Initialize(Items, Groups, SelectedItem);
      SetAvailabilityOfControls();
    }


    private void lvwList_SelectionChanged(object sender, EventArgs e)
    {
      SetAvailabilityOfControls();
    }


    private void lvwList_ItemDoubleClick(object sender, ObjectEventArgs<int> e)
    {
      Accept();
    }


    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      Accept();
    }


    private void SetAvailabilityOfControls()
    {
      btnOK.IsEnabled = lvwList.SelectedItem != null;
    }


    private void Accept()
    {
      // A double-click also reaches Accept without going through the OK button's enabled state, so
      // the selection is checked again here.
      if (lvwList.SelectedItem != null)
      {
        this.SelectedItem = lvwList.SelectedItem;
        DialogResult = true;
      }
    }
    

    public static bool ShowDialog(List<ModelObject> items, ref ModelObject selectedItem, IList<Group> groups, Window owner = null)
    {
      var dlg = new AddReportModelObjectDialog() { Items = items, SelectedItem = selectedItem, Groups = groups, Owner = owner ?? Global.MainWindow };

      var result = dlg.ShowDialog().Value;

      // On cancel the caller's selectedItem is left unchanged.
      if (result)
      {
        selectedItem = dlg.SelectedItem;
      }

      return result;
    }
  }
}
