using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for CellEditorWindow.xaml.
    /// </summary>
    internal sealed partial class CellEditorWindow
    {
        /// <summary>
        /// Shown in the header block above the editor when the window loads; it is not checked for
        /// null or empty.
        /// </summary>
        private string _columnName = string.Empty;
        private Func<Task<Dataset>> _datasetFunc;
        private Action _closeCallback;
        private Cell _dstCell;
        private ColumnFormat _format;
        private string _errorPrefix = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellEditorWindow"/> class.
        /// </summary>
        public CellEditorWindow() {
            InitializeComponent();

            // The editor is filled in the Loaded handler, not here, because the owner and all
            // settings are only assigned after the constructor returns.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        /// <value>The column name.</value>
        public string ColumnName {
            get => _columnName;
            set => _columnName = value;
        }

        /// <summary>
        /// Gets the dataset loader.
        /// </summary>
        /// <returns>A function that returns a Task of Dataset.</returns>
        public Func<Task<Dataset>> GetDatasetLoader() => _datasetFunc;

        /// <summary>
        /// Sets the dataset loader.
        /// </summary>
        /// <param name="value">A function that returns a Task of Dataset.</param>
        public void SetDatasetLoader(Func<Task<Dataset>> value) => _datasetFunc = value;

        /// <summary>
        /// Gets the callback invoked when the window closes.
        /// </summary>
        /// <returns>An Action.</returns>
        public Action GetCloseCallback() => _closeCallback;

        /// <summary>
        /// Sets the callback invoked when the window closes.
        /// </summary>
        /// <param name="value">An Action.</param>
        public void SetCloseCallback(Action value) => _closeCallback = value;

        /// <summary>
        /// Gets or sets the cell value.
        /// </summary>
        /// <value>The value.</value>
        public Cell Value {
            get => _dstCell;
            set => _dstCell = value;
        }

        /// <summary>
        /// Gets the column format.
        /// </summary>
        /// <returns>A ColumnFormat.</returns>
        public ColumnFormat GetColumnFormat() => _format;

        /// <summary>
        /// Sets the column format.
        /// </summary>
        /// <param name="value">A ColumnFormat.</param>
        public void SetColumnFormat(ColumnFormat value) => _format = value;

        /// <summary>
        /// Gets the error prefix.
        /// </summary>
        /// <returns>A string.</returns>
        public string GetErrorPrefix() => _errorPrefix;

        /// <summary>
        /// Sets the error prefix.
        /// </summary>
        /// <param name="value">A string.</param>
        public void SetErrorPrefix(string value) => _errorPrefix = value;

        /// <summary>
        /// Raises the <see cref="M:System.Windows.Window.OnInitialized(System.EventArgs)" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // Set after base initialization so these values override whatever the markup or base
            // window set, leaving a resizable window whose size no longer follows its content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Invokes the close callback and releases the content panel.
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e) {
            // Any exception from the callback or from disposing the panel is swallowed, so closing
            // is never blocked; if the callback throws, the panel is not disposed.
            try {
                GetCloseCallback()?.Invoke();
                ContentPanel.Dispose();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Shows the cell editor as a dialog.
        /// </summary>
        /// <param name="datasetLoader">A function that returns a Task of Dataset.</param>
        /// <param name="closeCallback">An Action invoked when the window closes.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="value">The cell value.</param>
        /// <param name="format">A ColumnFormat.</param>
        /// <param name="owner">The window used as the owner of this dialog.</param>
        /// <param name="errorPrefix">The prefix put before error messages.</param>
        /// <returns><see langword="true"/> if the result is confirmed; otherwise <see langword="false"/>.</returns>
        public static bool ShowCellEditor(Func<Task<Dataset>> datasetLoader, Action closeCallback, string columnName, ref Cell value, ColumnFormat format, Window owner, string errorPrefix) {
            // The caller's cell is copied into the window and written back only when the dialog is
            // confirmed, so a cancel leaves the ref argument unchanged.
            var wnd = new CellEditorWindow {
                ColumnName = columnName,
                Value = value
            };
            wnd.SetDatasetLoader(datasetLoader);
            wnd.SetCloseCallback(closeCallback);
            wnd.SetColumnFormat(format);
            wnd.Owner = owner;
            wnd.SetErrorPrefix(errorPrefix);

            // ShowDialog returns a nullable bool; a closed window with no DialogResult yields
            // false, which is treated as a cancel.
            var result = wnd.ShowDialog().Value;
            if (result) {
                value = wnd.Value;
            }

            return result;
        }

        /// <summary>
        /// Handles the <see cref="E:Loaded" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, EventArgs e) {
            try {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                ColumnNameBlock.Text = ColumnName;

                EditCell();
            }
            catch (Exception ex) {
                // Passes a null second argument to a two-parameter ShowError overload that is not
                // in this file; the one-argument overload below takes only a message.
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Edits the cell.
        /// </summary>
        private void EditCell() {
            // Without a loader there is nothing to edit, so the panel stays in its initial state
            // and OK keeps its markup default.
            if (GetDatasetLoader() == null)
                return;

            try {
                // OK stays disabled until the panel raises EditCellComplete, so a value cannot be
                // confirmed before the edit has loaded.
                OkButton.IsEnabled = false;

                WpfUtil.SetVisibility(false, ErrorPanel);
                WpfUtil.SetVisibility(true, ContentPanel);

                ContentPanel.EditCell(Value, GetDatasetLoader(), ColumnName, GetColumnFormat());
            }
            catch (Exception ex) {
                // Only the message is shown here, while load-time failures pass the whole
                // exception to the other overload.
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Handles the CellCommitted event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCellCommitted(object sender, EventArgs e) {
            try {
                // A committed cell confirms the dialog directly, the same as pressing OK.
                SaveChanges();
            }
            catch (Exception ex) {
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Handles the EditCellComplete event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnEditCellComplete(object sender, EventArgs e) => OkButton.IsEnabled = true;

        private void OnError(object sender, ConnectorErrorEventArgs e) => ShowError(e.Value);

        /// <summary>
        /// Handles the <see cref="E:Click" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOkClick(object sender, RoutedEventArgs e) {
            try {
                SaveChanges();
            }
            catch (Exception ex) {
                ShowError(ex, null);
            }
        }

        /// <summary>
        /// Shows the error.
        /// </summary>
        /// <param name="message">The error message.</param>
        private void ShowError(string message) {
            // With a non-empty prefix the text becomes prefix, a line break, then the message; a
            // null or empty prefix leaves the message as it is.
            if (!string.IsNullOrEmpty(GetErrorPrefix()))
                message = GetErrorPrefix() + StringUtil.NewLine + message;

            ErrorPanel.Text = message;

            WpfUtil.SetVisibility(true, ErrorPanel);
            // The error replaces the editor in the same grid row, and OK is disabled so an
            // unusable value cannot be confirmed.
            WpfUtil.SetVisibility(false, ContentPanel);

            OkButton.IsEnabled = false;
        }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        private void SaveChanges() {
            Value = ContentPanel.Value;

            // Setting DialogResult on a modal window closes it, which also runs OnClosing and the
            // close callback.
            DialogResult = true;
        }
    }
}
