/*
 * Shown after an export to offer opening the exported file or its folder. ShowExportCompleteDialog
 * sets the path and owner, overrides title and prompt only when they are non-empty, and shows the
 * dialog modally. Each button closes the dialog only when its action does not throw; otherwise the
 * error is reported and the dialog stays open.
 */
using Views;


namespace Morph
{
    using Morph.CSContracts.Util;
    using System;
    using System.Windows.Controls;


internal partial class ExportCompleteDialog : DialogWindowBase
{
    /// <summary>
    /// Both buttons act on this path, so it is set before the dialog is shown.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;
    public ExportCompleteDialog()
    {
        InitializeComponent();
    }
    void btnOpenFile_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            FileSystemUtil.Launch(FilePath, null);
            // Close sits inside the try, so a failed launch leaves the dialog open for the other
            // choice.
            Close();
        }
        catch (System.Exception ex)
        {
            DialogWindowBase.ReportError(ex, null);
        }
    }

    void btnOpenLocation_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            FileSystemUtil.ExploreFile(FilePath);
            Close();
        }
        catch (System.Exception ex)
        {
            DialogWindowBase.ReportError(ex, null);
        }
    }

    /// <summary>
    /// Write-only and private; only the static factory sets it, and only for a non-empty prompt.
    /// </summary>
    string Prompt
    {
        set
        {
            tbPrompt.Text = value;
        }

    }
    public static void ShowExportCompleteDialog(
        string filePath,
        string title = "",
        string prompt = "",
        System.Windows.Window? owner = null)
    {
        var dlg = new ExportCompleteDialog()
        {
            FilePath = filePath,
            Owner = owner
        };
        if (!string.IsNullOrEmpty(title))
        {
            dlg.Title = title;
        }
        if (!string.IsNullOrEmpty(prompt))
        {
            dlg.Prompt = prompt;
        }
        dlg.ShowDialog();
    }


}
}
