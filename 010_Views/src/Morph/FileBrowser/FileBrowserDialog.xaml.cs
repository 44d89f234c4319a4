/*
 * A modal dialog that hosts a file browser control, where the user picks a file or folder, or
 * types a name to build a destination path. The static ShowDialog overloads create the dialog,
 * copy their arguments into its properties, show it modally and, on acceptance, copy Path, Tag and
 * IsFolder back out; otherwise they return null. On load the control gets the cancellation token,
 * is attached to FileBrowser or moved to Path, and the prompt is filled. Selection and name-text
 * events keep the destination box in sync, and the OK handler decides whether the dialog closes.
 * Properties must be set before showing, because Loaded reads them.
 */
using Views;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Windows;

namespace Morph.FileBrowser;

internal partial class FileBrowserDialog : DialogWindowBase
{
    public string Path { get; set; } = string.Empty;
    public string Prompt { get; set; } = string.Empty;
    public string BlankValidationMessage { get; set; } = string.Empty;
    public string DefaultName { get; set; } = string.Empty;
    /// <summary>
    /// Handed to the browser control on load and cancelled in OnClosing, so the control's pending
    /// work is signalled to stop once the window closes.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource _cts = new();

    public FileBrowserDialog()
    {
        InitializeComponent();
    }

    public bool AllowEditName { get; set; }
    public bool RequireFile { get; set; }
    public bool AllowEmptyRoot { get; set; }


    public FileBrowserBase? FileBrowser { get; set; }

    /// <summary>
    /// Set only by the OK handler: true when the accepted item is a Folder, false when the
    /// selection is cleared or rejected; edit-name mode leaves it unchanged.
    /// </summary>
    public bool IsFolder { get; private set; }

    /// <summary>
    /// With no FileBrowser the control stays unattached. An empty Path only attaches the browser;
    /// any other Path is selected in it. Prompt precedence is an explicit Prompt, then the
    /// file-required text; otherwise the prompt text is left as it is.
    /// </summary>
    private async void window_Loaded(object sender, RoutedEventArgs e)
    {
        SetVisibilityOfControls();

        ctlFileBrowser.Focus();

        // The token is handed over before the attach or select call, so those awaited operations
        // already have it.
        ctlFileBrowser.SetCancellationToken(_cts.Token);

        if (FileBrowser != null)
        {
            if (string.IsNullOrEmpty(Path))
            {
                await ctlFileBrowser.AttachBrowserAsync(FileBrowser);
            }
            else
            {
                await ctlFileBrowser.SelectPathAsync(FileBrowser, Path, false);
            }
        }

        if (!string.IsNullOrEmpty(Prompt))
        {
            tbPrompt.Text = Prompt;
        }
        else if (RequireFile)
        {
            tbPrompt.Text = LocalizeText("Select & double click a file to indatae.");
        }

        if (AllowEditName)
        {
            txtName.Text = DefaultName;
        }
    }

    /// <summary>
    /// Applied after the base call so that these values, and not any set earlier, are the ones in
    /// effect.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        ResizeMode = ResizeMode.CanResizeWithGrip;
        SizeToContent = SizeToContent.Manual;
    }

    private void SetVisibilityOfControls()
    {
        WpfUtil.SetVisibility(AllowEditName, [tbName, txtName, tbDestination, txtDestination]);
        // When the name and destination rows are hidden, the browser's bottom margin is dropped to
        // 0, so it fills the space they leave.
        ctlFileBrowser.Margin = AllowEditName ? new Thickness(10) : new Thickness(10, 10, 10, 0);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        _cts.Cancel();
        base.OnClosing(e);
    }

    /// <summary>
    /// Acts only in edit-name mode. A selected file fills both boxes; with no file selected (for
    /// example a folder) both are cleared.
    /// </summary>
    private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
    {
        if (!AllowEditName)
        {
            return;
        }

        // remove event handlers to prevent triggering the txtName_TextChanged handler
        txtName.TextChanged -= txtName_TextChanged;

        if (ctlFileBrowser.GetSelectedFile() != null)
        {
            txtName.Text = ctlFileBrowser.GetSelectedFile().Name;
            txtDestination.Text = ctlFileBrowser.GetSelectedFile().FullPath;
        }
        else
        {
            txtName.Text = string.Empty;
            txtDestination.Text = string.Empty;
        }

        // restore event handlers
        txtName.TextChanged += txtName_TextChanged;
    }

    private void ctlFileBrowser_OperationException(object sender, ExceptionEventArgs2 e)
    {
        // The details text is lower-cased into the message, so details "Deleting" give "Error
        // deleting file. Message: …".
        Loggers.App.Error(e.GetException(), e.GetDetails());
        MessageDialogs.ShowError("Error " + e.GetDetails().ToLower() + " file. Message: " + e.GetException().Message, this);
    }

    /// <summary>
    /// Rebuilds the destination from the trimmed name. With a file in folder "docs" selected and
    /// name " a.txt ", it gives "docs\a.txt"; an empty file Path gives "a.txt". A root folder gives
    /// the bare name; any other folder gives FullPath + "\" + name.
    /// </summary>
    private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        var name = txtName.Text.Trim();

        if (ctlFileBrowser.GetSelectedFile() != null)
        {
            var path = ctlFileBrowser.GetSelectedFile().Path;
            if (!string.IsNullOrEmpty(path))
            {
                path += @"\";
            }

            txtDestination.Text = path + name;
        }
        else if (ctlFileBrowser.GetSelectedFolder() != null)
        {
            if (ctlFileBrowser.GetSelectedFolder().IsRoot)
            {
                txtDestination.Text = name;
            }
            else
            {
                txtDestination.Text = ctlFileBrowser.GetSelectedFolder().FullPath + @"\" + name;
            }
        }
        else
        {
            txtDestination.Text = string.Empty;
        }
    }

    /// <summary>
    /// In edit-name mode the destination text becomes Path. Otherwise the selected item supplies
    /// Path, Tag and IsFolder, except that a folder picked while RequireFile is set clears them.
    /// The dialog closes only when DialogResult is set; otherwise it shows a warning and stays
    /// open.
    /// </summary>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        if (AllowEditName)
        {
            Path = txtDestination.Text;
            Tag = null;
        }
        else if (ctlFileBrowser.GetSelectedItem() != null)
        {
            if (RequireFile && ctlFileBrowser.GetSelectedFile() == null)
            {
                Path = null!;
                Tag = null;
                IsFolder = false;
            }
            else
            {
                Path = ctlFileBrowser.GetSelectedItem().FullPath;
                Tag = ctlFileBrowser.GetSelectedItem().Tag;
                IsFolder = ctlFileBrowser.GetSelectedItem() is Folder;
            }
        }
        else
        {
            Path = null!;
            Tag = null;
            IsFolder = false;
        }

        if (!string.IsNullOrEmpty(Path))
        {
            DialogResult = true;
        }
        else if (ctlFileBrowser.GetSelectedItem() is Folder rootFolder && rootFolder.ParentFolder == null && AllowEmptyRoot)
        {
            DialogResult = true;
        }
        else
        {
            // Precedence: the caller's message, then the file text when RequireFile is set, else
            // the folder text.
            string warn;
            if (!string.IsNullOrEmpty(BlankValidationMessage))
            {
                warn = BlankValidationMessage;
            }
            else if (RequireFile)
            {
                warn = LocalizeText("Select a file before clicking OK.");
            }
            else
            {
                warn = LocalizeText("Select a folder before clicking OK.");
            }

            MessageDialogs.ShowError(warn, this);
        }
    }

    /// <summary>
    /// Reads and writes the browser control's folder icon key.
    /// </summary>
    public string OpenFolderImageName
    {
        get => ctlFileBrowser.GetFolderIconKey();
        set => ctlFileBrowser.SetFolderIconKey(value);
    }

    /// <summary>
    /// Reads and writes the browser control's file icon key.
    /// </summary>
    public string ClosedFolderImageName
    {
        get => ctlFileBrowser.GetFileIconKey();
        set => ctlFileBrowser.SetFileIconKey(value);
    }


    /// <summary>
    /// Show folder or file select dialog.
    /// </summary>
    private static bool ShowDialog(FileBrowserBase? fileBrowser, ref string path, out object? tag, out bool isFolder,
        string? title = null, string? prompt = null, string? blankValidationMessage = null,
        bool allowEditName = false, bool requireFile = false, bool allowEmptyRoot = false, string defaultName = "",
        string openFolderImageName = "",
        string closedFolderImageName = "", Window? owner = null)
    {
        var dlg = new FileBrowserDialog
        {
            FileBrowser = fileBrowser,
            Path = path,
            Prompt = prompt!,
            BlankValidationMessage = blankValidationMessage!,
            AllowEditName = allowEditName,
            RequireFile = requireFile,
            AllowEmptyRoot = allowEmptyRoot,
            DefaultName = defaultName,
            Owner = owner
        };
        // Title precedence: explicit title, then the localized "Select File" when a file is
        // required; otherwise the window keeps its own title.
        if (!string.IsNullOrEmpty(title))
        {
            dlg.Title = title;
        }
        else if (requireFile)
        {
            dlg.Title = Localizer.Localize("Select File");
        }

        // Empty image names leave the control's current icon keys in place.
        if (!string.IsNullOrEmpty(openFolderImageName))
        {
            dlg.OpenFolderImageName = openFolderImageName;
        }

        if (!string.IsNullOrEmpty(closedFolderImageName))
        {
            dlg.ClosedFolderImageName = closedFolderImageName;
        }

        // Only the OK handler sets DialogResult to true; any other close yields false, which
        // resets the outputs below to null and false.
        var yes = dlg.ShowDialog()!.Value;
        if (yes)
        {
            path = dlg.Path;
            tag = dlg.Tag;
            isFolder = dlg.IsFolder;
            return yes;
        }

        path = null!;
        tag = null;
        isFolder = false;
        return yes;
    }

    /// <summary>
    /// Returns only the path, discarding tag and isFolder and keeping the default icons; null when
    /// the user does not accept.
    /// </summary>
    public static string? ShowDialog(FileBrowserBase? fileBrowser, string? initialPath = null,
        string? title = null, string? prompt = null, string? blankValidationMessage = null,
        bool allowEditName = false, bool requireFile = false, bool allowEmptyRoot = false,
        string defaultName = "", Window? owner = null)
    {
        var path = initialPath;
        if (!ShowDialog(fileBrowser, ref path!, out _, out _, title, prompt, blankValidationMessage, allowEditName,
                requireFile, allowEmptyRoot, defaultName, owner: owner))
        {
            return null;
        }

        return path;
    }

    /// <summary>
    /// Also returns the accepted item's Tag, which is null in edit-name mode, on cancel, or when
    /// the selection was rejected.
    /// </summary>
    public static string? ShowDialog(FileBrowserBase? fileBrowser, out object? tag, string? initialPath = null,
        string? title = null, string? prompt = null, string? blankValidationMessage = null,
        bool allowEditName = false, bool requireFile = false, bool allowEmptyRoot = false,
        string defaultName = "", string openFolderImageName = "",
        string closedFolderImageName = "", Window? owner = null)
    {
        var path = initialPath;
        if (!ShowDialog(fileBrowser, ref path!, out tag, out _, title, prompt, blankValidationMessage, allowEditName,
                requireFile, allowEmptyRoot, defaultName, openFolderImageName, closedFolderImageName, owner))
        {
            return null;
        }

        return path;
    }

    /// <summary>
    /// Returns the path, tag and whether the accepted item was a folder; on cancel tag is null and
    /// isFolder is false.
    /// </summary>
    public static string? ShowDialog(FileBrowserBase? fileBrowser, out object? tag, out bool isFolder,
        string? initialPath = null, string? title = null,
        string? prompt = null, string? blankValidationMessage = null,
        bool allowEditName = false, bool requireFile = false, bool allowEmptyRoot = false,
        string defaultName = "", string openFolderImageName = "",
        string closedFolderImageName = "", Window? owner = null)
    {
        var path = initialPath;
        if (!ShowDialog(fileBrowser, ref path!, out tag, out isFolder, title, prompt, blankValidationMessage,
                allowEditName, requireFile, allowEmptyRoot, defaultName, openFolderImageName, closedFolderImageName,
                owner))
        {
            return null;
        }

        return path;
    }
}
