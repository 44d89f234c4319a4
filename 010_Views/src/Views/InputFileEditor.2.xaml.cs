/*
 * Lets the user pick which files in a directory an input file definition names, by showing the
 * directory's files in a checkable grid. Setting the path or the input file refills two
 * collections: diskFiles holds the files found on disk, and missingFiles holds the selected names
 * with no matching file on disk. ApplyFilter then copies one of these into filteredItems for the
 * grid. Ticking, Select All and Clear All all edit inputFile.FileNames directly, comparing names
 * case-insensitively. After each change UpdateSummary rewrites the count text. The full-path
 * checkbox switches the grid to the missing files and removes the size and date columns and the
 * context menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls.GenericList;
using Morph.Controls.InputFile;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Path = System.IO.Path;

namespace Views
{
    /// <summary>
    /// Interaction logic for InputFileEditor.xaml
    /// </summary>
    internal sealed partial class InputFileEditor
    {
        #region Instance fields
        private readonly List<InputFileListItem> filteredItems = new List<InputFileListItem>();
        /// <summary>
        /// Keyed by the lower-cased file name with extension, so lookups from selected names must
        /// lower-case too.
        /// </summary>
        private readonly Dictionary<string, InputFileListItem> diskFiles = new Dictionary<string, InputFileListItem>();
        /// <summary>
        /// Selected names with no entry in diskFiles; rebuilt on every refresh.
        /// </summary>
        private readonly List<InputFileListItem> missingFiles = new List<InputFileListItem>();
        private MetaDataset dataset;
        private InputFileDefinition inputFile;
        private TypifiedPath path;
        #endregion

        #region Constructors
        public InputFileEditor()
        {
            this.InitializeComponent();
            this.InitializeGrid();
        }
        #endregion

        #region Private and internal methods
        public MetaDataset GetDataset()
        {
            return this.dataset;
        }

        public void SetDataset(MetaDataset value)
        {
            this.dataset = value;
        }

        private void InitializeGrid()
        {
            // The grid gets a predicate for the tick state and a toggle callback, both working
            // against inputFile.FileNames, so inputFile must be set before rows are shown.
            this.fileGrid.acjs(typeof(InputFileListItem));
            this.fileGrid.acki(ResourceStrings.hzz(-1197609756));
            this.fileGrid.ackn(this.IsItemChecked);
            this.fileGrid.ackp(delegate(object item)
            {
                InputFileListItem listItem = (InputFileListItem)item;
                // Toggles the name: a match in any letter case is removed, and otherwise the name
                // is added. For example, with "Data.csv" selected, ticking a row named "DATA.CSV"
                // removes "Data.csv".
                if (this.inputFile.FileNames.Contains(listItem.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase))
                {
                    this.inputFile.FileNames.Remove(this.inputFile.FileNames.First(n => string.Equals(n, listItem.FileNameWithExtension, StringComparison.InvariantCultureIgnoreCase)));
                }
                else
                {
                    this.inputFile.FileNames.Add(listItem.FileNameWithExtension);
                }
                this.UpdateSummary();
            });
            this.BuildColumns();
        }

        private void BuildColumns()
        {
            // Columns are rebuilt from scratch on every filter, because the set depends on the
            // checkbox state.
            this.fileGrid.Columns.Clear();
            this.fileGrid.acjt(ResourceStrings.hzz(-1197711897), ResourceStrings.hzz(-1197609756), 250, TextAlignment.Left, ResourceStrings.hzz(-1197712449));
            this.fileGrid.acjt(ResourceStrings.hzz(-1197712359), ResourceStrings.hzz(-1197712378), 50, TextAlignment.Left, string.Empty);
            // The two extra columns and the context menu appear only when the grid lists disk
            // files.
            if (!this.fullPathCheckBox.IsChecked.Value)
            {
                this.fileGrid.acjt(ResourceStrings.hzz(-1197712138), ResourceStrings.hzz(-1197712157), 100, TextAlignment.Right, ResourceStrings.hzz(-1197712138));
                this.fileGrid.acjt(ResourceStrings.hzz(-1197712147), ResourceStrings.hzz(-1197712191), 150, TextAlignment.Left, ResourceStrings.hzz(-1197712201));
            }
            this.fileGrid.dje_zVUEP8SND92EKYP2_ejd = ((!this.fullPathCheckBox.IsChecked.Value) ? this.GetFileContextMenu() : null);
        }

        private bool IsItemChecked(object item)
        {
            InputFileListItem listItem = (InputFileListItem)item;
            return this.inputFile.FileNames.Contains(listItem.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase);
        }

        public void RefreshDiskFiles()
        {
            try
            {
                // Both collections are cleared first, so an unset input file or a blank path
                // leaves them empty and the missing panel hidden.
                this.diskFiles.Clear();
                this.missingFiles.Clear();
                if (this.GetInputFile() != null)
                {
                    TypifiedPath typifiedPath = this.GetPath();
                    if (typifiedPath != null && !string.IsNullOrWhiteSpace(typifiedPath.Value))
                    {
                        // A relative path needs a saved project to resolve against, so it is
                        // rejected while the project has no file path.
                        bool flag = string.IsNullOrEmpty(Global.Project.FilePath) && this.GetPath().IsRelativePath(Global.Module.Parameters, this.GetDataset());
                        if (flag)
                        {
                            throw new Exception(ResourceStrings.hzz(-1197719139));
                        }
                        // Directory.GetFiles returns only the top-level files of the directory,
                        // not those in subfolders.
                        foreach (string text in Directory.GetFiles(this.GetPath().GetAbsolutePathValue(Global.Project, Global.Module.Parameters, this.GetDataset())))
                        {
                            FileInfo fileInfo = new FileInfo(text);
                            InputFileListItem inputFileListItem = new InputFileListItem(fileInfo.FullName, fileInfo.Length, fileInfo.LastWriteTime);
                            this.diskFiles.Add(inputFileListItem.FileNameWithExtension.ToLower(), inputFileListItem);
                        }
                        // Each selected name not found among the lower-cased disk keys counts as
                        // missing.
                        foreach (string text2 in this.GetInputFile().FileNames)
                        {
                            bool flag2 = !this.diskFiles.ContainsKey(text2.ToLower());
                            if (flag2)
                            {
                                this.missingFiles.Add(new InputFileListItem(text2));
                            }
                        }
                    }
                }
                // Reached only on success, so the error text is hidden only then. On an exception
                // the collections keep whatever had been filled so far, and the panel is not
                // updated.
                this.UpdateMissingPanel();
                WpfUtil.SetVisibility(new bool?(false), new UIElement[]
                {
                    this.errorText
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a missing directory or the relative-path rejection, is
                // shown inline and not rethrown.
                this.errorText.Text = ex.Message;
                WpfUtil.SetVisibility(new bool?(true), new UIElement[]
                {
                    this.errorText
                });
            }
        }

        public void ApplyFilter()
        {
            string text = this.filterBox.Text;
            bool value = this.fullPathCheckBox.IsChecked.Value;
            // BuildColumns must run before the grid is filled, since the column set depends on the
            // checkbox.
            this.fileGrid.sze(true, true);
            this.BuildColumns();
            this.filteredItems.Clear();
            // An unchecked box lists the disk files and a checked box lists the missing files.
            IEnumerable<InputFileListItem> enumerable = (!value) ? (IEnumerable<InputFileListItem>)this.diskFiles.Values : this.missingFiles;
            foreach (InputFileListItem inputFileListItem in enumerable)
            {
                // A blank filter keeps every item; otherwise it matches a substring in any letter
                // case, so "csv" keeps "Sales.CSV".
                bool flag = string.IsNullOrWhiteSpace(text) || StringUtil.StringContainsCaseInsensitive(inputFileListItem.FileNameWithExtension, text);
                if (flag)
                {
                    this.filteredItems.Add(inputFileListItem);
                }
            }
            this.fileGrid.acjv(this.filteredItems);
            this.UpdateSummary();
        }

        private void UpdateMissingPanel()
        {
            WpfUtil.SetVisibility(new bool?(this.missingFiles.dne<InputFileListItem>()), new UIElement[]
            {
                this.missingPanel
            });
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.ApplyFilter();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only on the rows currently passing the filter, and skips names already
                // selected in any letter case, so no duplicates are added.
                for (int i = 0; i <= this.filteredItems.Count - 1; i++)
                {
                    InputFileListItem inputFileListItem = this.filteredItems[i];
                    bool flag = !this.inputFile.FileNames.Contains(inputFileListItem.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase);
                    if (flag)
                    {
                        this.inputFile.FileNames.Add(inputFileListItem.FileNameWithExtension);
                    }
                }
                this.fileGrid.szd();
                this.UpdateSummary();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void OnClearAllClick(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i <= this.filteredItems.Count - 1; i++)
                {
                    InputFileListItem inputFileListItem = this.filteredItems[i];
                    // The Contains check guarantees that First below finds a match. Only one entry
                    // is removed per row, even if FileNames holds the name twice in different
                    // cases.
                    bool flag = this.inputFile.FileNames.Contains(inputFileListItem.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase);
                    if (flag)
                    {
                        this.inputFile.FileNames.Remove(this.inputFile.FileNames.First(n => string.Equals(n, inputFileListItem.FileNameWithExtension, StringComparison.InvariantCultureIgnoreCase)));
                    }
                }
                this.fileGrid.szd();
                this.UpdateSummary();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void OnFullPathCheckBoxClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ApplyFilter();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void UpdateSummary()
        {
            bool flag = this.GetInputFile() != null;
            if (flag)
            {
                // The count is of selected names, not of visible rows. When files are missing
                // their count follows in parentheses; for example, 5 selected with 2 missing gives
                // a text containing "(2)".
                string text = this.GetInputFile().FileNames.Count.QuantityString(ResourceStrings.hzz(-1197665727)) + ResourceStrings.hzz(-1197667294);
                bool flag2 = !this.missingFiles.IsListNullOrEmpty();
                if (flag2)
                {
                    text = text + ResourceStrings.hzz(-1197605463) + this.missingFiles.Count.ToString().InParentheses() + ResourceStrings.hzz(-1197712485);
                }
                this.summaryText.Text = text;
            }
        }

        public InputFileDefinition GetInputFile()
        {
            return this.inputFile;
        }

        public void SetInputFile(InputFileDefinition value)
        {
            // Reference equality: reassigning the same object skips the reload. A new object
            // reloads even if its contents are equal.
            bool flag = this.inputFile == value;
            if (!flag)
            {
                this.inputFile = value;
                // The refresh must come before the filter, because ApplyFilter reads the
                // collections that RefreshDiskFiles fills.
                this.RefreshDiskFiles();
                this.ApplyFilter();
            }
        }

        public TypifiedPath GetPath()
        {
            return this.path;
        }

        /// <summary>
        /// Same reload rule as SetInputFile: any new path object reloads the disk files and
        /// refilters.
        /// </summary>
        public void SetPath(TypifiedPath value)
        {
            bool flag = this.path == value;
            if (!flag)
            {
                this.path = value;
                this.RefreshDiskFiles();
                this.ApplyFilter();
            }
        }

        public bool ValidateHasFiles()
        {
            // Dereferences inputFile, so it must not be called before an input file is set.
            bool flag = !this.inputFile.FileNames.Any<string>();
            bool result;
            if (flag)
            {
                this.fileGrid.tev();
                MessageDisplay.jdc(ResourceStrings.hzz(-1197712508), this);
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = this.GetFileContextMenu();
            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.hzz(-1197712526));
            // The open item is enabled only for a grid value between 0 and diskFiles.Count - 1.
            // With 4 disk files that is 0 to 3; with none, the range 0 to -1 is empty, so the item
            // stays disabled.
            menuItem.IsEnabled = this.fileGrid.szs().IsBetween(0, this.diskFiles.Count - 1, true, true);
        }

        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            this.OpenSelectedFile();
        }

        private void OpenSelectedFile()
        {
            try
            {
                InputFileListItem inputFileListItem = this.fileGrid.acjw() as InputFileListItem;
                bool flag = inputFileListItem == null;
                if (!flag)
                {
                    // The file may have been deleted since the last refresh, so it is checked
                    // again before being opened.
                    bool flag2 = !File.Exists(inputFileListItem.FilePath);
                    if (flag2)
                    {
                        throw new Exception(ResourceStrings.hzz(-1197712544) + inputFileListItem.FilePath + ResourceStrings.hzz(-1197712576));
                    }
                    Process.Start(inputFileListItem.FilePath);
                }
            }
            catch (Exception ex)
            {
                // Both the missing-file exception and any failure from Process.Start end up in
                // this message.
                MessageDisplay.jdc(ResourceStrings.hzz(-1197712561) + ex.Message, this);
            }
        }

        private ContextMenu GetFileContextMenu()
        {
            // Looked up by resource key. FindResource throws if no resource with that key is
            // found.
            return (ContextMenu)this.FindResource(ResourceStrings.hzz(-1197712610));
        }
        #endregion
    }
}
