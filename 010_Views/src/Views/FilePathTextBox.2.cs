/*
 * Builds the text box from its markup, then sets the hint text shown while it is empty.
 */
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using System.Windows;

namespace Views;

public partial class FilePathTextBox
{
    public FilePathTextBox()
    {
        InitializeComponent();
        NullTextPlaceholder = "file link uri w:<date>/file.ext or l:c:\\file.ext";
    }
}
