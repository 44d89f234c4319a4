using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using MorphGridColumn = Morph.Controls.DataGridColumn;

namespace Editors
{
    /// <summary>
    /// Errors window, which is shown in case there are errors identified when trying to run the Morph
    /// project.
    /// </summary>
    internal sealed partial class ErrorDialog : Window {
        /// <summary>
        /// The owner is set before the window is shown, so CenterOwner in the markup can place the
        /// dialog over that owner window.
        /// </summary>
        public ErrorDialog() {
            this.InitializeComponent();
            this.Owner = AppContext.iif();
            this.Icon = AppContext.ijm();
            this.Loaded += this.HandleLoaded;
        }

        /// <summary>
        ///     Backing variable for <see cref="GetErrors" />
        /// </summary>
        private Error[] errors;

        /// <summary>
        ///     Gets the errors contained in the project.
        /// </summary>
        /// <returns>The errors.</returns>
        public Error[] GetErrors() {
            return this.errors;
        }

        /// <summary>
        /// Sets the errors collection.
        /// </summary>
        /// <param name="errors">The errors.</param>
        public void SetErrors(Error[] errors) {
            this.errors = errors;
        }

        /// <summary>
        /// Handles the Loaded event of the window - initializes the user interface.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleLoaded(Object sender, System.Windows.RoutedEventArgs e) {
            // Hide minimize window
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.ErrorGrid.Columns.Add(new MorphGridColumn { Name = StringTable.ade(-272379398), Width = 500 });
            this.ErrorGrid.Columns.Add(new MorphGridColumn { Name = StringTable.ade(-272392434), Width = 240 });
            // The row count comes from GetErrors, so SetErrors must be called before the window
            // loads; a null array fails here.
            this.ErrorGrid.gug(this.GetErrors().Length);
            this.ErrorGrid.gud(this.GetCellData);
            this.ErrorGrid.gud(this.UpdateButtons);
            this.ErrorGrid.gud(false);
        }

        /// <summary>
        /// Cell data source for the data grid showing the errors.
        /// </summary>
        /// <param name="column">The column index.</param>
        /// <param name="row">The row index.</param>
        /// <returns>Tuple with the cell text, cell alignment, foreground color and background color.</returns>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellData(Int32 column, Int32 row) {
            // The grid row is converted first, so every lookup into the errors array goes through
            // the reversed order.
            row = this.ToErrorIndex(row);
            return new Tuple<string, TextAlignment, Brush, Brush>(
                    column == 0 ? this.GetErrors()[row].Message : this.GetErrors()[row].Source,
                    TextAlignment.Left,
                    null, null);
        }

        /// <summary>
        /// Calculates the index in the errors array from a grid row index.
        /// </summary>
        /// <param name="row">The grid row index.</param>
        /// <returns>The index in the errors array.</returns>
        private Int32 ToErrorIndex(Int32 row) {
            // Grid rows list the errors in reverse order: with 3 errors, row 0 maps to index 2 and
            // row 2 maps to index 0, so the last error in the array is shown first.
            return this.GetErrors().Length - row - 1;
        }

        /// <summary>
        /// Update the buttons after a change of the data grid row selection.
        /// </summary>
        private void UpdateButtons() {
            this.CopyButton.IsEnabled = this.IsRowSelected();
            this.GoToButton.IsEnabled = this.CanSelectTransformation();
        }

        /// <summary>
        ///     Handles the KeyDown event of the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs" /> instance containing the event
        ///     data.</param>
        private void HandleKeyDown(Object sender, System.Windows.Input.KeyEventArgs e) {
            // Modifiers must be exactly Control, so Ctrl+Shift+C does not copy.
            if (e.Key == Key.C && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                this.CopySelectedCell();
            }
        }

        /// <summary>
        /// Handles double click on grid row.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void HandleGridDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.SelectTransformation();
        }

        /// <summary>
        /// Handles the Click event of the "Select Transformation" button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event
        ///     data.</param>
        private void HandleGoToClick(Object sender, System.Windows.RoutedEventArgs e) {
            this.SelectTransformation();
        }

        /// <summary>
        /// Handles the Click event of the copy button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event
        ///     data.</param>
        private void HandleCopyClick(Object sender, System.Windows.RoutedEventArgs e) {
            this.CopySelectedCell();
        }

        /// <summary>
        /// Handles the Click event of the close button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event
        ///     data.</param>
        private void HandleCloseClick(Object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Determines whether a row is currently selected (it is possible that no row is selected).
        /// </summary>
        /// <returns><c>true</c>if a row is selected, <c>false</c>otherwise.</returns>
        private Boolean IsRowSelected() {
            // Both values must be non-negative; either one at -1 means there is no selection, and
            // indexing the array would fail.
            return this.ErrorGrid.gug() > -1 && this.ErrorGrid.jzq() > -1;
        }

        /// <summary>
        /// Determines the enabled state of the "Select Transformation" button based on whether there is a
        /// selected row in the errors table and whether that row has a source
        /// <see cref="TransformationBase" />
        /// in the current project.
        /// </summary>
        /// <returns><c>true</c> if valid, <c>false</c>otherwise.</returns>
        private Boolean CanSelectTransformation() {
            if (this.IsRowSelected()) {
                // This index is only computed after IsRowSelected has passed, so ToErrorIndex
                // never receives -1.
                var transformation = this.GetErrors()[this.ToErrorIndex(this.ErrorGrid.jzq())].SourceTransformation;
                if (transformation != null) {
                    // The transformation can be selected only when it belongs to the project
                    // returned by AppContext.iij; errors from another project leave the button
                    // disabled.
                    return transformation.Parent.Tab.Project == AppContext.iij();
                }
            }

            return false;
        }

        /// <summary>
        ///     Copies the selected cell contents to the clipboard.
        /// </summary>
        private void CopySelectedCell() {
            if (this.IsRowSelected()) {
                Int32 index = this.ToErrorIndex(this.ErrorGrid.jzq());
                // Column 0 copies the message and any other column copies the source, matching the
                // two grid columns added in HandleLoaded.
                ClipboardHelper.iyq(this.ErrorGrid.gug() == 0 ? this.GetErrors()[index].Message : this.GetErrors()[index].Source);
            }
        }

        /// <summary>
        /// Selects the corresponding <see cref="TransformationBase" /> in the main user
        /// interface.
        /// </summary>
        private void SelectTransformation() {
            if (this.CanSelectTransformation()) {
                var transformation = this.GetErrors()[this.ToErrorIndex(this.ErrorGrid.jzq())].SourceTransformation;
                // The window is hidden before the locate call, so the main window is not covered
                // while the transformation is selected.
                if (AppContext.iih().kcq()) {
                    this.Hide();
                }

                // Only close window if transformation has actually been located in UI
                if (AppContext.iih().kcn(transformation)) {
                    // If locating fails, the window stays open but may already be hidden from the
                    // step above.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Opens the Errors window with the given <paramref name="errors"/>.
        /// </summary>
        /// <param name="errors">The errors to show.</param>
        public static void ShowErrors(Error[] errors) {
            ErrorDialog dialog = new ErrorDialog();
            dialog.SetErrors(errors);
            // The dialog is modal, so this call returns only after the window closes.
            dialog.ShowDialog();
        }
    }
}
