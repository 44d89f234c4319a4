using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Workflow.ActionCatalog;

/// <summary>
/// Shows a dialog to let the user select an <see cref="Morph.CSContracts.Table"/>.
/// </summary>
internal partial class AddActionDialog
{
    public string SelectedGroupName { get; set; } = string.Empty;

    #region Construction

    public AddActionDialog()
    {
        InitializeComponent();
    }

    #endregion

    #region --Public properties--

    /// <summary>
    /// Gets or sets the list with the items to select.
    /// </summary>
    /// <value>The items to select.</value>
    public TableCollection Items { get; set; }

    /// <summary>
    /// Gets or sets the selected table item.
    /// </summary>
    /// <value>The selected table item.</value>
    public Table SelectedItem { get; set; }
    /// <summary>
    /// Gets or sets the groups.
    /// </summary>
    /// <value>The groups.</value>
    public IList<Group> Groups { get; set; }
    #endregion
    #region --Overridden--

    protected override void OnInitialized(System.EventArgs e)
    {
        base.OnInitialized(e);
        // resize properties
        ResizeMode = ResizeMode.CanResizeWithGrip;
        // Manual sizing stops the window from resizing to the list, so a size set with the grip
        // holds.
        SizeToContent = SizeToContent.Manual;
    }
    #endregion

    #region --Event handlers--

    /// <summary>
    /// Items must be set before showing; Cast on a null Items throws here.
    /// </summary>
    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        // options
        lvwList.Initialize(Items.Cast<Table>().ToList(), Groups, SelectedItem, SelectedGroupName);
        SetAvailabilityOfControls();
    }

    private void lvwList_SelectionChanged(object sender, System.EventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private void lvwList_ItemDoubleClick(object sender, ObjectEventArgs<int> e)
    {
        Accept();
    }

    /// <summary>
    /// Handles the Click event of the btnCreate control.
    /// </summary>
    private void btnCreate_Click(object sender, RoutedEventArgs e)
    {
        // create table for option selection
        SelectedItem = null;
        // quit dialogue
        DialogResult = true;
    }

    /// <summary>
    /// Handles the Click event of the btnOK control.
    /// </summary>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
       Accept();
    }

    #endregion

    #region --Private--
    /// <summary>
    /// Sets availability of controls.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        // OK is enabled only while a table is selected.
        WpfUtil.EnableControls(lvwList.SelectedItem != null, btnOK);
    }
    /// <summary>
    /// Without a selection nothing happens and the dialog stays open.
    /// </summary>
    private void Accept()
    {
        var table = lvwList.SelectedItem;
        if (table != null)
            {
                SelectedItem = table;
                DialogResult = true;
            }
    }
    #endregion

    /// <summary>
    /// True with a null selectedItem means Create was pressed. False, from Cancel or closing,
    /// leaves selectedItem unchanged. The owner falls back to the main window.
    /// </summary>
    public static bool ShowDialog(
        TableCollection items, ref Table selectedItem,
        IList<Group> groups, string selectedGroupName, Window owner = null)
    {
        // create dialog
        var dialog = new AddActionDialog();
        // init dialog
        dialog.Items = items;
        // The passed table is preselected in the list.
        dialog.SelectedItem = selectedItem;
        dialog.Groups = groups;
        dialog.SelectedGroupName = selectedGroupName;
        dialog.Owner = owner ?? Global.MainWindow;

        // ShowDialog yields false, not null, once the window closes without a true DialogResult,
        // so Value does not throw.
        var retVal = dialog.ShowDialog().Value;
        if (retVal)
        {
            // new selection
            selectedItem = dialog.SelectedItem;
        }

        return retVal;
    }
}
