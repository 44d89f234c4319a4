/*
 * Shows one row per FileVersionEntry, each with a radio button, a discard button and a save button
 * whose Tag holds that entry. Checking a radio button stores the entry as SelectedItem and raises
 * SelectionChanged for the host dialog. Discarding or saving deletes the autosaved copy through
 * AutoSaveManager and removes the entry from Items, clearing the selection if it pointed to that
 * entry. Setting SelectedItem from outside checks the matching radio button, so selection set in
 * code and the UI stay in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace Morph.AutoSave;

/// <summary>
/// Interaction logic for UnsavedCopiesControl.xaml
/// </summary>
internal partial class UnsavedCopiesControl
{
  #region Fields
  private FileVersionEntry? _selectedItem;
  #endregion

  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the <see cref="UnsavedCopiesControl"/> class.
  /// </summary>
  public UnsavedCopiesControl()
  {
    InitializeComponent();
  }

  #endregion

  #region Event Handling
  private void rbItem_Checked(object sender, RoutedEventArgs e)
  {
    // The sender's Tag must hold a FileVersionEntry; otherwise the cast throws.
    var rb = (RadioButton) sender;
    var item = (FileVersionEntry) rb.Tag;
    SelectedItem = item;
    OnSelectionChanged(EventArgs.Empty);
  }

  private void btnDiscard_Click(object sender, RoutedEventArgs e)
  {
    if (MessageDialogs.ConfirmYesNo(Properties.Resources.SQDISCARD_UNSAVED_COPY, this))
    {
      var btn = (ImageButton) sender;
      var item = (FileVersionEntry) btn.Tag;
      // The entry is removed from the list only when the deletion reports success.
      if (AutoSaveManager.TryDeleteCopy(item, Window.GetWindow(this)))
      {
        Items.Remove(item);
        if (item == SelectedItem)
          SelectedItem = null;
        OnSelectionChanged(EventArgs.Empty);
      }
    }
  }
  
  private void btnSave_Click(object sender, RoutedEventArgs e)
  {
    var btn = (ImageButton)sender;
    var item = (FileVersionEntry)btn.Tag;
    var fileName = FileDialogService.ShowSaveFile(Properties.Resources.SSAVE_FILE, Properties.Resources.CFG_ProjectFileExtension,
                                  Properties.Resources.SFILTER_PROJECT_FILE, item.GetFileName(), true, Window.GetWindow(this));
    if (!string.IsNullOrEmpty(fileName))
    {
      try
      {
        // Called without the overwrite flag, so an existing target file throws. That lands in the
        // error message and leaves the entry in place.
        System.IO.File.Copy(item.GetFullPath(), fileName);
        // The saved path is added to the recent projects only after the copy succeeded.
        Global.RecentProjectsManager.Add(fileName);
      }
      catch (Exception ex)
      {
        MessageDialogs.ShowError(Properties.Resources.SERR_COULD_NOT_SAVE_FILE + ex.Message, this);
        return;
      }
      // The saved file is kept even if deleting the autosaved copy fails; the entry then stays
      // listed.
      if (AutoSaveManager.TryDeleteCopy(item, Window.GetWindow(this)))
      {
        Items.Remove(item);
        // The selection is cleared when it referred to the removed entry.
        if (item == SelectedItem)
          SelectedItem = null;
        OnSelectionChanged(EventArgs.Empty);
      }
    }
  }
  #endregion

  #region Methods
  private RadioButton? FindItemRadioButton(FileVersionEntry item)
  {
    if (item != null)
      return WpfUtil.FindItemControl<RadioButton>(ctlItems, item, "rbItem", false);
    return null;
  }
  #endregion

  #region Public Properties
  public CloneableObservableCollection Items
  {
    get => (CloneableObservableCollection)ctlItems.ItemsSource;
    set
    {
      // Resetting to null first forces the list to rebind, even when the same collection instance
      // is assigned again.
      ctlItems.ItemsSource = null;
      ctlItems.ItemsSource = value;
    }
  }

  public FileVersionEntry? SelectedItem
  {
    get => _selectedItem;
    set
    {
      _selectedItem = value;
      // Assigning null does not uncheck any radio button; it only clears the stored value.
      if (_selectedItem != null)
      {
        var rb = FindItemRadioButton(_selectedItem);
        if (rb != null)
          rb.IsChecked = true;
      }
    }
  }
  public event EventHandler? SelectionChanged;

  protected virtual void OnSelectionChanged(EventArgs e)
  {
    SelectionChanged?.Invoke(this, e);
  }
  #endregion
}
