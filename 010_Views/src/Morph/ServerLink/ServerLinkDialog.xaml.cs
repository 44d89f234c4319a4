using Morph.CSContracts.ServerLink;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Morph.ServerLink
{
  /// <summary>
  /// Interaction logic for ServerLinkDialog.xaml
  /// </summary>
  internal partial class ServerLinkDialog
  {
    #region Fields

    private ServerLinkCollection _serverLinks;

    #endregion

    #region Public methods

    public ServerLinkDialog()
    {
      InitializeComponent();
    }

    #endregion

    #region Overridden methods

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      SizeToContent = SizeToContent.Manual;
      ResizeMode = ResizeMode.CanResizeWithGrip;
    }

    protected override void OnClosed(EventArgs e)
    {
      // Stops any space loading still running in the control once the window is gone.
      ctlServerLink.Cancel();
      base.OnClosed(e);
    }

    #endregion

    #region Event handlers

    void window_Loaded(object sender, RoutedEventArgs e)
    {
      // Edits go to a clone, so Cancel leaves the stored links untouched; they are written back
      // only in btnOK_Click.
      _serverLinks = ServerLinkManager.GetServerLinks().Clone();
      // With no selected link the editor starts on a blank link rather than null.
      ctlServerLink.ServerLink = _serverLinks.SelectedServerLink ?? new CSContracts.ServerLink.ServerLink();
      btnOpen.SetServerLinks(_serverLinks);
      btnOpen.SetSelectedServerLink(_serverLinks.SelectedServerLink);
      SetAvailabilityOfControls();
    }

    void btnNew_Click(object sender, RoutedEventArgs e)
    {
      if (!PromptSaveChanges()) return;

      ctlServerLink.ServerLink = new CSContracts.ServerLink.ServerLink();
      SetAvailabilityOfControls();
    }

    void btnOpen_SelectionChanged(object sender, ObjectEventArgs<CSContracts.ServerLink.ServerLink> e)
    {
      ctlServerLink.ServerLink = e.Object;
      // Selection is recorded on the working copy immediately; it only persists if OK is pressed.
      _serverLinks.SelectedServerLink = e.Object;
      btnOpen.SetSelectedServerLink(ctlServerLink.ServerLink);
    }

    void btnOpen_PopupOpening(object sender, CancelEventArgs e)
    {
      // Cancelling here keeps the popup closed when the user cancels the save prompt or the save
      // fails.
      e.Cancel = !PromptSaveChanges();
    }

    void btnDelete_Click(object sender, RoutedEventArgs e)
    {
      if (!MessageDialogs.ConfirmYesNo(TextIds.ConfirmDeleteServerLink, this)) return;

      // The edited link is removed; the editor then shows a fresh blank link, which is not yet in
      // the collection.
      _serverLinks.Remove(ctlServerLink.ServerLink);
      ctlServerLink.ServerLink = new CSContracts.ServerLink.ServerLink();
      btnOpen.SetSelectedServerLink(_serverLinks.SelectedServerLink);
      SetAvailabilityOfControls();
    }

    void btnOK_Click(object sender, RoutedEventArgs e)
    {
      // Empty host and no spaces means the local server; this clears the selection instead of
      // saving a link.
      if (string.IsNullOrEmpty(ctlServerLink.Host) && CollectionUtil.IsListNullOrEmpty(ctlServerLink.Spaces))
      {
        if (!string.IsNullOrEmpty(ctlServerLink.Label))
        {
          // The user has set the Label property only. 
          // This is a validation error: The host property and (at least) one space must be defined.
          ctlServerLink.Validate(false);
          return;
        }

        // The local server link is selected.
        _serverLinks.SelectedServerLink = null;
      }
      else
      {
        if (!ApplyOrMerge(out CSContracts.ServerLink.ServerLink serverLink)) return;

        _serverLinks.SelectedServerLink = serverLink;

        // Falls back when the chosen space is missing or no longer listed: Root if present,
        // otherwise the first space, or none when Spaces is empty.
        if (string.IsNullOrEmpty(serverLink.SelectedSpaceName) || !serverLink.Spaces.ContainsName(serverLink.SelectedSpaceName))
        {
          if (serverLink.Spaces.ContainsName(CSContracts.ServerLink.ServerSpace.Root))
          {
            serverLink.SelectedSpaceName = CSContracts.ServerLink.ServerSpace.Root;
          }
          else
          {
            serverLink.SelectedSpaceName = serverLink.Spaces.FirstOrDefault()?.Name;
          }
        }
      }

      ServerLinkManager.SetServerLinks(_serverLinks);
      DialogResult = true;
    }

    void ctlServerLink_LoadSpacesStarted(object sender, EventArgs e)
    {
      // Blocks saving, switching and deleting while spaces load, so the control's link is not
      // replaced mid-load.
      WpfUtil.EnableControls(false, btnOK, btnOpen, btnNew, btnDelete);
    }

    void ctlServerLink_LoadSpacesCompleted(object sender, EventArgs e)
    {
      // Everything disabled at load start is enabled again; btnOpen only when the list is not
      // empty.
      WpfUtil.EnableControls(true, btnOK);
      WpfUtil.EnableControls(true, btnNew, btnDelete);
      SetAvailabilityOfControls();
    }

    #endregion

    #region Non-public methods

    private void SetAvailabilityOfControls()
    {
      WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty(_serverLinks), btnOpen);
    }

    private bool PromptSaveChanges()
    {
      // Returns true when the user may proceed: no changes, saved successfully, or changes
      // discarded.
      if (!ctlServerLink.HasChanges) return true;

      // true = save, false = discard and reset the control's fields; null (cancel) falls through
      // and returns false.
      switch (MessageDialogs.ConfirmYesNoCancel(TextIds.ServerLinkHasChanged, this))
      {
        case true:
          return ApplyOrMerge(out _);
        case false:
          ctlServerLink.ShowProperties();
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns false whenever the dialog must stay open: a duplicate update was refused or Apply
    /// failed validation. On success serverLink is the entry that now lives in the collection.
    /// </summary>
    private bool ApplyOrMerge(out CSContracts.ServerLink.ServerLink serverLink)
    {
      serverLink = null;

      // Check if the server link already exists (identified by host and port).
      var existingServerLink = _serverLinks.Find(ctlServerLink.Host, ctlServerLink.Port);

      // Host and port identify a link; a match that is the edited instance itself is a plain
      // update, not a duplicate.
      if (existingServerLink != null && existingServerLink != ctlServerLink.ServerLink)
      {
        // The server link already exists.
        if (!MessageDialogs.ConfirmYesNo(TextIds.ServerLinkAlreadyExistsUpdateIt, this))
        {
          // The user refuses updating the server link.
          return false; // Does not close the dialog.
        }

        // The user accepts updating the server link.
        if (ctlServerLink.Apply())
        {
          // The edited copy's spaces are folded into the existing entry, and the existing entry is
          // kept; the edited copy is not added.
          MergeSpaces(ctlServerLink.ServerLink, existingServerLink);
          serverLink = existingServerLink;
          return true; // May close the dialog.
        }

        return false; // Does not close the dialog.
      }

      // The server link does not exist in the current set of links.
      if (ctlServerLink.Apply())
      {
        // The server link is newly added to the set of links.
        _serverLinks.AddIfNotContains(ctlServerLink.ServerLink);
        serverLink = ctlServerLink.ServerLink;
        return true; // May close the dialog.
      }

      return false; // Does not close the dialog.
    }

    /// <summary>
    /// Merges server spaces of <paramref name="serverLink1"/> into <paramref name="serverLink2"/>. 
    /// If the current space also exists in <paramref name="serverLink2"/>, its settings are overwritten.
    /// If the current space does not exist in <paramref name="serverLink2"/>, it is added to it.
    /// </summary>
    private static void MergeSpaces(CSContracts.ServerLink.ServerLink serverLink1, CSContracts.ServerLink.ServerLink serverLink2)
    {
      // Spaces are matched by name; only Password and AllowsPerSpacePassword are copied onto
      // matches, so other settings of existing spaces stay as they were.
      foreach (var space in serverLink1.Spaces)
      {
        var spaceInServerLink2 = serverLink2.Spaces.FindByName(space.Name);

        if (spaceInServerLink2 == null) // The space does not exist in serverLink2.
        {
          serverLink2.Spaces.Add(space);
        }
        else // The space already exists in serverLink2.
        {
          // Update the settings in serverLink2.
          spaceInServerLink2.Password = space.Password;
          spaceInServerLink2.AllowsPerSpacePassword = space.AllowsPerSpacePassword;
        }
      }
    }

    #endregion

    #region Properties

    #region AllowAddLicenses

    /// <summary>
    /// Gets or sets whether the license control is displayed. 
    /// </summary>
    public bool AllowChangeLicense
    {
      get { return ctlServerLink.AllowChangeLicense; }
      set { ctlServerLink.AllowChangeLicense = value; }
    }

    #endregion

    #endregion

    #region Static methods

    public static bool ShowServerLinkDialog(bool allowChangeLicense, Window owner = null)
    {
      // Without an owner the main window is used; only an explicit OK (true) counts as success.
      return new ServerLinkDialog
      {
        AllowChangeLicense = allowChangeLicense,
        Owner = owner ?? Global.MainWindow
      }.ShowDialog() == true;
    }

    #endregion
  }
}
