/*
 * Finds the project's transformations that match a typed text, either by column name or by note,
 * and lists them in a grid; the selected row can be opened in the shared details window.
 * AppActions tracks at most one instance: the constructor registers itself, OpenOrShowForColumn
 * reuses that instance, and OnClosing clears the registration. The window's size, location and
 * grid column widths are read from the options when it is built and written back when it has
 * closed.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;

    /// <summary>Interaction logic for FindTransformationsWindow.xaml</summary>
    internal sealed partial class FindTransformationsWindow : Window
    {
        /// <summary>Initializes a new instance of the <see cref="FindTransformationsWindow"/> class.</summary>
        /// <param name="columnName">The column name.</param>
        public FindTransformationsWindow(string columnName)
        {
            // Controls must exist before the grid columns, saved placement and focus are applied
            // below. Registering here lets later OpenOrShowForColumn calls reuse this instance.
            this.InitializeComponent();
            AppActions.SetActiveFindTransformationsWindow(this);
            this.Owner = (Window)AppActions.GetMainWindow();
            this.InitializeGrid();
            this.LoadWindow();
            this.ColumnNameBox.Focus();
            // A search runs at once only when a column name was given. With null or empty text the
            // window opens with an empty grid.
            if (!string.IsNullOrEmpty(columnName))
            {
                this.ColumnName = columnName;
                this.Search();
            }
        }

        /// <summary>
        /// Shows the window for a column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public void ShowForColumn(string columnName)
        {
            // Used on a window that already exists. Search still returns without touching the grid
            // when the new name is blank, so the previous results stay listed.
            this.Show();
            this.ColumnName = columnName;
            this.Search();
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName
        {
            get
            {
                return this.ColumnNameBox.Text;
            }

            set
            {
                this.ColumnNameBox.Text = value;
            }
        }

        /// <summary>Shows the active window for a column, or opens a new one.</summary>
        /// <param name="columnName">Name of the column.</param>
        public static void OpenOrShowForColumn(string columnName)
        {
            if (AppActions.GetActiveFindTransformationsWindow() != null)
            {
                AppActions.GetActiveFindTransformationsWindow().ShowForColumn(columnName);
                return;
            }

            var window = new FindTransformationsWindow(columnName);
            window.Show();
        }

        /// <summary>
        /// Called when [closing].
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The registration is cleared before the base call, so the next OpenOrShowForColumn
            // builds a new window instead of reusing this one.
            AppActions.SetActiveFindTransformationsWindow(null);
            base.OnClosing(e);
        }

        /// <summary>Called when the <see cref="E:System.Windows.Window.Closed" /> event occurs.</summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            // Writes placement and column widths into the same option entries that LoadWindow
            // reads, so the next instance opens as this one was left.
            this.SaveWindow();
            base.OnClosed(e);
        }

        private void SearchTransformationsButton_Click(object sender, RoutedEventArgs e)
        {
            this.Search();
        }

        private void ShowDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowDetails();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void InitializeGrid()
        {
            // Four columns are added in the same order as the first four tuple items that FillGrid
            // builds: type image, name, table and note.
            this.TransformationGrid.AddColumn(false, false, true, false, false, false, "Type", "Type", 24, VerticalAlignment.Center, null);
            this.TransformationGrid.AddColumn("Name", 240, "Name", null, null, HorizontalAlignment.Left, true);
            this.TransformationGrid.AddColumn("Table", 100, "Table", null, null, HorizontalAlignment.Left, true);
            this.TransformationGrid.AddColumn("Note", 150, "Note", null, null, HorizontalAlignment.Left, true);
        }

        /// <summary>Searches the transformations.</summary>
        public void Search()
        {
            // Blank or whitespace-only text ends the search without changing the grid. The search
            // button's enabled state uses the same test.
            if (string.IsNullOrWhiteSpace(this.ColumnName))
            {
                return;
            }

            // Match mode index 0 searches by column name and any other index searches by note,
            // both over the current project. For example, index 1 with the text Total lists what
            // FindTransformationsByNote returns for Total.
            var columnNames =
                this.MatchModeBox.SelectedIndex == 0
                    ? MorphUtil.FindTransformationsByColumnName(AppActions.GetProject(), this.ColumnName)
                    : MorphUtil.FindTransformationsByNote(AppActions.GetProject(), this.ColumnName);

            this.FillGrid(columnNames);
        }

        private void ShowDetails()
        {
            // Rows are always the tuples that FillGrid builds, so the cast holds, and Item5 is the
            // transformation itself. Null means no row is selected, which a double click or the
            // Return key can reach even while the details button is disabled.
            var tuple = (Tuple<ImageSource, string, string, string, TransformationBase>)this.TransformationGrid.SelectedItem;
            if (tuple == null)
            {
                return;
            }

            AppActions.GetTransformationDetailsWindow().Update(tuple.Item5);
        }

        private void FillGrid(List<TransformationBase> transformations)
        {
            var rows = new List<Tuple<ImageSource, string, string, string, TransformationBase>>();

            foreach (var t in transformations)
            {
                // The note's Constants.VbLf sequences are swapped for Constants.VbCrLf for display
                // only. The transformation is kept as the last item so ShowDetails can pass it on
                // without another lookup.
                var tuple = new Tuple<ImageSource, string, string, string, TransformationBase>(
                    ImageProvider.GetImageSource(t),
                    t.LongDisplayName,
                    t.Table.Name,
                    t.Note.Replace(Constants.VbLf, Constants.VbCrLf),
                    t);

                rows.Add(tuple);
            }

            this.TransformationGrid.ItemsSource = rows;
        }

        private void ColumnNameTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the button in step with Search's guard, so the button never starts a search
            // that would return at once.
            this.SearchButton.IsEnabled = !string.IsNullOrWhiteSpace(this.ColumnName);
        }

        private void TrasformationsGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Return in this handler reruns the search, while the PreviewKeyUp handler below
            // treats Return as a request for details.
            if (e.Key == Key.Return)
            {
                this.Search();
            }
        }

        private void TrasformationsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowTransformationButton.IsEnabled = this.TransformationGrid.SelectedItem != null;
        }

        private void TrasformationsGrid_MouseDoubleClick(object sender, ItemEventArgs e)
        {
            this.ShowDetails();
        }

        private void TrasformationsGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.ShowDetails();
            }
        }

        private void LoadWindow()
        {
            WindowPlacement.LoadSizeAndLocation(this, AppActions.GetOptions().FindTransformationsWindowLocationAndSize, true);
            WindowPlacement.LoadColumnWidths(this.TransformationGrid, AppActions.GetOptions().FindTransformationsWindowColumnWidths);
        }

        private void SaveWindow()
        {
            WindowPlacement.SaveSizeAndLocation(this, AppActions.GetOptions().FindTransformationsWindowLocationAndSize);
            WindowPlacement.SaveColumnWidths(this.TransformationGrid, AppActions.GetOptions().FindTransformationsWindowColumnWidths);
        }
    }
}
