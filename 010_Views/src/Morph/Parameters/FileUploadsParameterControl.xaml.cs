using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Parameters;

/// <summary>
/// Interaction logic for FileUploadsParameterControl.xaml
/// </summary>
partial class FileUploadsParameterControl : ParameterEditor2
{
    /// <summary>
    /// Create new instance.
    /// </summary>
    public FileUploadsParameterControl()
    {
        InitializeComponent();
        // Only newline, tab and custom separators are offered.
        ctlSeparator.SetSeparatorTypes(new[] { TextSeparatorType.LineBreak, TextSeparatorType.Tab, TextSeparatorType.Custom });
        // The file list is display-only; Apply never writes files back.
        ctlFiles.SetReadOnly(true);
    }

    /// <summary>
    /// Displays the properties of the underlying parameter within this control.
    /// </summary>
    public override void ShowProperties()
    {
        // Cloned so separator edits don't touch the parameter until Apply.
        Separator = FileUploadsParameter.Separator.Clone();
        ctlFiles.SetItems(new StringCollection(FileUploadsParameter.Files.Select(b=>b.FullName)));
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Applies edited values of this control to the underlying parameter.
    /// </summary>
    public override void Apply()
    {
        FileUploadsParameter.Separator = Separator;
        // Rebuilds the stored value so it reflects the newly applied separator.
        FileUploadsParameter.RebuildValue();
    }

    private void SetAvailabilityOfControls()
    {
        // The list and the copy button appear only when there are files; otherwise the "No files"
        // text shows.
        WpfUtil.SetVisibility(ctlFiles.HasItems(), scrlFiles, btnCopyAll);
        WpfUtil.SetVisibility(!ctlFiles.HasItems(), tbNoFiles);
    }

    private void btnCopyAll_Click(object sender, RoutedEventArgs e)
    {
        // Copies using the separator currently in the editor, even before Apply.
        ctlFiles.CopyItems(Separator.ToString()!);
    }

    /// <summary>
    /// Determines whether current instance of <see cref="ParameterBase" /> has changes, with regard to specified parameter, which is snapshot of its original content.
    /// </summary>
    /// <param name="savedParameter">The saved parameter.</param>
    /// <returns>
    /// <c>true</c> if the edited parameter has changes; otherwise, <c>false</c>.
    /// </returns>
    public override bool HasChanges(ParameterBase savedParameter)
    {
        var s = savedParameter as FileUploadsParameter;
        // Only the separator counts as a change, since the files cannot be edited here.
        return s != null && !Separator!.Equals(s.Separator);
    }

    private FileUploadsParameter? FileUploadsParameter => GetParameter() as FileUploadsParameter;

    private TextSeparator? Separator
    {
        get { return ctlSeparator.TextSeparator; }
        set { ctlSeparator.TextSeparator = value; }
    }

    /// <summary>
    /// Title to display within dialog window, which hosts this control.
    /// </summary>
    public override string? Title => "Selected files".Localize();
}
