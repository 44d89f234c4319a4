/*
 * Offers three ways to handle an autosaved shadow copy of a project: restore it over the project,
 * discard it, or save it elsewhere. ShowRestoreShadowCopyDialog sets ProjectFile and
 * ShadowCopyFile before showing the dialog, and the Loaded handler uses them for the title and the
 * age warning. Continue carries out the chosen action. If that action fails or is cancelled, the
 * dialog stays open. Otherwise the shadow copy is deleted and the dialog closes with true, and the
 * caller receives the choice, the saved path and the open-after-saving flag through out
 * parameters.
 */
using System;
using System.IO;
using System.Windows;

using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace Morph.AutoSave;

/// <summary>
/// Interaction logic for RestoreShadowCopyDialog.xaml
/// </summary>
internal partial class RestoreShadowCopyDialog
{
  #region Fields
  /// <summary>
  /// {0} receives the shadow copy's write time and {1} the project's write time.
  /// </summary>
  private const string StrOlderVersion = "The autosaved version is older than the project.\r\n" +
                                         "Autosaved version was last modified on {0}\r\n" +
                                         "This project was last modified on {1}.";
  #endregion

  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the <see cref="RestoreShadowCopyDialog"/> class.
  /// </summary>
  public RestoreShadowCopyDialog()
  {
    InitializeComponent();
    lblWarning.AddCopyButton(null, false);
  }

  #endregion

  #region Instance Properties
  /// <summary>
  /// Must be set before Loaded fires, because ShowProperties and SaveShadowCopy dereference it
  /// without a null check.
  /// </summary>
  public FileInfo ProjectFile { get; private set; }

  public FileInfo ShadowCopyFile { get; private set; }

  /// <summary>
  /// Stays empty unless the Save option copied the file successfully.
  /// </summary>
  public string SavedCopyFilePath { get; private set; } = string.Empty;
  #endregion

  #region Instance Methods
  private void ShowProperties()
  {
    Title = Properties.Resources.STITLE_FILE_RECOVERED + ProjectFile.Name;
    // Uses a strict comparison, so equal timestamps hide the warning.
    if (ShadowCopyFile.LastWriteTime < ProjectFile.LastWriteTime)
    {
      lblWarning.Text = string.Format(StrOlderVersion, ShadowCopyFile.LastWriteTime, ProjectFile.LastWriteTime);
      WpfUtil.SetVisibility(true, lblWarning);
    }
    else
    {
      WpfUtil.SetVisibility(false, lblWarning);
    }
    SetAvailabilityOfControls();
  }

  private bool SaveShadowCopy()
  {
    var    fileName      = ProjectFile.Name;
    // Example: a copy written at 14:05 on 3 March 2024 gives "3-Mar-2024 14.05", which ends up in
    // the suggested file name.
    var    shadCopyLastModified = ShadowCopyFile.LastWriteTime.ToString("d-MMM-yyyy HH'.'mm");
    // For a project named Plant.mph, the suggestion becomes "Plant.mph (Autosaved version last
    // modified on 3-Mar-2024 14.05)".
    var    initialFileName      = fileName + " (Autosaved version last modified on " + shadCopyLastModified + ")";
    string fileToSave;
    fileToSave = FileDialogService.ShowSaveFile(Properties.Resources.SSAVE_FILE, Properties.Resources.CFG_ProjectFileExtension,
                                         Properties.Resources.SFILTER_PROJECT_FILE, initialFileName, true, this);
    // A cancelled save dialog yields an empty path. The method then returns false, and Continue
    // keeps the dialog open.
    if (!string.IsNullOrEmpty(fileToSave))
      try
      {
        // The overwrite flag replaces any existing file at the chosen path.
        File.Copy(ShadowCopyFile.FullName, fileToSave, true);
        SavedCopyFilePath = fileToSave;
        return true;
      }
      catch (Exception ex)
      {
        MessageDialogs.ShowError(Properties.Resources.SERR_COULD_NOT_SAVE_FILE + ex.Message, this);
        return false;
      }
    return false;
  }

  private bool RestoreShadowCopy()
  {
    try
    {
      // Overwrites the project file in place with the autosaved content.
      File.Copy(ShadowCopyFile.FullName, ProjectFile.FullName, true);
      return true;
    }
    catch (Exception ex)
    {
      MessageDialogs.ShowError(Properties.Resources.SERR_COULD_NOT_RECOVER_FILE + ex.Message, this);
      return false;
    }
  }
  #endregion

  #region Event Handling
  private void window_Loaded(object sender, RoutedEventArgs e)
  {
    ShowProperties();
  }

  private void btnContinue_Click(object sender, RoutedEventArgs e)
  {
    // The Discard option (DoNothing) skips both branches and goes straight to deleting the shadow
    // copy.
    if (RestoreShadowCopyOption == RestoreResult.Restore)
    {
      if (!RestoreShadowCopy())
        return;
    }
    else if (RestoreShadowCopyOption == RestoreResult.SaveAndOpen)
    {
      if (!SaveShadowCopy())
        return;
    }
    // Reached only after the chosen action succeeded. With Discard, the copy is deleted without
    // being kept anywhere.
    AutoSaveManager.DeleteShadowCopy(ShadowCopyFile.FullName);

    // Setting DialogResult closes the window and makes ShowDialog return true.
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

  private void rbSave_Checked(object sender, RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private RestoreResult RestoreShadowCopyOption
  {
    get
    {
      // Restore is checked first, then Discard. If neither is checked, the result falls through to
      // SaveAndOpen.
      if (rbRestore.IsChecked.GetValueOrDefault())
        return RestoreResult.Restore;
      return rbDiscard.IsChecked.GetValueOrDefault() ? RestoreResult.DoNothing : RestoreResult.SaveAndOpen;
    }
  }

  /// <summary>
  /// Read by the caller for every option, not only SaveAndOpen. It relies on the check box holding
  /// true or false rather than null.
  /// </summary>
  private bool OpenAfterSaving => chkOpenAfterSaving.IsChecked.Value;

  private void SetAvailabilityOfControls()
  {
    // chkOpenAfterSaving
    WpfUtil.EnableControls(RestoreShadowCopyOption == RestoreResult.SaveAndOpen, chkOpenAfterSaving);
  }
  #endregion

  #region Methods
  public static bool ShowRestoreShadowCopyDialog(FileInfo fiProject, FileInfo fiShadowCopy,
                                                 out RestoreResult restoreShadowCopyOption,
                                                 out string savedCopyFilePath, out bool openAfterSaving,
                                                 Window? owner = null)
  {
    // These defaults are what the caller receives when the dialog is cancelled, so the return
    // value must be checked first.
    restoreShadowCopyOption = RestoreResult.Restore;
    savedCopyFilePath       = string.Empty;
    openAfterSaving         = false;
    var dlg = new RestoreShadowCopyDialog
              {
                ProjectFile    = fiProject,
                ShadowCopyFile = fiShadowCopy,
                Owner          = owner,
              };
    // A null result, such as closing the window, counts as false.
    if (dlg.ShowDialog().GetValueOrDefault())
    {
      restoreShadowCopyOption = dlg.RestoreShadowCopyOption;
      savedCopyFilePath       = dlg.SavedCopyFilePath;
      openAfterSaving         = dlg.OpenAfterSaving;
      return true;
    }
    return false;
  }
  #endregion
}
