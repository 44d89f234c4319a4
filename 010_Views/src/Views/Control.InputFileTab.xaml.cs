/*
 * Lets the user tick which files of a folder belong to an input file definition. RefreshItems
 * scans the selected folder into a dictionary keyed by lower-cased name. It also collects the
 * definition names that have no file there. ApplyFilter then shows either all scanned files or
 * only those missing names, narrowed by the search text. Selection lives in the definition's
 * FileNames list, which is always compared without regard to case. SetDefinition and
 * SetSelectedPath each run RefreshItems followed by ApplyFilter, and the folder is scanned only
 * once both values are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Morph;
using Morph.Controls.InputFile;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;


// ReSharper disable InconsistentNaming


namespace Views;


/// <summary>
/// Interaction logic for Control.InputFileTab.xaml
/// </summary>
internal sealed partial class InputFileSelector
{
    private MetaDataset? metadataset;
    private InputFileDefinition? inputFileDefinition;
    private TypifiedPath? targetPath;
    /// <summary>
    /// These are the rows last handed to the list view after search filtering; select all and
    /// unselect all act only on them.
    /// </summary>
    private readonly List<InputFileListItem> inputFiles = [];
    /// <summary>
    /// A duplicate lower-cased name makes Add throw, which ends the scan and shows the message in
    /// ErrorText.
    /// </summary>
    private readonly Dictionary<string, InputFileListItem> dict_FileName_InputFile = new();
    /// <summary>
    /// Holds the definition names with no matching scanned file, built as name-only items.
    /// </summary>
    private readonly List<InputFileListItem> targetRegexInputFiles = [];

    #region Construction

    public InputFileSelector()
    {
        InitializeComponent();

        WireContextMenu();
    }

    #endregion

    public MetaDataset? GetDataset()
        => metadataset;

    public void SetDataset(MetaDataset metadataset)
        => this.metadataset = metadataset;

    private void WireContextMenu()
    {
        listView_InputFiles.SetItemType(typeof(InputFileListItem));
        listView_InputFiles.SetSearchText(ResourceStrings.ResolveString(548604987));
        // The predicate is true for rows whose name is in FileNames, ignoring case; it
        // dereferences the definition, so one must be set before rows are evaluated.
        listView_InputFiles.SetRowFilter(i => inputFileDefinition!.FileNames.Contains(((InputFileListItem)i).FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase));
        listView_InputFiles.SetItemActivated(obj =>
        {
            var item = (InputFileListItem)obj;

            if (inputFileDefinition!.FileNames.Contains(item.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase))
            {
                // The stored name is looked up without regard to case, so a name differing only in
                // case from the file name is removed as well.
                inputFileDefinition.FileNames.Remove(inputFileDefinition.FileNames.First(n => StringComparer.InvariantCultureIgnoreCase.Equals(n, item.FileNameWithExtension)));
            }
            else
            {
                // The name is added with the file's own casing.
                inputFileDefinition.FileNames.Add(item.FileNameWithExtension);
            }

            UpdateInputFileCount();
        });

        ReinitializeListView();
    }

    private void ReinitializeListView()
    {
        listView_InputFiles.Columns.Clear();
        // Columns depend on ShowSelectedOnly, so they are cleared and rebuilt here, and
        // ApplyFilter calls this again on every run.
        listView_InputFiles.AddColumn(nameof(InputFileListItem.FileNameWithExtension), ResourceStrings.ResolveString(548604987), 250, TextAlignment.Left, ResourceStrings.ResolveString(548576263));
        listView_InputFiles.AddColumn(nameof(InputFileListItem.IsChecked), ResourceStrings.ResolveString(548576600), 50, TextAlignment.Left, string.Empty);
        // When ShowSelectedOnly is checked, only the name and checked columns appear and no cell
        // context menu is attached.
        if (!ShowSelectedOnly.IsChecked.Value)
        {
            listView_InputFiles.AddColumn(nameof(InputFileListItem.LastModified), ResourceStrings.ResolveString(548576637), 100, TextAlignment.Right, nameof(InputFileListItem.LastModified));
            listView_InputFiles.AddColumn(nameof(InputFileListItem.ByteSize), ResourceStrings.ResolveString(548576539), 150, TextAlignment.Left, ResourceStrings.ResolveString(548576521));
        }

        listView_InputFiles.CellContextMenu = ShowSelectedOnly.IsChecked.Value
            ? null
            : GetContextMenu();
    }

    /// <summary>
    /// Only the backing collections are rebuilt here; the list view changes only when ApplyFilter
    /// runs afterwards, as SetDefinition and SetSelectedPath do.
    /// </summary>
    public void RefreshItems()
    {
        try
        {
            // Clearing first means that a missing definition or path, or a blank path, leaves both
            // collections empty.
            dict_FileName_InputFile.Clear();
            targetRegexInputFiles.Clear();

            if (null != this.GetDefinition() && null != this.GetSelectedPath() && !string.IsNullOrWhiteSpace(this.GetSelectedPath()!.Value))
            {
                // When the project has no file path, a relative selected path is rejected with an
                // error message instead of being resolved.
                if (string.IsNullOrEmpty(Morph.Global.Project.FilePath) && this.GetSelectedPath()!.IsRelativePath(Morph.Global.Module.Parameters, this.GetDataset()))
                {
                    throw new Exception(ResourceStrings.ResolveString(548575750));
                }

                foreach (FileInfo fi in new DirectoryInfo(this.GetSelectedPath()!.GetAbsolutePathValue(
                    Morph.Global.Project, Morph.Global.Module.Parameters, this.GetDataset())).EnumerateFilesSafe(ResourceStrings.ResolveString(548576570)))
                {
                    // Each file becomes an item carrying its full path, size and last write time.
                    var ifi = new InputFileListItem(fi.FullName, fi.Length, fi.LastWriteTime);
                    dict_FileName_InputFile.Add(ifi.FileNameWithExtension.ToLowerInvariant(), ifi);
                }

                foreach (var fileName in this.GetDefinition()!.FileNames)
                {
                    // Lower-cased with the invariant culture to match the dictionary keys.
                    if (!dict_FileName_InputFile.ContainsKey(fileName.ToLowerInvariant()))
                    {
                        targetRegexInputFiles.Add(new InputFileListItem(fileName));
                    }
                }
            }
            // This is reached only without an exception, and the not-found panel shows when any
            // definition name was missing.
            UpdateVisibility();

            WpfUtil.SetVisibility(false, [ErrorText]);
        }
        catch (Exception ex)
        {
            // Any failure, including the relative-path check, is shown in ErrorText and not
            // rethrown; the collections keep whatever was built before it.
            ErrorText.Text = ex.Message;
            WpfUtil.SetVisibility(true, [ErrorText]);
        }
    }

    public void ApplyFilter()
    {
        var searchFor = this.textBox_SearchForFile.Text;
        var showTargetDirectoryFilesOnly = this.ShowSelectedOnly.IsChecked.Value;

        this.listView_InputFiles.ApplyOptions(true, true);
        ReinitializeListView();

        this.inputFiles.Clear();

        // With the a.csv, b.csv and {a.csv, c.csv} example, an unchecked box lists a.csv and
        // b.csv, and a checked box lists only c.csv.
        IEnumerable enumerable = !showTargetDirectoryFilesOnly ? dict_FileName_InputFile.Values : targetRegexInputFiles;
        foreach (InputFileListItem inputFile in enumerable)
        {
            // A blank search keeps every item; otherwise the name must contain the search text,
            // ignoring case.
            if (string.IsNullOrWhiteSpace(searchFor) || StringUtil.StringContainsCaseInsensitive(inputFile.FileNameWithExtension, searchFor))
            {
                inputFiles.Add(inputFile);
            }
        }

        this.listView_InputFiles.SetItems(inputFiles);
        UpdateInputFileCount();
    }

    private void UpdateVisibility()
            => WpfUtil.SetVisibility(targetRegexInputFiles.Any(), [stackPanel_Target_Regex_NotFoundPanel]);

    private void TextChanged(object sender, TextChangedEventArgs? e)
    {
        try
        {
            ApplyFilter();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    private void listView_InputFiles_SelectAll(object sender, RoutedEventArgs? e)
    {
        try
        {
            for (var i = 0; i <= inputFiles.Count - 1; i++)
            {
                var inputFile = inputFiles[i];
                // Names already present in any casing are left untouched, so select all never adds
                // duplicates.
                if (!inputFileDefinition!.FileNames.Contains(inputFile.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase))
                {
                    inputFileDefinition.FileNames.Add(inputFile.FileNameWithExtension);
                }
            }

            // The list is refreshed so the checked column redraws from FileNames.
            this.listView_InputFiles.Refresh();
            UpdateInputFileCount();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }



    private void listView_InputFiles_UnselectAll(object sender, RoutedEventArgs? e)
    {
        try
        {
            for (var i = 0; i <= inputFiles.Count - 1; i++)
            {
                var inputFile = inputFiles[i];
                if (inputFileDefinition!.FileNames.Contains(inputFile.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase))
                {
                    // Contains has just confirmed a match, so First cannot throw; if two stored
                    // names differ only by case, one pass removes only one of them.
                    inputFileDefinition.FileNames.Remove(inputFileDefinition.FileNames.First(n => StringComparer.InvariantCultureIgnoreCase.Equals(n, inputFile.FileNameWithExtension)));
                }
            }

            this.listView_InputFiles.Refresh();
            UpdateInputFileCount();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    private void checkBox_ShowTargetDirectoryFilesOnly_Checked(object sender, RoutedEventArgs? e)
    {
        try
        {
            ApplyFilter();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    private void UpdateInputFileCount()
    {
        // Without a definition, the status text keeps its previous value.
        if (null != this.GetDefinition())
        {
            // The count covers every name in the definition, not just the rows on screen, and the
            // not-found note is appended only when some name was missing.
            var countString = ContractsUtil.QuantityString(this.GetDefinition()!.FileNames.Count, "input file") + " selected.";
            if (!CollectionUtil.IsListNullOrEmpty(targetRegexInputFiles))
            {
                countString += "  " + StringUtil.InParentheses(targetRegexInputFiles.Count.ToString()) + " input file(s) not found.";
            }
            this.StatusText.Text = countString;
        }
    }

    public InputFileDefinition? GetDefinition()
        => this.inputFileDefinition;

    public void SetDefinition(InputFileDefinition inputFileDefinition)
    {
        // Setting the same definition again skips the rescan and refilter.
        if (this.inputFileDefinition == inputFileDefinition)
        {
            return;
        }

        this.inputFileDefinition = inputFileDefinition;

        RefreshItems();
        ApplyFilter();
    }

    public TypifiedPath? GetSelectedPath()
        => this.targetPath;

    public void SetSelectedPath(TypifiedPath targetPath)
    {
        // Setting the same path again skips the rescan and refilter.
        if (this.targetPath == targetPath)
        {
            return;
        }

        this.targetPath = targetPath;

        RefreshItems();
        ApplyFilter();
    }

    public bool ValidateSelection()
    {
        //return false if the input file def is empty (there are no input files)

        if (!this.GetDefinition()!.FileNames.Any())
        {
            // The grid gets focus before the error is shown, so the user is left at the list to
            // pick files.
            listView_InputFiles.FocusGrid();
            MessageDialogs.ShowError("There are no input files selected, this must be addressed.", this);
            return false;
        }
        return true;
    }

    private void contextMenu_Opened(object sender, RoutedEventArgs e)
        => ((MenuItem)LogicalTreeHelper.FindLogicalNode(GetContextMenu(), "menuItemTarget")).IsEnabled =
            NumberUtil.IsBetween(listView_InputFiles.GetHeaderRowCount(), 0, this.dict_FileName_InputFile.Count - 1, true, true);


    private void MenuItem_OpenSourceFile_Click(object sender, RoutedEventArgs e)
        => OpenSourceFile();

    private void OpenSourceFile()
    {
        try
        {
            // Nothing happens unless a file row is selected.
            if (listView_InputFiles.GetSelectedItem() is not InputFileListItem inputFile)
            {
                return;
            }

            if (!File.Exists(inputFile.FilePath))
            {
                // A missing file is reported through the catch below as an error dialog.
                throw new Exception("The file path " + inputFile.FilePath + " does not exist.");
            }

            // UseShellExecute lets the shell open the file with the program registered for its
            // type.
            Process.Start(new ProcessStartInfo
                          {
                              FileName = inputFile.FilePath,
                              UseShellExecute = true
                          });
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError("An error occurred while attempting to open the input file in Excel.  Msg: " + ex.Message, this);
        }
    }

    private ContextMenu GetContextMenu()
    {
        // FindResource searches this control's resources and those of its ancestors, and throws
        // when the key is not found.
        return (ContextMenu)this.FindResource("contextMenu_MemberTab");
    }

}
