using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Morph.Filters;
using Morph.Controls.DataGrid;
using System.Collections.Generic;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;

namespace App.Views
{
    /// <summary>
    /// An exploration window dedicated to a <see cref="Dataset"/>.
    /// </summary>
    internal sealed partial class ColumnSelectionDialog : DialogWindowBase
    {
        /// <summary>
        /// If <c>true</c> the exploration is active, i.e. it allows selection operations.
        /// </summary>
        private bool selectionMode;

        /// <summary>
        /// The operation performed in this window.
        /// </summary>
        private ColumnChange selectionResult;

        /// <summary>
        /// The location and size of this window.
        /// </summary>
        private Morph.CSContracts.Configuration.LocationAndSize windowBounds;

        /// <summary>
        /// The current dataset explored by this window.
        /// This dataset cannot be modified since this window only explores.
        /// </summary>
        private Morph.FSContracts.Dataset dataset;

        /// <summary>
        /// The profile data about the current dataset.
        /// </summary>
        private List<Morph.Filters.TableMetadataItem> metadataItems;

        /// <summary>
        /// A dictionary that maps a column name to its profile data.
        /// </summary>
        private Dictionary<string, Morph.Filters.TableMetadataItem> metadataByColumn;

        /// <summary>
        /// The asynchronous calculator of table profiles (missing values, distincts, etc.).
        /// </summary>
        private Morph.FSContracts.Profiling.Domain.FullTableProfileCalculator profileCalculator;

        /// <summary>
        /// Cancellation token that can cancel the asynchronous calculation of profiles.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationSource;

        private readonly System.Windows.Media.Brush textBrush;

        private readonly System.Windows.Media.Brush numberBrush;

        private readonly System.Windows.Media.Brush uniqueBrush;

        private readonly System.Windows.Media.Brush missingBrush;

        private readonly System.Windows.Media.Brush errorBrush;

        /// <summary>
        /// The columns selected in the grid.
        /// </summary>
        private List<string> selectedColumns;

        /// <summary>
        /// Returns <c>true</c> if the exploration is active, i.e. it allows selection operations.
        /// </summary>
        public bool IsSelectionMode()
        {
            return this.selectionMode;
        }

        /// <summary>
        /// Sets the flag for allowing active exploration.
        /// </summary>
        /// <param name="e">The new flag value.</param>
        public void SetSelectionMode(bool e)
        {
            this.selectionMode = e;
        }

        /// <summary>
        /// Returns the columns selected in the grid.
        /// </summary>
        public List<string> GetSelectedColumns()
        {
            return this.selectedColumns;
        }

        /// <summary>
        /// Defines the columns selected in the grid.
        /// </summary>
        /// <param name="e">New value for the columns.</param>
        public void SetSelectedColumns(List<string> e)
        {
            this.selectedColumns = e;
        }

        /// <summary>
        /// Returns the selection operation or <c>null</c> if no operation has been performed.
        /// </summary>
        public ColumnChange GetSelectionResult()
        {
            return this.selectionResult;
        }

        /// <summary>
        /// Sets a new value for the selection operation or <c>null</c> if no operation has been performed.
        /// </summary>
        /// <param name="e">New selection operation.</param>
        private void SetSelectionResult(ColumnChange e)
        {
            this.selectionResult = e;
        }

        /// <summary>
        /// Returns the location and size of this window.
        /// </summary>
        public Morph.CSContracts.Configuration.LocationAndSize GetWindowBounds()
        {
            return this.windowBounds;
        }

        /// <summary>
        /// Sets the location and size of this window.
        /// </summary>
        /// <param name="e">The new location and size.</param>
        private void SetWindowBounds(Morph.CSContracts.Configuration.LocationAndSize e)
        {
            this.windowBounds = e;
        }

        /// <summary>
        /// This method is called when the window has been loaded.
        /// </summary>
        /// <param name="e">The sender of the event. Usually the window.</param>
        /// <param name="s">Event data.</param>
        private void OnWindowLoaded(object e, System.Windows.RoutedEventArgs s)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);

            Morph.CSContracts.Util.WpfUtil.SetVisibility(IsSelectionMode(),
                clearButton, selectionPanel, hintText);

            // In view-only mode the OK button becomes the cancel button, so Esc also triggers it
            // and no selection is offered.
            if (!IsSelectionMode())
            {
                okButton.Content = StringLookup.beh(-1811273886);
                okButton.IsCancel = true;
            }

            // Order matters: FillGrid builds metadataByColumn, which OnProfileCalculated reads, so
            // the calculation must start only after the grid has been built and filled.
            BuildGrid();
            ShowDatasetSize();
            FillGrid();
            StartProfileCalculation();
        }

        /// <summary>
        /// Overridden to code the size control behavior of this window.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing stops the window from following its content, so the user's size stands
            // and the grip can resize it.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Called when this window is closing.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // cancellationSource is still null if the window closes before it has loaded.
            // Cancelling first stops further profile work before the bounds are saved.
            cancellationSource?.Cancel();
            SaveWindowBounds();
            base.OnClosing(e);
        }

        private void OnOkClick(object e, System.Windows.RoutedEventArgs s)
        {
            // Confirming with OK leaves the selection result unset, so the caller gets a null
            // operation but the current column list.
            SetSelectedColumns(CollectSelectedColumns());
            DialogResult = true;
        }

        /// <summary>
        /// Starts the asynchronous calculation of profiles.
        /// </summary>
        private void StartProfileCalculation()
        {
            // Launch calculation of profile
            cancellationSource = new CancellationTokenSource();
            // Start may throw OperationCanceledException when cancellation arrives while it is
            // starting. This is ignored, because only OnClosing cancels the token.
            try
            {
                profileCalculator = new FullTableProfileCalculator(dataset,
                    System.TimeSpan.FromMilliseconds(10));
                // This handler is detached again in OnProfileCalculated once every field has been
                // reported.
                profileCalculator.ProfileCalculated +=
                    new Morph.FSContracts.Profiling.Domain.ProfileCalculatedEventHandler(OnProfileCalculated);
                profileCalculator.Start(cancellationSource.Token);
            }
            catch (System.OperationCanceledException) { }
        }

        /// <summary>
        /// It is called when the calculation of some profiles has just finished.
        /// </summary>
        /// <param name="e">The sender of the event.</param>
        /// <param name="s">Event data.</param>
        private void OnProfileCalculated(object e, Morph.FSContracts.Profiling.Domain.ProfileCalculatedEventArgs s)
        {
            // The metadata items are written on the dispatcher thread, so the grid never draws or
            // reads a row while it is being written.
            this.Dispatcher.Invoke(() =>
            {
            foreach (Morph.FSContracts.Field field in s.CalculatedFields)
            {
                // Fields without a grid row, or without a profile yet, are skipped and their rows
                // stay uncalculated.
                if (metadataByColumn.ContainsKey(field.Name))
                {
                    Morph.Filters.TableMetadataItem md = metadataByColumn[field.Name];
                    if ((md != null) && field.Column.Profile.IsSome())
                    {
                        Morph.FSContracts.ColumnProfile p = field.Column.Profile.Value;
                        md.IsCalculated = true;
                        md.Count = field.Column.Length;
                        md.UniqueCount = p.UniqueCount;
                        md.MaxCount = p.MaxCount;
                        md.TextCount = p.TextCount;
                        md.NumCount = p.NumCount;
                        md.IntegerCount = p.IntegerCount;
                        md.NonIntegerCount = p.NonIntegerCount;
                        md.DateCount = p.DateCount;
                        md.DateTimeCount = p.DateTimeCount;
                        md.NullCount = p.NullCount;
                        md.ErrorCount = p.ErrorCount;

                        // The number range is cleared when the column holds no numbers, so the
                        // grid shows no range taken from an empty set. The text lengths below
                        // follow the same rule.
                        if (md.NumCount > 0)
                        {
                            md.MinNumber = p.MinNumber;
                            md.MaxNumber = p.MaxNumber;
                        }
                        else
                        {
                            md.MinNumber = null;
                            md.MaxNumber = null;
                        }

                        if (md.TextCount > 0)
                        {
                            md.MinTextLength = p.MinTextLength;
                            md.MaxTextLength = p.MaxTextLength;
                        }
                        else
                        {
                            md.MinTextLength = null;
                            md.MaxTextLength = null;
                        }

                        md.NumSum = p.NumSum;
                        md.NumAvg = p.NumAvg;

                        // Calculate runs after every count is copied, so anything it derives sees
                        // the complete profile.
                        md.Calculate();
                    }
                }
            }
            });

            // WPF controls may only be touched on their dispatcher thread. Invoke also blocks the
            // raising thread until the update is done.
            this.Dispatcher.Invoke(() =>
            {
                int nf = dataset.Fields.Length;
                // With no fields the division is never reached and the else branch runs.
                if (s.CalculatedCount < nf)
                {
                    // The share of finished fields: for example, 3 of 12 gives 25.
                    double curPercentage = (s.CalculatedCount * 100) / nf;
                    // Progress only moves forward. A batch reporting a lower count leaves the bar
                    // and text unchanged.
                    if (progressBar.Value < curPercentage)
                    {
                        progressBar.Value = curPercentage;

                        progressBar.Text = string.Format(
                            StringLookup.beh(-1811241799),
                            s.CalculatedCount,
                            nf);

                        Morph.CSContracts.Util.WpfUtil.SetVisibility(true, progressText, progressBar);

                        metadataGrid.wer(false);
                    }
                }
                else
                {
                    // Removing a newly created delegate works because delegates compare equal by
                    // target and method. After this, no further batches reach this window.
                    profileCalculator.ProfileCalculated -=
                        new Morph.FSContracts.Profiling.Domain.ProfileCalculatedEventHandler(OnProfileCalculated);
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, progressText, progressBar);

                    metadataGrid.wer(true);
                }

                metadataGrid.ajgh();
            });
        }

        /// <summary>
        /// Shows the number of rows and columns of the current dataset.
        /// </summary>
        private void ShowDatasetSize()
        {
            rowCountText.Text = dataset.Length.ToString();
            columnCountText.Text = dataset.Fields.Length.ToString();
        }

        /// <summary>
        /// Builds the grid containing the selectable profile data.
        /// </summary>
        private void BuildGrid()
        {
            this.metadataGrid.dje_z26WPZYSTF26V64Q_ejd = IsSelectionMode();
            this.metadataGrid.dje_zAX6G65FK_ejd = IsSelectionMode() ? 21 : 19;
            this.metadataGrid.wef(typeof(Morph.Filters.TableMetadataItem));

            this.metadataGrid.wev(StringLookup.beh(-1811198021));
            // The second argument of each weg call is the property name that the click handler and
            // DrawPercentageBar compare against. Keep all three places in step when adding or
            // renaming a column.
            this.metadataGrid.weg(StringLookup.beh(-1811198044), StringLookup.beh(-1811198021),
                200, TextAlignment.Left, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811241784), StringLookup.beh(-1811241729),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811241751), StringLookup.beh(-1811208014),
                80, TextAlignment.Left, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811261554), StringLookup.beh(-1811241958),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811200802), StringLookup.beh(-1811207981),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811163369), StringLookup.beh(-1811207940),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811152908), StringLookup.beh(-1811241974),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811200945), StringLookup.beh(-1811208162),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811200899), StringLookup.beh(-1811208183),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811246226), StringLookup.beh(-1811208153),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811246211), StringLookup.beh(-1811208137),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811241927), StringLookup.beh(-1811208125),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.weg(StringLookup.beh(-1811241941), StringLookup.beh(-1811208105),
                80, TextAlignment.Right, string.Empty);
            this.metadataGrid.wer(false);

            this.metadataGrid.wfc(OnGridSelectionChanged);
            this.metadataGrid.ajis(new Action<System.Windows.Media.DrawingContext,
                int, int, Rect>(DrawPercentageBar));

            if (IsSelectionMode())
            {
                // Only in selection mode does a click on a statistic cell produce a ColumnChange
                // and close the dialog.
                this.metadataGrid.ajie(new Action(() =>
                {
                    // The click acts only when ajgy() lies in 0..ajgo().Count-1 and ajgw() lies in
                    // 0..ajgu()-1, both ends inclusive, so the indexing below stays in range.
                    if (NumberUtil.IsBetween(metadataGrid.ajgy(),
                        0, metadataGrid.ajgo().Count - 1, true, true)
                        && NumberUtil.IsBetween(metadataGrid.ajgw(),
                        0, metadataGrid.ajgu() - 1, true, true))
                    {
                        var c = (ObjectGridColumn)metadataGrid.ajgo()[metadataGrid.ajgy()];
                        var rt = (Morph.Filters.TableMetadataItem)metadataGrid.weh()[metadataGrid.ajgw()];
                        // Only Ctrl on its own inverts. Ctrl combined with Shift or Alt compares
                        // unequal and gives a direct selection.
                        bool inverted = System.Windows.Input.Keyboard.Modifiers ==
                        System.Windows.Input.ModifierKeys.Control;
                        TableMetadataSelection op = null;

                        // Properties not listed here, such as the first column's, leave op null,
                        // so the click does nothing.
                        string propertyName = c.PropertyName;
                        if (propertyName == StringLookup.beh(-1811241729))
                            op = TableMetadataSelection.Distinct;
                        else if (propertyName == StringLookup.beh(-1811208014))
                            op = TableMetadataSelection.AllUnique;
                        else if (propertyName == StringLookup.beh(-1811241958))
                            op = TableMetadataSelection.Empty;
                        else if (propertyName == StringLookup.beh(-1811207981))
                            op = TableMetadataSelection.Error;
                        else if (propertyName == StringLookup.beh(-1811207940))
                            op = TableMetadataSelection.Text;
                        else if (propertyName == StringLookup.beh(-1811241974))
                            op = TableMetadataSelection.Number;
                        else if (propertyName == StringLookup.beh(-1811208162))
                            op = TableMetadataSelection.Integer;
                        else if (propertyName == StringLookup.beh(-1811208183))
                            op = TableMetadataSelection.NonInteger;
                        else if (propertyName == StringLookup.beh(-1811208153))
                            op = TableMetadataSelection.MaxNumber;
                        else if (propertyName == StringLookup.beh(-1811208137))
                            op = TableMetadataSelection.MinNumber;
                        else if (propertyName == StringLookup.beh(-1811208125))
                            op = TableMetadataSelection.MaxTxtLength;
                        else if (propertyName == StringLookup.beh(-1811208105))
                            op = TableMetadataSelection.MinTxtLength;

                        if (op != null)
                        {
                            SetSelectionResult(new ColumnChange(rt.ColumnName, op,
                            inverted ? TableMetadataSelectionMode.Inverted :
                            TableMetadataSelectionMode.Direct));
                            // The columns are collected before DialogResult is set, because
                            // setting it closes the modal window.
                            SetSelectedColumns(CollectSelectedColumns());
                            DialogResult = true;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Draws extra information in the grid, like the percentages of unique, missing, etc.,
        /// as percentage bars in a grid cell.
        /// </summary>
        /// <param name="dc">Drawing context.</param>
        /// <param name="c">The column of the cell.</param>
        /// <param name="rt">The row of the cell.</param>
        /// <param name="rect">Rectangle that specifies the visual bounds of the cell.</param>
        private void DrawPercentageBar(System.Windows.Media.DrawingContext dc,
            int c, int rt, Rect rect)
        {
            // Only the unique, missing, error, text, number, integer and non-integer columns get a
            // bar. All other columns leave perc null and nothing is drawn.
            ObjectGridColumn gc = (ObjectGridColumn)metadataGrid.ajgo()[c];
            Morph.Filters.TableMetadataItem md =
                (Morph.Filters.TableMetadataItem)metadataGrid.weh()[rt];
            double? perc = null;
            System.Windows.Media.Brush brush = null;

            string propertyName = gc.PropertyName;
            if (propertyName == StringLookup.beh(-1811241729))
            {
                perc = md.UniquesPercentage;
                brush = GetUniqueBrush();
            }
            else if (propertyName == StringLookup.beh(-1811241958))
            {
                perc = md.NullPercentage;
                brush = GetMissingBrush();
            }
            else if (propertyName == StringLookup.beh(-1811207981))
            {
                perc = md.ErrorPercentage;
                brush = GetErrorBrush();
            }
            else if (propertyName == StringLookup.beh(-1811207940))
            {
                perc = md.TextPercentage;
                brush = GetTextBrush();
            }
            else if (propertyName == StringLookup.beh(-1811241974))
            {
                perc = md.NumPercentage;
                brush = GetNumberBrush();
            }
            else if (propertyName == StringLookup.beh(-1811208162))
            {
                perc = md.IntegerPercentage;
                brush = GetNumberBrush();
            }
            else if (propertyName == StringLookup.beh(-1811208183))
            {
                perc = md.NonIntegerPercentage;
                brush = GetNumberBrush();
            }

            // Percentages are fractions of one: an 80-wide cell with perc 0.25 gets a 20-wide bar.
            // Zero or null draws nothing.
            if (perc.HasValue && (perc.Value > 0))
            {
                // This moves the top down by 2 and the bottom up by 2, so the bar keeps clear of
                // the row borders.
                rect.Inflate(0, -2);
                double w = rect.Width * perc.Value;
                // Clamping keeps the bar inside the cell even if perc is above one.
                NumberUtil.MakeBetween(ref w, 0d, rect.Width);
                // The bar is anchored to the right edge: with Left 100, Width 80 and w 20 it spans
                // x 160 to 180.
                dc.DrawRectangle(brush, null, new Rect(rect.Left + rect.Width - w,
                                                       rect.Top,
                                                       w, rect.Height));
            }
        }

        /// <summary>
        /// Fills the grid with profile data.
        /// </summary>
        private void FillGrid()
        {
            metadataItems = new List<TableMetadataItem>();
            for (int i = 0; i <= dataset.Fields.Length - 1; i++)
            {
                metadataItems.Add(new TableMetadataItem(dataset.Fields[i].Name));
            }

            metadataGrid.wei(metadataItems);

            // ToDictionary throws ArgumentException if two fields share a name, so column names
            // must be unique.
            metadataByColumn = metadataItems.ToDictionary(e => e.ColumnName);

            // A null or empty preselection skips this step. Names not found among the fields are
            // ignored.
            if (!CollectionUtil.IsListNullOrEmpty(GetSelectedColumns()))
            {
                for (int i = 0; i <= metadataItems.Count - 1; i++)
                {
                    if (GetSelectedColumns().Contains(metadataItems[i].ColumnName))
                    {
                        metadataGrid.wfd().Add(metadataItems[i]);
                    }
                }

                metadataGrid.ajgh();
            }

            // Called here so the link reflects the preselection just applied.
            UpdateSelectionLink();
        }

        /// <summary>
        /// Collects the names of the columns selected in the grid.
        /// </summary>
        /// <returns>The list of the selected column names.</returns>
        private List<string> CollectSelectedColumns()
        {
            return metadataGrid.wfd().Cast<TableMetadataItem>().Select(e =>
            e.ColumnName).ToList();
        }

        /// <summary>
        /// Handles the clear action on the grid and updates the selection link.
        /// </summary>
        /// <param name="e">The sender of this event.</param>
        /// <param name="s">Data for the event.</param>
        private void OnClearClick(object e, System.Windows.RoutedEventArgs s)
        {
            metadataGrid.wfg();
            UpdateSelectionLink();
        }

        /// <summary>
        /// Shows or hides the selection link according to the grid.
        /// </summary>
        private void UpdateSelectionLink()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(metadataGrid.wfh(), selectionLink);
        }

        /// <summary>
        /// Recalls the location and size of this window
        /// that the user has defined in a previous execution.
        /// </summary>
        private void RestoreWindowBounds()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this,
                GetWindowBounds(), false);
        }

        /// <summary>
        /// Stores the location and size of this window
        /// the user has defined.
        /// </summary>
        private void SaveWindowBounds()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this,
                GetWindowBounds());
        }

        /// <summary>
        /// Returns the brush for displaying the percentage of text values
        /// in a table profile cell.
        /// </summary>
        /// <returns>The brush for displaying.</returns>
        private System.Windows.Media.Brush GetTextBrush()
        {
            return textBrush;
        }

        /// <summary>
        /// Returns the brush for displaying the percentage of numeric values
        /// in a table profile cell.
        /// </summary>
        /// <returns>The brush for displaying.</returns>
        private System.Windows.Media.Brush GetNumberBrush()
        {
            return numberBrush;
        }

        /// <summary>
        /// Returns the brush for displaying the percentage of unique values
        /// in a table profile cell.
        /// </summary>
        /// <returns>The brush for displaying.</returns>
        private System.Windows.Media.Brush GetUniqueBrush()
        {
            return uniqueBrush;
        }

        /// <summary>
        /// Returns the brush for displaying the percentage of missing values
        /// in a table profile cell.
        /// </summary>
        /// <returns>The brush for displaying.</returns>
        private System.Windows.Media.Brush GetMissingBrush()
        {
            return missingBrush;
        }

        /// <summary>
        /// Returns the brush for displaying the percentage of erroneous values
        /// in a table profile cell.
        /// </summary>
        /// <returns>The brush for displaying.</returns>
        private System.Windows.Media.Brush GetErrorBrush()
        {
            return errorBrush;
        }

        /// <summary>
        /// Shows a window to explore the metadata of a dataset, which allows
        /// interactive selections.
        /// </summary>
        /// <param name="ds">The dataset to explore.</param>
        /// <param name="filterableProperties">The columns selected initially in the grid;
        /// receives the columns selected when the window closes with a result.</param>
        /// <param name="op">The resulting operation or <c>null</c> if no operation has been
        /// performed.</param>
        /// <param name="las">The location and size of this window.</param>
        /// <param name="owner">The owner of this window.</param>
        /// <returns><c>true</c> if the window was confirmed, <c>false</c> otherwise.</returns>
        public static bool SelectColumns(Morph.FSContracts.Dataset ds,
            ref List<string> filterableProperties,
            out ColumnChange op,
            Morph.CSContracts.Configuration.LocationAndSize las,
            System.Windows.Window owner)
        {
            var dlg = new ColumnSelectionDialog(ds, las);
            // The mode must be set before ShowDialog, because OnWindowLoaded reads it to shape the
            // grid and the buttons.
            dlg.SetSelectionMode(true);
            // This list is read only when the window loads.
            dlg.SetSelectedColumns(filterableProperties);
            dlg.Owner = owner;
            var handler = dlg;
            // Unless the dialog is confirmed, op stays null and filterableProperties keeps its
            // value.
            op = null;

            bool r = handler.ShowDialog().Value;
            if (r)
            {
                op = handler.GetSelectionResult();
                filterableProperties = handler.GetSelectedColumns();
            }
            return r;
        }

        /// <summary>
        /// Shows a window to explore the metadata of a dataset.
        /// </summary>
        /// <param name="ds">The dataset to explore.</param>
        /// <param name="las">The location and size of this window.</param>
        /// <param name="owner">The owner of this window.</param>
        public static void ShowColumns(Morph.FSContracts.Dataset ds,
            Morph.CSContracts.Configuration.LocationAndSize las,
            Window owner)
        {
            var dlg = new ColumnSelectionDialog(ds, las);
            // In view-only mode no result is read, so the return value of ShowDialog is ignored.
            dlg.SetSelectionMode(false);
            dlg.Owner = owner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Updates the selection link when the grid selection changes.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        private void OnGridSelectionChanged(object sender)
        {
            UpdateSelectionLink();
        }
    }
}
