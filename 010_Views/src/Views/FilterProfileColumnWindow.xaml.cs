/*
 * Tool window that points an editor page at one column of a transformation's first output, with a
 * single shared instance held by AppServices. Open reuses that instance through ShowFor or builds
 * a new one owned by the main window. ApplyState stores the table, transformation and column,
 * validates them, and shows either the error panel or the column selector and tabs. It then hands
 * the column to the current page. SwitchPage picks the current IFilterHost from the selected tab
 * and, on the first tab, from the mode selector. It moves the completion handler to the new page
 * so that a finished page closes the window. Window placement is restored on construction and
 * saved after closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class FilterProfileColumnWindow : Window
    {
        private Table table;
        private ActionBase transformation;
        /// <summary>
        /// Null until SwitchPage first picks a page; until then, UpdateCurrentPage and Apply do
        /// nothing.
        /// </summary>
        private IFilterHost currentPage;
        /// <summary>
        /// Starts empty, so ApplyState reports an error when no column is supplied.
        /// </summary>
        private string columnName = string.Empty;

        public FilterProfileColumnWindow()
        {
            InitializeComponent();
            // Order matters: indices 0, 1 and 2 map to optionPanelOne, optionPanelTwo and
            // optionPanelThree in SwitchPage.
            modeSelector.AddItems(new string[] { StringTable.Lookup(1419728321), StringTable.Lookup(1419728337), StringTable.Lookup(1419640890) });
        }

        public FilterProfileColumnWindow(Table table, ActionBase transformation, string columnName) : this()
        {
            // Registers this as the shared instance that Open reuses and OnClosing clears.
            AppServices.SetProfileColumnWindow(this);
            RestorePlacement();
            SetTable(table);
            SetTransformation(transformation);
            ColumnName = columnName;
            modeSelector.SetSelectedIndex(0);
            ApplyState(GetTable(), GetTransformation(), ColumnName);
        }

        public Table GetTable()
        {
            return table;
        }

        public void SetTable(Table value)
        {
            table = value;
        }

        public ActionBase GetTransformation()
        {
            return transformation;
        }

        public void SetTransformation(ActionBase value)
        {
            transformation = value;
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        /// <summary>
        /// Only when the cell-format page is current is its editor refreshed on reactivation.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (currentPage is CellFormatPanel)
            {
                ((CellFormatPanel)currentPage).RefreshEditor();
            }
            base.OnActivated(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The current page's pending work is cancelled, and the shared reference is cleared
            // before closing, so a later Open builds a new window instead of reusing this one.
            currentPage?.CancelPending();
            AppServices.SetProfileColumnWindow(null);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Placement is saved after the window has fully closed, into the same setting
            // RestorePlacement reads.
            SavePlacement();
            base.OnClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            base.OnKeyDown(e);
        }

        public void ApplyState(Table table, ActionBase transformation, string columnName)
        {
            SetTable(table);
            SetTransformation(transformation);
            ColumnName = columnName;
            errorPanel.ErrorText = string.Empty;
            // Checks run in order and only the first failure is reported: missing column name,
            // then missing transformation, then an uncalculated first output.
            if (string.IsNullOrEmpty(ColumnName))
            {
                errorPanel.ErrorText = StringTable.Lookup(1419728348);
            }
            else if (GetTransformation() == null)
            {
                errorPanel.ErrorText = StringTable.Lookup(1419728383);
            }
            else if (!MetaDataset.IsCalculated(GetTransformation().FirstOutput))
            {
                errorPanel.ErrorText = StringTable.Lookup(1419728282);
            }
            if (string.IsNullOrEmpty(errorPanel.ErrorText))
            {
                // The handler is detached while the combo is filled, so Initialize's selection
                // change does not trigger ColumnComboBox_SelectionChanged and an extra page
                // reload; it is reattached afterwards.
                columnComboBox.SelectionChanged -= new SelectionChangedEventHandler(ColumnComboBox_SelectionChanged);
                columnComboBox.Initialize((IEnumerable<string>)GetTransformation().FirstOutput.Dataset.FieldNames, columnName);
                columnComboBox.SelectionChanged += new SelectionChangedEventHandler(ColumnComboBox_SelectionChanged);
                WpfUtil.SetVisibility(false, new UIElement[] { errorPanel });
                WpfUtil.SetVisibility(true, new UIElement[] { selectionLabel, columnComboBox, editorTabs });
            }
            else
            {
                // On error the combo is emptied and the selector and tabs are hidden.
                columnComboBox.Clear();
                WpfUtil.SetVisibility(true, new UIElement[] { errorPanel });
                WpfUtil.SetVisibility(false, new UIElement[] { selectionLabel, columnComboBox, editorTabs });
            }
            // Runs in both branches; UpdateCurrentPage skips only a null transformation, so a page
            // still receives an uncalculated output.
            UpdateCurrentPage();
        }

        private void UpdateCurrentPage()
        {
            // Guards the FirstOutput read below.
            if (GetTransformation() == null)
            {
                return;
            }
            currentPage?.LoadColumn(GetTable(), GetTransformation().FirstOutput, ColumnName);
        }

        public void ShowFor(Table table, ActionBase transformation, string columnName)
        {
            // Shows the existing instance first, then replaces its state with the new target.
            Show();
            SetTable(table);
            SetTransformation(transformation);
            ColumnName = columnName;
            ApplyState(GetTable(), GetTransformation(), ColumnName);
        }

        private void SwitchPage()
        {
            // The old page is cancelled and its handler removed, so only the current page can
            // close the window; removal with a fresh delegate works because delegates compare by
            // target and method.
            currentPage?.CancelPending();
            if (currentPage != null)
            {
                currentPage.RemoveChangedHandler(new EventHandler(OnPageCompleted));
            }
            // On the first tab, the mode index chooses which of the three option panels is visible
            // and current; each other tab maps to one panel.
            if (editorTabs.SelectedItem == firstTab)
            {
                WpfUtil.SetVisibility(modeSelector.GetSelectedIndex() == 0, new UIElement[] { optionPanelOne });
                WpfUtil.SetVisibility(modeSelector.GetSelectedIndex() == 1, new UIElement[] { optionPanelTwo });
                WpfUtil.SetVisibility(modeSelector.GetSelectedIndex() == 2, new UIElement[] { optionPanelThree });
                if (modeSelector.GetSelectedIndex() == 0)
                {
                    currentPage = optionPanelOne;
                }
                else if (modeSelector.GetSelectedIndex() == 1)
                {
                    currentPage = optionPanelTwo;
                }
                else
                {
                    // Any mode index other than 0 or 1 selects the third panel.
                    currentPage = optionPanelThree;
                }
            }
            else if (editorTabs.SelectedItem == secondTab)
            {
                currentPage = secondPanel;
            }
            else if (editorTabs.SelectedItem == thirdTab)
            {
                currentPage = thirdPanel;
            }
            else if (editorTabs.SelectedItem == fourthTab)
            {
                currentPage = fourthPanel;
            }
            if (currentPage != null)
            {
                currentPage.AddChangedHandler(new EventHandler(OnPageCompleted));
            }
            // The newly chosen page loads the current column immediately.
            UpdateCurrentPage();
        }

        private void EditorTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SwitchPage();
        }

        private void ModeSelector_Changed(object sender, EventArgs e)
        {
            SwitchPage();
        }

        private void ColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's selected value becomes the column, and the current page reloads for it.
            ColumnName = columnComboBox.SelectedValue;
            UpdateCurrentPage();
        }

        /// <summary>
        /// Applying requires a current page, a valid column selection and the page's own IsValid,
        /// in that order; a page that then raises its changed event closes the window through
        /// OnPageCompleted.
        /// </summary>
        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage == null)
            {
                return;
            }
            if (!columnComboBox.ValidateSelection(StringTable.Lookup(1419664905), null))
            {
                return;
            }
            if (!currentPage.IsValid())
            {
                return;
            }
            currentPage.Apply();
        }

        private void OnPageCompleted(object sender, EventArgs e)
        {
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RestorePlacement()
        {
            WindowPlacement.Restore(this, AppServices.GetSettings().FilterProfileColumnWindowLocationAndSize, true);
        }

        private void SavePlacement()
        {
            WindowPlacement.Save(this, AppServices.GetSettings().FilterProfileColumnWindowLocationAndSize);
        }

        public static void Open(Table table, ActionBase transformation, string columnName)
        {
            // An open window is retargeted rather than duplicated.
            if (AppServices.GetProfileColumnWindow() != null)
            {
                AppServices.GetProfileColumnWindow().ShowFor(table, transformation, columnName);
                return;
            }
            // The constructor registers the new window with AppServices before it is shown.
            new FilterProfileColumnWindow(table, transformation, columnName) { Owner = (Window)AppServices.GetMainWindow() }.Show();
        }

        public static void CloseExisting()
        {
            if (AppServices.GetProfileColumnWindow() != null)
            {
                AppServices.GetProfileColumnWindow().Close();
                AppServices.SetProfileColumnWindow(null);
            }
        }
    }
}
