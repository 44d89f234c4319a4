/*
 * A WPF editor lets the user set how input files are searched for (search string, extension and
 * search mode) and shows the matching files in a grid. SetDefinition copies the definition's
 * settings into the controls. After that, the text, extension-selection and definition-modified
 * handlers each rebuild the list through RefreshFileList, which resolves the input path against
 * the project, the module parameters and the metadataset. The search mode is written back to the
 * definition as soon as it changes, but the search string and the extension reach it only when
 * CommitToDefinition is called. A context menu on the grid opens the selected file through the
 * shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Morph;
using Morph.Controls.InputFile;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The edit control for the input file data definition.
    /// </summary>
    internal sealed partial class InputFileEditor2 : UserControl
    {
        /// <summary>
        /// Starts as a TypifiedPath constructed with true and is replaced by SetPath.
        /// RefreshFileList finds nothing while it is null or blank.
        /// </summary>
        private TypifiedPath m_InputPath = new TypifiedPath(true);
        /// <summary>
        /// Holds the semicolon-separated text exactly as it was given to SetExtensionList, and
        /// GetExtensionList returns it unchanged.
        /// </summary>
        private string m_extensions = string.Empty;
        /// <summary>
        /// The same list is reused: it is cleared and refilled on every refresh and then handed to
        /// the grid.
        /// </summary>
        private List<InputFileListItem> m_inputFileList = new List<InputFileListItem>();

        /// <summary>
        /// Used both to decide whether the input path is relative and to resolve it to an absolute
        /// path.
        /// </summary>
        private MetaDataset m_metaDataset;
        /// <summary>
        /// Null until SetDefinition runs, and RefreshFileList shows an empty list while it is null.
        /// </summary>
        private InputFileDefinition m_definition;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the InputFileEditor2 class.
        /// </summary>
        public InputFileEditor2()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it uses fileGrid and the context menu
            // resource that the markup creates.
            InitListView();
        }

        #endregion

        public TypifiedPath GetPath()
        {
            return m_InputPath;
        }

        public void SetPath(TypifiedPath value)
        {
            m_InputPath = value;
        }

        public MetaDataset GetMetaDataset()
        {
            return m_metaDataset;
        }

        public void SetMetaDataset(MetaDataset value)
        {
            m_metaDataset = value;
        }

        private void InitListView()
        {
            fileGrid.SetItemType(typeof(InputFileListItem));
            fileGrid.SetSearchText(ResourceStrings.ResolveString(548604987));
            // Existing columns are cleared, so the four added below, 250, 50, 100 and 150 wide,
            // are the only ones.
            fileGrid.Columns.Clear();
            fileGrid.AddColumn(ResourceStrings.ResolveString(548576951), ResourceStrings.ResolveString(548604987), 250, TextAlignment.Left, ResourceStrings.ResolveString(548603789));
            fileGrid.AddColumn(ResourceStrings.ResolveString(548576675), ResourceStrings.ResolveString(548576600), 50, TextAlignment.Left, string.Empty);
            fileGrid.AddColumn(ResourceStrings.ResolveString(548576584), ResourceStrings.ResolveString(548576637), 100, TextAlignment.Right, ResourceStrings.ResolveString(548576584));
            fileGrid.AddColumn(ResourceStrings.ResolveString(548576623), ResourceStrings.ResolveString(548576539), 150, TextAlignment.Left, ResourceStrings.ResolveString(548576521));
            fileGrid.CellContextMenu = m_ContextMenu;
        }
        #region Properties

        /// <summary>
        /// Gets the data definition.
        /// </summary>
        public InputFileDefinition GetDefinition()
        {
            return m_definition;
        }

        /// <summary>
        /// Sets the data definition.
        /// </summary>
        public void SetDefinition(InputFileDefinition definition)
        {
            // If the same instance is assigned again, SetUi is skipped, so the controls are not
            // reset to the definition's stored values and uncommitted text in the search box is
            // kept.
            if( m_definition == definition )
                return;

            m_definition = definition;
            SetUi();
        }
        #endregion

        #region Methods

        private void SetUi()
        {
            SetSearchString(m_definition.SearchString);
            // The stored extension gets the prefix added when it does not already start with it,
            // before it is selected in the extension box.
            SetSelectedExtension(StringUtil.PrependIfNotStartsWith(m_definition.SearchExtension, ResourceStrings.ResolveString(548576570)));
            SetSearchMode(m_definition.SearchMode);
            ShowHideExtensions();
            RaiseListDetails();
        }

        private void ShowHideExtensions()
        {
            // The extension hint and box are visible only in Files mode.
            WpfUtil.SetVisibility(GetSearchMode() == InputFileSearchMode.Files, extensionHint, extensionBox);
        }

        private void RaiseListDetails()
        {
            // Picks one of three label texts by the integer value of the current mode.
            modeLabel.Text =
                    HelperUtil.Choose(
                    (int)GetSearchMode(),
                    ResourceStrings.ResolveString(548628156),
                    ResourceStrings.ResolveString(548576562),
                    ResourceStrings.ResolveString(548576547));
        }

        /// <summary>
        /// Fills the file list with the files the definition finds.
        /// </summary>
        public void RefreshFileList()
        {
            try
            {
                // The list is cleared first, so a missing definition or path, or a failure, never
                // leaves rows from an earlier search.
                m_inputFileList.Clear();
                
                if ( m_definition != null  && m_InputPath != null && !string.IsNullOrWhiteSpace(m_InputPath.Value))
                {
                    // Without a saved project file path, a relative input path cannot be resolved.
                    // The exception is caught below and its message is shown in errorBlock.
                    if (string.IsNullOrEmpty(Global.Project.FilePath) && m_InputPath.IsRelativePath(Global.Module.Parameters, m_metaDataset))
                    {
                        throw new Exception(ResourceStrings.ResolveString(548575750));
                    }

                    // Each path returned by FindFiles becomes a row with its full name, size and
                    // last write time. A file that has vanished makes FileInfo.Length throw, which
                    // leads to the catch below.
                    foreach (string file in InputFileDefinition.FindFiles(m_InputPath.GetAbsolutePathValue(Global.Project, Global.Module.Parameters, m_metaDataset), GetSearchString(), GetSelectedExtension(), GetSearchMode()))
                    {
                        FileInfo fi = new FileInfo(file);
                        m_inputFileList.Add(new InputFileListItem(fi.FullName, fi.Length, fi.LastWriteTime));
                    }
                }    
                // The grid gets the list even when it is empty, so the count then reads as zero.
                fileGrid.SetItems(m_inputFileList);

                countLabel.Text = ContractsUtil.QuantityString(m_inputFileList.Count, ResourceStrings.ResolveString(548655183)) + ResourceStrings.ResolveString(548654832);
                // Hide error message if visible (in case of successful sync after error)
                WpfUtil.SetVisibility(false, errorBlock);
            }
            catch (Exception ex)
            {
                // On failure the grid is emptied, the count is cleared and the message stays
                // visible until a later successful refresh hides it.
                fileGrid.SetItems(null);
                fileGrid.ApplyOptions(false,true);
                countLabel.Text = string.Empty;
                errorBlock.Text = ex.Message;
                WpfUtil.SetVisibility(true, errorBlock);
            }
        }

        public string GetExtensionList()
        {
            return m_extensions;
        }

        /// <summary>
        /// Sets the extensions offered for selection.
        /// </summary>
        /// <param name="value">The extensions, separated by semicolons.</param>
        public void SetExtensionList(string value)
        {
            m_extensions = value;
            // The text is split on ';' and one extra entry is put first. For example, "a;b" gives
            // the entry followed by "a" and "b", and an empty string gives the entry followed by
            // one empty item.
            List<string> uiValues =  m_extensions.Split(';').ToList();
            uiValues.Insert(0, ResourceStrings.ResolveString(548576470));
            // The handler is detached while the items are replaced and the index is reset to 0, so
            // refilling the box does not trigger a refresh. It is attached again afterwards.
            extensionBox.SelectionChanged -= ExtensionSelectionChanged;
            extensionBox.ItemsSource = uiValues;
            extensionBox.SelectedIndex = 0;
            extensionBox.SelectionChanged += ExtensionSelectionChanged;
        }

        /// <summary>
        /// The current search string for the definition.
        /// </summary>
        private string GetSearchString()
        {
            return searchBox.Text;
        }

        /// <summary>
        /// Sets the current search string for the definition.
        /// </summary>
        /// <param name="value"></param>
        private void SetSearchString(string value)
        {
            searchBox.Text = value;
        }

        public string GetSelectedExtension()
        {
            // Returns null when nothing is selected.
            return extensionBox.SelectedValue?.ToString();
        }

        public void SetSelectedExtension(string value)
        {
            extensionBox.SelectedValue = value;
        }

        public InputFileSearchMode GetSearchMode()
        {
            // The selector's index is cast straight to the enum, so the order of the options must
            // match the enum values.
            return (InputFileSearchMode)modeSelector.SelectedOptionIndex;
        }

        public void SetSearchMode(InputFileSearchMode value)
        {
            modeSelector.SelectedOptionIndex = (int)value;
        }
        
        public bool CommitToDefinition()
        {
            // Only the search string and extension are copied here, because the mode was already
            // written in DefinitionModified. The method returns true in every case.
            GetDefinition().SearchString= searchBox.Text;
            GetDefinition().SearchExtension = GetSelectedExtension();
            
            return true;
        }

        private void DefinitionModified(object sender, EventArgs e)
        {
            // The mode goes to the definition at once, and then the extension visibility, the mode
            // label and the list are updated in that order.
            GetDefinition().SearchMode = GetSearchMode();
            ShowHideExtensions();
            RaiseListDetails();
            RefreshFileList();
        }

        private void TextBoxChanged(object sender, TextChangedEventArgs e)
        {
            RefreshFileList();
        }

        private void ExtensionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshFileList();
        }
        #endregion
        
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The menu item is looked up by name in the context menu's logical tree.
            MenuItem m = LogicalTreeHelper.FindLogicalNode(m_ContextMenu, ResourceStrings.ResolveString(548576460)) as MenuItem;
            // Enabled only when a file row is selected in the grid; with an empty list nothing
            // qualifies.
            m.IsEnabled = fileGrid.GetSelectedItem() is InputFileListItem;
        }

        private void m_ContextMenuFileOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            OpenInputFile();
        }
        
        private void OpenInputFile()
        {
            try
            {
                // Nothing happens when no row is selected.
                var inputItem = fileGrid.GetSelectedItem() as InputFileListItem;
                if (inputItem != null)
                {
                    // The file is checked again because it may have been removed since the list
                    // was built. The exception ends in the error dialog below.
                    if (!System.IO.File.Exists(inputItem.FilePath))
                        throw new Exception(ResourceStrings.ResolveString(548576506) + inputItem.FilePath + ResourceStrings.ResolveString(548576410));

                    // With UseShellExecute set, the file opens in the application associated with
                    // its type.
                    var psi = new ProcessStartInfo {FileName = inputItem.FilePath, UseShellExecute = true};
                    Process.Start(psi);
                }
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548576401) + ex.Message, this);
            }
        }

        /// <summary>
        /// The menu is looked up in the resources on every access, and FindResource throws if the
        /// key is not found.
        /// </summary>
        private ContextMenu m_ContextMenu => (ContextMenu) FindResource(ResourceStrings.ResolveString(548576416));
    }
}
