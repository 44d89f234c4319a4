/*
 * Lists autosaved copies of unsaved work and asks the user to restore one, discard the stale
 * copies, or decide later. The items are passed to the embedded list control, the first item is
 * selected on load, and Continue is disabled under Restore until an entry is selected. Discard
 * deletes stale copies through AutoSaveManager before closing. No copy is restored here; the
 * choice and the selected entry are returned to the caller of ShowRestoreUnsavedCopyDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.AutoSave;

/// <summary>
/// Interaction logic for RestoreUnsavedCopyDialog.xaml
/// </summary>
internal partial class RestoreUnsavedCopyDialog
{
  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the <see cref="RestoreUnsavedCopyDialog"/> class.
  /// </summary>
  public RestoreUnsavedCopyDialog()
  {
    InitializeComponent();
  }

  #endregion

  #region Event Handling
  private void window_Loaded(object sender, RoutedEventArgs e)
  {
    ShowProperties();
  }

  protected override void OnInitialized(EventArgs e)
  {
    base.OnInitialized(e);
    // Makes the window user-resizable. Manual sizing stops content-based sizing from overriding
    // the size the user picks.
    ResizeMode = ResizeMode.CanResizeWithGrip;
    SizeToContent = SizeToContent.Manual;
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    // Escape closes the window without setting DialogResult, so ShowRestoreUnsavedCopyDialog
    // returns false.
    if (e.Key == Key.Escape)
    {
      Close();
      e.Handled = true;
    }
	  base.OnKeyDown(e);
  }
  #endregion

  #region Methods
  private void ShowProperties()
  {
    if (!CollectionUtil.IsListNullOrEmpty(Items))
    {
      // The list control's selection setter also checks the radio button for this entry.
      ctlItems.SelectedItem = Items[0];
    }
    SetAvailabilityOfControls();
  }

  private void btnContinue_Click(object sender, RoutedEventArgs e)
  {
    if (RestoreUnsavedCopyOption == RestoreChoice.Restore)
    {
      // A second guard in case Continue is reached with Restore chosen but no entry selected.
      if (SelectedItem == null)
      {
        MessageDialogs.ShowError(Properties.Resources.SERR_CANNOT_RESTORE_N_SELECTED_FILES, this);
        return;
      }
    }
    else if (RestoreUnsavedCopyOption == RestoreChoice.Discard)
    {
      // Passes this dialog along for the deletion call. Decide Later deletes nothing.
      AutoSaveManager.GetInstance().DeleteStaleCopies(this);
    }

    DialogResult = true;
  }

  private void rbRestore_Checked(object sender, RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private void rbDiscard_Checked(object sender, RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private void rbDecideLater_Checked(object sender, RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private void ctlItems_SelectionChanged(object? sender, EventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private RestoreChoice RestoreUnsavedCopyOption
  {
    get
    {
      if (rbRestore.IsChecked.GetValueOrDefault())
        return RestoreChoice.Restore;
      // The precedence matches the shadow copy dialog: Restore, then Discard, otherwise
      // DecideLater.
      return rbDiscard.IsChecked.GetValueOrDefault() 
               ? RestoreChoice.Discard 
               : RestoreChoice.DecideLater;
    }
  }

  private void SetAvailabilityOfControls()
  {
    // Also runs on every selection change, which is how deleting the selected entry disables
    // Continue again.
    if (RestoreUnsavedCopyOption == RestoreChoice.Restore)
      WpfUtil.EnableControls(SelectedItem != null, btnContinue);
    else
      WpfUtil.EnableControls(true, btnContinue);
  }
  #endregion

  #region Public Properties
  public CloneableObservableCollection Items
  {
    get => ctlItems.Items;
    private set => ctlItems.Items = value;
  }

  /// <summary>
  /// The null-conditional returns null if the list control has not been created yet.
  /// </summary>
  public FileVersionEntry? SelectedItem => ctlItems?.SelectedItem;
  #endregion

  #region Public Methods
  public static bool ShowRestoreUnsavedCopyDialog(CloneableObservableCollection items,
                                                  out RestoreChoice restoreUnsavedOption,
                                                  out FileVersionEntry? selectedItem,
                                                  Window? owner = null)
  {
    // These defaults are what the caller receives on cancel or Escape.
    restoreUnsavedOption = RestoreChoice.Restore;
    selectedItem         = null;
    var dlg = new RestoreUnsavedCopyDialog
              {
                Items = items,
                Owner = owner,
              };
    if (dlg.ShowDialog().GetValueOrDefault())
    {
      restoreUnsavedOption = dlg.RestoreUnsavedCopyOption;
      selectedItem         = dlg.SelectedItem;
      return true;
    }
    return false;
  }
  #endregion
}
