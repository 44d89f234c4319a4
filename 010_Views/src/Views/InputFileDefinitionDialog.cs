using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// The multi-file dialog of the input file box (InputFileDefinitionEditor): edits the two folder modes of an
    /// InputFileDefinition, MultipleSelect (the folder and the files chosen in it) and MultipleSearch (the folder, the
    /// search string, one of the box's search extensions and the search mode), and IncludeFilePaths. The definition
    /// changes only when the user confirms.
    /// </summary>
    internal sealed class InputFileDefinitionDialog : DialogWindowBase
    {
        private readonly InputFileDefinition mDefinition;
        private readonly RadioButton mSelectModeButton = new RadioButton { Content = "Select files in the folder", Margin = new Thickness(0, 0, 12, 0) };
        private readonly RadioButton mSearchModeButton = new RadioButton { Content = "Search files in the folder" };
        private readonly TypifiedFolderPathControl mFolderPathControl = new TypifiedFolderPathControl { Width = 420 };
        private readonly ListBox mFileList = new ListBox { SelectionMode = SelectionMode.Multiple, Height = 200 };
        private readonly StackPanel mSearchPanel = new StackPanel();
        private readonly TextBox mSearchStringBox = new TextBox();
        private readonly ComboBox mSearchExtensionBox = new ComboBox();
        private readonly ComboBox mSearchModeBox = new ComboBox();
        private readonly CheckBox mIncludeFilePathsBox = new CheckBox { Content = "Include file paths", Margin = new Thickness(0, 8, 0, 0) };
        private readonly List<string> mSearchExtensions;

        private InputFileDefinitionDialog(InputFileDefinition definition, string searchExtensions)
        {
            // Built in code, so the initialization that a page's InitializeComponent marks is marked here: EndInit
            // runs DialogWindowBase.OnInitialized (size to content, no resize, owner, centring).
            BeginInit();
            mDefinition = definition;
            Title = "Input files";
            // The box hands its extensions as one string ("csv;tsv", ".sas7bdat", "*.xls?"); each becomes a "*.ext"
            // pattern, the form InputFileDefinition.FindFiles reads, after the "all files" value.
            mSearchExtensions = new List<string> { Constants.SearchExtensionAll };
            foreach (string extension in (searchExtensions ?? string.Empty).Split(';'))
            {
                string pattern = ToPattern(extension);
                if (pattern.Length > 0 && !mSearchExtensions.Contains(pattern))
                    mSearchExtensions.Add(pattern);
            }
            if (!string.IsNullOrEmpty(definition.SearchExtension) && !mSearchExtensions.Contains(definition.SearchExtension))
                mSearchExtensions.Add(definition.SearchExtension);

            // The folder control edits the path it is given, so it works on a copy until OK.
            mFolderPathControl.ProjectFilePath = definition.Action?.Module?.Project?.FilePath ?? string.Empty;
            mFolderPathControl.SetTypifiedPathWithColumnNames(definition.FolderPath.Clone(), definition.Action?.FirstInput);
            mFolderPathControl.ValueChanged += (sender, e) => RefreshFileList(GetSelectedFileNames());
            mFolderPathControl.TypeChanged += (sender, e) => RefreshFileList(GetSelectedFileNames());

            mSearchStringBox.Text = definition.SearchString;
            mSearchExtensionBox.ItemsSource = mSearchExtensions;
            mSearchExtensionBox.SelectedItem = string.IsNullOrEmpty(definition.SearchExtension) ? Constants.SearchExtensionAll : definition.SearchExtension;
            // The items follow the order of InputFileSearchMode, so the index is the mode.
            mSearchModeBox.ItemsSource = LocalizedEnumUtil.GetEnumDescriptions<InputFileSearchMode>();
            mSearchModeBox.SelectedIndex = (int)definition.SearchMode;
            mIncludeFilePathsBox.IsChecked = definition.IncludeFilePaths;

            mSearchModeButton.IsChecked = definition.Mode == InputFileDefinitionMode.MultipleSearch;
            mSelectModeButton.IsChecked = !mSearchModeButton.IsChecked.Value;
            mSelectModeButton.Checked += (sender, e) => ShowModePanels();
            mSearchModeButton.Checked += (sender, e) => ShowModePanels();

            RefreshFileList(definition.FileNames);
            Content = CreateLayout();
            ShowModePanels();
            EndInit();
        }

        /// <summary>
        /// Shows the dialog for the definition's folder modes; on OK writes the values into the definition and
        /// answers true, on Cancel leaves it unchanged and answers false.
        /// </summary>
        public static bool Edit(InputFileDefinition definition, string searchExtensions, Window owner)
        {
            var dialog = new InputFileDefinitionDialog(definition, searchExtensions);
            if (owner != null)
                dialog.Owner = owner;
            if (dialog.ShowDialog() != true)
                return false;
            dialog.WriteDefinition();
            return true;
        }

        private UIElement CreateLayout()
        {
            var modePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            modePanel.Children.Add(mSelectModeButton);
            modePanel.Children.Add(mSearchModeButton);

            mSearchPanel.Children.Add(new TextBlock { Text = "Search string", Margin = new Thickness(0, 8, 0, 2) });
            mSearchPanel.Children.Add(mSearchStringBox);
            mSearchPanel.Children.Add(new TextBlock { Text = "Extension", Margin = new Thickness(0, 8, 0, 2) });
            mSearchPanel.Children.Add(mSearchExtensionBox);
            mSearchPanel.Children.Add(new TextBlock { Text = "Search mode", Margin = new Thickness(0, 8, 0, 2) });
            mSearchPanel.Children.Add(mSearchModeBox);

            mFileList.Margin = new Thickness(0, 8, 0, 0);

            var okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += (sender, e) => DialogResult = true;
            var cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            buttonPanel.Children.Add(okButton);
            buttonPanel.Children.Add(cancelButton);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(modePanel);
            panel.Children.Add(new TextBlock { Text = "Folder", Margin = new Thickness(0, 0, 0, 2) });
            panel.Children.Add(mFolderPathControl);
            panel.Children.Add(mFileList);
            panel.Children.Add(mSearchPanel);
            panel.Children.Add(mIncludeFilePathsBox);
            panel.Children.Add(buttonPanel);
            return panel;
        }

        private void ShowModePanels()
        {
            bool search = mSearchModeButton.IsChecked == true;
            mFileList.Visibility = search ? Visibility.Collapsed : Visibility.Visible;
            mSearchPanel.Visibility = search ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Lists the files of the folder that match the box's extensions, plus the given names (kept chosen, even
        /// when the folder cannot be read now, so that OK does not drop them).
        /// </summary>
        private void RefreshFileList(IEnumerable<string> selectedNames)
        {
            var selected = selectedNames.ToList();
            var names = new List<string>();
            try
            {
                var module = mDefinition.Action?.Module;
                string folder = mFolderPathControl.TypifiedPath?.GetAbsolutePathValue(module?.Project, module?.Parameters, mDefinition.Action?.FirstInput);
                if (!string.IsNullOrEmpty(folder) && System.IO.Directory.Exists(folder))
                {
                    // With only the "all files" value every file is listed; otherwise those of the box's extensions.
                    var patterns = mSearchExtensions.Count > 1 ? mSearchExtensions.Skip(1) : mSearchExtensions;
                    foreach (string pattern in patterns)
                        foreach (string file in InputFileDefinition.FindFiles(folder, pattern, pattern, InputFileSearchMode.WildCard))
                            names.Add(System.IO.Path.GetFileName(file));
                }
            }
            catch (Exception)
            {
                // A folder that cannot be resolved or read lists no files; the chosen names stay.
            }
            foreach (string name in selected)
                if (!names.Contains(name, StringComparer.OrdinalIgnoreCase))
                    names.Add(name);
            names = names.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

            mFileList.ItemsSource = names;
            mFileList.SelectedItems.Clear();
            foreach (string name in names)
                if (selected.Contains(name, StringComparer.OrdinalIgnoreCase))
                    mFileList.SelectedItems.Add(name);
        }

        private List<string> GetSelectedFileNames()
        {
            return mFileList.SelectedItems.Cast<string>().ToList();
        }

        private void WriteDefinition()
        {
            mDefinition.Mode = mSearchModeButton.IsChecked == true ? InputFileDefinitionMode.MultipleSearch : InputFileDefinitionMode.MultipleSelect;
            mDefinition.FolderPath = mFolderPathControl.TypifiedPath ?? new TypifiedPath(true);
            if (mDefinition.Mode == InputFileDefinitionMode.MultipleSelect)
            {
                // Kept in the order they are listed.
                var selected = GetSelectedFileNames();
                mDefinition.FileNames = new StringCollection(mFileList.Items.Cast<string>().Where(selected.Contains));
            }
            else
            {
                mDefinition.SearchString = mSearchStringBox.Text;
                mDefinition.SearchExtension = mSearchExtensionBox.SelectedItem as string ?? Constants.SearchExtensionAll;
                mDefinition.SearchMode = (InputFileSearchMode)Math.Max(0, mSearchModeBox.SelectedIndex);
            }
            mDefinition.IncludeFilePaths = mIncludeFilePathsBox.IsChecked == true;
        }

        private static string ToPattern(string extension)
        {
            string value = extension.Trim();
            if (value.Length == 0 || value.StartsWith("*"))
                return value;
            return "*." + value.TrimStart('.');
        }
    }
}
