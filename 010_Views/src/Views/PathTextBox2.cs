/*
 * Read-only path box whose action button opens a catalog directory browser; choosing a directory
 * stores it and shows its path. Browse is called both by the button and by TryBrowse.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.FileBrowser;

namespace Views;

internal sealed class PathTextBox2 : ActionTextBox
{
    private CatalogDirectory directory;

    public PathTextBox2()
    {
        this.SetActionEnabled(true);
        this.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548617762)), "Open directory",
            Browse);
        this.IsReadOnly = true;
    }

    private string Browse(string path)
    {
        var result = ShowFileBrowser(path, Window.GetWindow(this));
        // A null result means the dialog threw; a missing path or missing data is treated as
        // cancelled.
        if (result != null && result.Item1 != null && result.Item2 != null)
        {
            // Data that is not a CatalogDirectory clears the stored directory and empties the
            // text.
            this.SetDirectory(result.Item2 as CatalogDirectory);
            return result.Item1;
        }

        return null;
    }

    public bool TryBrowse()
    {
        var text = this.Browse(this.Text);
        if (text != null)
        {
            // Overwrites the text that SetDirectory just wrote with the path string the dialog
            // returned.
            this.Text = text;

            return true;
        }

        return false;
    }

    public CatalogDirectory GetDirectory()
    {
        return this.directory;
    }

    public void SetDirectory(CatalogDirectory catalogDirectory)
    {
        this.directory = catalogDirectory;
        // A null directory empties the text.
        this.Text =
            this.directory != null ? StringUtil.RemoveIfEndsWith(this.directory.FullPath, "\\") : string.Empty;
    }

    public Guid? GetDirectoryId()
    {
        return this.directory?.Id;
    }

    public static Tuple<string, object> ShowFileBrowser(string path, Window owner)
    {
        try
        {
            // The wait cursor is cleared on both the success path and the exception path, so a
            // failed dialog does not leave it set.
            Mouse.OverrideCursor = Cursors.Wait;
            var item =
                FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, owner), out var data, path,
                    "Directory", "Directory", null, false, false, true, string.Empty,
                    ResourceStrings.ResolveString(548617762),
                    "Enter the file path or URL.", owner);
            Mouse.OverrideCursor = null;

            return new Tuple<string, object>(item, data);
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            // Any exception is reported to the user and turned into a null result.
            ExceptionDialog.ShowException(ex, "Not a valid directory.", owner);

            return null;
        }
    }
}
